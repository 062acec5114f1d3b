using System.Threading;
using System.Threading.Tasks;

public partial class SpeechEventHandler
{
    private async Task<bool> RunPageLoadAsync(bool isRetryAllowed)
    {
        var context = new PageLoadContext();
        context.Owner = this;
        context.IsRetryAllowed = isRetryAllowed;
        // The field holds the task only while it runs; if the task faults, the await rethrows and
        // the field is not cleared.
        pageLoadTask = Task.Run(() => context.ExecuteAsync());
        // Resuming asynchronously on the default scheduler keeps the rest of this method from
        // running inline on the thread that completes the task.
        bool result = await pageLoadTask
            .ContinueWith(task => task, CancellationToken.None, TaskContinuationOptions.RunContinuationsAsynchronously, TaskScheduler.Default)
            .Unwrap();
        pageLoadTask = null;
        return result;
    }

    private async Task SendTextAsync(string text)
    {
        await logger.SendMessageAsync(string.Format("{0}{1}{2}", '\u0001', text, '\u0001'), null).ConfigureAwait(false);
    }

    private async Task SendChatMessageAsync(ActionKind kind, string message)
    {
        if (kind == ActionKind.Action)
        {
            await SendTextAsync(message).ConfigureAwait(false);
        }
        else
        {
            await LogMessageAsync(message, null).ConfigureAwait(false);
        }
    }

    private async Task LogMessageAsync(string message, string replyTo)
    {
        await logger.SendMessageAsync(message, replyTo).ConfigureAwait(false);
    }
}
