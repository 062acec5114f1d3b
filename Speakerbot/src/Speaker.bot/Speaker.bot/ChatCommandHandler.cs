/*
 * Builds a chatter record from the given names, summary and role, then passes it to HandleMessage.
 * When the summary is empty, it first fetches the existing viewer by username through RunAsync and
 * reuses that viewer's summary. LookupContext holds the owning handler and key so the fetch can be
 * passed as a delegate. BoolWorkItem refreshes the pending message through the API client, reports
 * each failure through progressChanged, and stores the message only after it validates.
 */
using System;
using Serilog;
using System.Threading.Tasks;
using Twitch.Common.Enums;

public partial class ChatCommandHandler
{
	private sealed partial class LookupContext
	{
		internal Task<PageItem> FetchViewerAsync()
		{
			// Uses the owner's _socketConnection together with the Key set by UpdateChatterAsync.
			return FetchViewer(_kSkGEB01VD1rksElbe6adPLViUD._socketConnection, Key);
		}

		internal static Task<PageItem> FetchViewer(ApiRequest request, string key)
		{
			return request.GetViewerAsync(key);
		}
	}

	private sealed class BoolWorkItem
	{
		public ChatCommandHandler Owner;
		public bool RetryEnabled;

		internal async Task<bool> ValidateViewerAsync()
		{
			AlternateTextSource status;
			string error = null;
			try
			{
				status = await Owner._apiClient.RefreshAsync(Owner._pendingMessage);
			}
			catch (ConnectionException ex)
			{
				Log.Error(ex, Module.t<string>(1533670147) + ex.Message);

				// With retries enabled the failure is only logged; either way the result is false.
				if (!RetryEnabled)
				{
					EventHandler<StatusEventArgs> eventHandler = this.Owner.progressChanged;

					EventHandler<StatusEventArgs> eventHandler3 = eventHandler;
					if (eventHandler3 != null)
					{
						StatusEventArgs e = new StatusEventArgs(Module.p<string>(1577343621), Module.q<string>(1626073360), true);
						eventHandler3(this.Owner, e);
					}
				}
				return false;
			}

			// A null refresh resets the owner before listeners hear about it.
			if (status == null)
			{
				Owner.Reset();
				EventHandler<StatusEventArgs> missingHandler = Owner.progressChanged;
				if (missingHandler != null)
				{
					missingHandler(Owner, new StatusEventArgs(Module.p<string>(1577343621), Module.t<string>(-248735235), true));
				}
				return false;
			}

			// TryValidate fills error through the ref, and that text becomes the reported status
			// message.
			if (!Owner._apiClient.TryValidate(status, ref error, Owner._defaultHeaders))
			{
				Owner.Reset();
				EventHandler<StatusEventArgs> errorHandler = Owner.progressChanged;
				if (errorHandler != null)
				{
					errorHandler(Owner, new StatusEventArgs(Module.r<string>(1021974502), error, true));
				}
				return false;
			}

			// The pending message is replaced only after validation passes, so listeners never
			// receive a rejected one.
			Owner._pendingMessage = status;
			EventHandler<AlternateTextSource> receivedHandler = Owner._messageReceived;
			if (receivedHandler != null)
			{
				receivedHandler(Owner, Owner._pendingMessage);
			}
			return true;
		}
	}

	public async Task<Chatter> UpdateChatterAsync(string displayName, string username, string summary, Twitch.Common.Enums.ViewerRole role, bool isActive)
	{
		LookupContext context = new LookupContext();
		context._kSkGEB01VD1rksElbe6adPLViUD = this;
		context.Key = username;

		// A null or empty username throws before any fetch is attempted.
		if (string.IsNullOrEmpty(context.Key))
		{
			throw new ArgumentOutOfRangeException(Module.r<string>(-1760429763));
		}

		if (string.IsNullOrEmpty(summary))
		{
			PageItem existing = await this.RunAsync<PageItem>(new Func<Task<PageItem>>(context.FetchViewerAsync)).ConfigureAwait(false);
			// If no viewer is found, the summary stays empty.
			if (existing != null)
			{
				summary = existing.GetSummary();
			}
		}

		PageItem item = new PageItem();
		item.SetUsername(context.Key);
		item.SetDisplayName(displayName);
		item.SetSummary(summary);
		item.SetRole(role);

		string status;
		// The item is marked active with a status only when the filter has an entry for this
		// username.
		if (this.userFilter.TryGetStatus(context.Key, out status))
		{
			item.SetActive(true);
			item.SetStatus(status);
		}

		return this.HandleMessage(item, isActive);
	}
}
