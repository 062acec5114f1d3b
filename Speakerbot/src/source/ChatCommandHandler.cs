/*
 * Helpers for a partial chat command handler: one runs viewer validation on the thread pool and
 * awaits its bool, two send text through the socket events object, and one routes a message key to
 * joining or logging by its kind.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

public partial class ChatCommandHandler
{
	private async Task<bool> RunConnectAsync(bool enabled)
	{
		BoolWorkItem workItem = new BoolWorkItem();
		workItem.Owner = this;
		workItem.RetryEnabled = enabled;
		// connectTask is set only while validation is pending and cleared once the result arrives.
		connectTask = Task.Run(() => workItem.ValidateViewerAsync());
		// Unwrap flattens the continuation's nested task so the await yields the inner bool.
		bool result = await connectTask.ContinueWith<Task<bool>>(DelegateCache.Instance.ReturnTask, default(CancellationToken), TaskContinuationOptions.RunContinuationsAsynchronously, TaskScheduler.Default).Unwrap();
		connectTask = null;
		return result;
	}

	private async Task SendFormattedAsync(string channel)
	{
		await _socketEvents._PRWNZtsadu9NdLGnNXgkLrE1Hoc(string.Format(Module.s<string>(1446393149), '\u0001', channel, '\u0001'), null).ConfigureAwait(false);
	}

	private async Task HandleMessageKindAsync(string key, ChatMessageKind mode)
	{
		// Only Action joins; every other kind is logged.
		if (mode == ChatMessageKind.Action)
		{
			await JoinAsync(key).ConfigureAwait(false);
		}
		else
		{
			await LogAsync(key, null).ConfigureAwait(false);
		}
	}

	private async Task SendAsync(string channel, string body)
	{
		await _socketEvents._PRWNZtsadu9NdLGnNXgkLrE1Hoc(channel, body).ConfigureAwait(false);
	}
}
