using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

public partial class PageLoader
{
    private async void ProcessChatMessage(ChatEnvelope envelope)
    {
        IViewer viewer = envelope.GetViewer();
        if (viewer.IsPrivileged())
            _seenMessageIds.Add(viewer.GetName().ToString());
        else
            _seenMessageIds.Remove(viewer.GetName().ToString());

        if (viewer.IsBroadcaster())
            return;

        ChatResult result = null;
        if (!viewer.IsModerator())
            result = await SendMessageAsync(viewer.GetName(), viewer.GetDisplayName(), viewer.GetChannel(), viewer.GetRole(), null).ConfigureAwait(false);

        if (viewer.CanUseVoice())
        {
            SpeakCheerMessage(result, envelope);
            return;
        }

        if (viewer.IsModerator())
            return;

        string message = viewer.GetMessage().Trim();
        if (message.StartsWith(""))
        {
            HandleCommand(result, message, !settings.SilenceCommandOutput);
            return;
        }

        if (!settings.Enabled)
            return;

        if (settings.VoiceCommands.Options.Count > 0 && message.StartsWith(""))
        {
            ArgumentHolder holder = new ArgumentHolder();
            string[] words = message.Split(new char[] { ' ' });
            holder.Keyword = words[0].ToLowerInvariant();
            if (holder.Keyword.Length > 1)
            {
                VoiceOption option = settings.VoiceCommands.Options.FirstOrDefault(holder.Matches);
                if (option != null)
                {
                    if (!HasPermission(result))
                        return;
                    ChannelState voice = retryPolicy.ResolveVoice(option.Voice, new Guid?[] { settings.DefaultVoice });
                    Announce(viewer, result, holder.Keyword, voice, true);
                    return;
                }
            }
        }

        if (result.Ignored)
            return;

        if (settings.SayEverything)
        {
            if (settings.IgnoreExclamation)
            {
                string firstChar = message.Substring(0, 1);
                if (viewer.IsAllowed())
                {
                    string text = viewer.GetMessage().Substring(viewer.GetPrefix().Length + 2);
                    if (string.IsNullOrEmpty(text))
                        return;
                    firstChar = text.Substring(0, 1);
                }
                if (settings.IgnoredPrefixes.Contains(firstChar))
                    return;
            }

            if (!_viewerRepository.CanSpeak(result))
            {
                if (string.IsNullOrEmpty(settings.NotAllowedText))
                    return;
                await clientSocket.SendAsync(settings.NotAllowedText).ConfigureAwait(false);
                return;
            }

            Announce(viewer, result, null, null, false);
            return;
        }

        if (result.Forced)
        {
            Announce(viewer, result, null, null, false);
            return;
        }

        if (!message.StartsWith(""))
            return;

        string command = message.Split(new char[] { ' ' })[0].ToLowerInvariant();
        if (!settings.AllowedCommands.Contains(command))
            return;

        if (_viewerRepository.CanSpeak(result))
        {
            Announce(viewer, result, command, null, false);
            return;
        }

        if (string.IsNullOrEmpty(settings.NotAllowedText))
            return;
        await clientSocket.SendAsync(settings.NotAllowedText).ConfigureAwait(false);
    }

    private async void SendQueuedBatch(List<BatchedViewer> viewers)
    {
        if (viewers.Count == 0)
            return;
        await SendBatchAsync(viewers, true);
    }

    private async void SendPendingBatch(List<BatchedViewer> viewers)
    {
        if (viewers.Count == 0)
            return;
        await SendBatchAsync(viewers, true);
    }
}
