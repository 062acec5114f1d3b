using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

public partial class PageLoader
{
    private async void ProcessChatMessage(RaidRequest envelope)
    {
        ChannelState viewer = GetChatMessage(envelope);
        if (viewer.IsSubscriber)
            _subscriberIds.Add(viewer.UserId);
        else
            _subscriberIds.Remove(viewer.UserId);

        if (viewer.IsBroadcaster)
            return;

        Viewer result = null;
        if (!viewer.IsBroadcaster)
            result = await AddOrUpdateViewerAsync(viewer.UserId, viewer.Login, viewer.DisplayName, viewer.Role, null).ConfigureAwait(false);

        if (viewer.Bits > 0)
        {
            SpeakCheerMessage(result, envelope);
            return;
        }

        if (viewer.IsBroadcaster)
            return;

        string message = viewer.Text.Trim();
        if (message.StartsWith(CommandPrefix, StringComparison.OrdinalIgnoreCase))
        {
            HandleCommand(result, message, !settings.SilenceCommandOutput);
            return;
        }

        if (!settings.Enabled)
            return;

        if (settings.customCommands.Commands.Count > 0 && message.StartsWith("!"))
        {
            ArgumentHolder holder = new ArgumentHolder();
            string[] words = message.Split(new char[] { ' ' });
            holder.Keyword = words[0].ToLowerInvariant();
            if (holder.Keyword.Length > 1)
            {
                VoiceCommand option = settings.customCommands.Commands.FirstOrDefault(holder.Matches);
                if (option != null)
                {
                    if (!HasPermission(result))
                        return;
                    VoicePreset voice = speakers.FindSpeakerInIds(option.Voice, new Guid?[] { settings.DefaultVoice })?.GetRandomVoice();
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
                if (!IsTextEmpty(viewer.ReplyParentLogin))
                {
                    string text = viewer.Text.Substring(viewer.ReplyParentLogin.Length + 2);
                    if (string.IsNullOrEmpty(text))
                        return;
                    firstChar = text.Substring(0, 1);
                }
                if (settings.IgnorePrefixes.Contains(firstChar))
                    return;
            }

            if (!_viewerRepository.IsPermitted(result))
            {
                if (string.IsNullOrEmpty(settings.NotAllowedText))
                    return;
                await clientSocket.SendMessageAsync(settings.NotAllowedText).ConfigureAwait(false);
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

        if (!message.StartsWith("!"))
            return;

        string command = message.Split(new char[] { ' ' })[0].ToLowerInvariant();
        if (!settings.speakingCommands.Contains(command))
            return;

        if (_viewerRepository.IsPermitted(result))
        {
            Announce(viewer, result, command, null, false);
            return;
        }

        if (string.IsNullOrEmpty(settings.NotAllowedText))
            return;
        await clientSocket.SendMessageAsync(settings.NotAllowedText).ConfigureAwait(false);
    }

    private async void RefreshJoinedViewers(List<ChatterEntry> viewers)
    {
        if (viewers.Count == 0)
            return;
        await RefreshViewerRolesAsync(viewers, true);
    }

    private async void RefreshViewers(List<ChatterEntry> viewers)
    {
        if (viewers.Count == 0)
            return;
        await RefreshViewerRolesAsync(viewers, true);
    }
}
