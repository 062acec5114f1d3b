/*
 * Refreshes a channel and loads viewers for speech events. PageLoadContext.ExecuteAsync fetches a
 * fresh channel through its Owner's request object. On failure it reports through ErrorOccurred
 * and, for a missing or invalid channel, disconnects. On success it stores the channel in buffer
 * and raises selectionChangedHandler. LoadViewerAsync builds a Viewer2, fills a missing name from
 * a server lookup, marks it verified from retryPolicy, and passes it to ProcessMessage.
 */
using System;
using System.Threading.Tasks;
using Serilog;
using Twitch.Common.Enums;

public partial class SpeechEventHandler
{
    private sealed partial class EmoteCodeMatcher
    {
        internal static string GetChannelName(ViewerSummary summary)
        {
            return summary.ChannelName;
        }

        internal static bool StartsWithText(string text, string value, StringComparison comparison)
        {
            return text.StartsWith(value, comparison);
        }
    }

    private sealed class PageLoadContext
    {
        /// <summary>
        /// Must be set before ExecuteAsync runs, since every step dereferences it.
        /// </summary>
        public SpeechEventHandler Owner;
        /// <summary>
        /// When true, a client exception is only logged and no ErrorOccurred event is raised.
        /// </summary>
        public bool IsRetryAllowed;

        internal async Task<bool> ExecuteAsync()
        {
            Channel2 channel = null;
            try
            {
                // The current buffer is sent in and is replaced only after validation passes.
                channel = await Owner.request.RefreshChannelAsync(Owner.buffer);
            }
            catch (ClientException ex)
            {
                Log.Error(ex, Module.s<string>(-1403648486) + ex.Message);
                if (!IsRetryAllowed)
                {
                    Owner.ErrorOccurred?.Invoke(Owner,
                        new ErrorEventArgs(Module.r<string>(-701714724), Module.s<string>(-686477964), true));
                }
                // Unlike the null and invalid cases below, this path does not disconnect.
                return false;
            }

            string error = null;
            if (channel == null)
            {
                Owner.Disconnect();
                Owner.ErrorOccurred?.Invoke(Owner,
                    new ErrorEventArgs(Module.s<string>(30692558), Module.p<string>(-974480806), true));
                return false;
            }

            // TryValidateChannel fills error through ref, and that text becomes the event message.
            if (!Owner.request.TryValidateChannel(channel, ref error, Owner.headerNames))
            {
                Owner.Disconnect();
                Owner.ErrorOccurred?.Invoke(Owner,
                    new ErrorEventArgs(Module.s<string>(30692558), error, true));
                return false;
            }

            // Buffer is updated before the handler runs, so handlers receive the new channel.
            Owner.buffer = channel;
            Owner.selectionChangedHandler?.Invoke(Owner, Owner.buffer);
            return true;
        }
    }

    private async Task<Viewer> LoadViewerAsync(string userName, string name, string channel, ViewerRole role, bool notify)
    {
        if (string.IsNullOrEmpty(userName))
            throw new ArgumentOutOfRangeException(Module.s<string>(-352060211));

        if (string.IsNullOrEmpty(name))
        {
            // A null lookup result leaves name empty rather than failing.
            var existing = await ExecuteAsync<Viewer2>(() => serverUri.GetViewerAsync(userName)).ConfigureAwait(false);
            if (existing != null)
                name = existing.Name;
        }

        var viewer = new Viewer2
        {
            Login = userName,
            Channel = channel,
            Name = name,
            Role = role
        };

        // A login found in retryPolicy makes the viewer verified and supplies its description.
        if (retryPolicy.TryGetValue(userName, out var description))
        {
            viewer.Verified = true;
            viewer.Description = description;
        }

        return ProcessMessage(viewer, notify);
    }
}
