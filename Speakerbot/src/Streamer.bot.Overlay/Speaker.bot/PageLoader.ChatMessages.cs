/*
 * Routes each incoming chat message to a spoken announcement, a command handler or nothing, and
 * keeps the set of known subscriber ids current. ProcessChatMessage records the sender as a viewer
 * first, then tries each path in a fixed order: cheer, prefixed command, custom voice command,
 * say-everything mode, forced viewer, and listed speaking command. Each path returns after it
 * acts, so the first match wins. Two small handlers pass non-empty chatter lists on for a role
 * refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

public partial class PageLoader
{
    private async void ProcessChatMessage(RaidRequest envelope)
    {
        // Subscriber status is recorded before the broadcaster check, so the broadcaster's id is
        // added or removed too.
        ChannelState chatMessage = GetChatMessage(envelope);
        if (chatMessage.IsSubscriber)
            _subscriberIds.Add(chatMessage.UserId);
        else
            _subscriberIds.Remove(chatMessage.UserId);

        if (chatMessage.IsBroadcaster)
            return;

        Viewer result = null;
        if (!chatMessage.IsBroadcaster)
            result = await AddOrUpdateViewerAsync(chatMessage.UserId, chatMessage.Login, chatMessage.DisplayName, chatMessage.Role, null).ConfigureAwait(false);

        // Cheers are spoken before the command and Enabled checks, so they are announced even when
        // speaking is turned off.
        if (chatMessage.Bits > 0)
        {
            SpeakCheerMessage(result, envelope);
            return;
        }

        if (chatMessage.IsBroadcaster)
            return;

        string message = chatMessage.Text.Trim();
        if (message.StartsWith(CommandPrefix, StringComparison.OrdinalIgnoreCase))
        {
            // Prefixed commands bypass the Enabled check; the third argument turns off command
            // replies when output is silenced.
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
            // A bare "!" gives a one-character keyword and is not matched against custom commands.
            if (holder.Keyword.Length > 1)
            {
                VoiceCommand option = settings.customCommands.Commands.FirstOrDefault(holder.Matches);
                if (option != null)
                {
                    if (!HasPermission(result))
                        return;
                    // The command's own voice id is tried along with the default voice id; if no
                    // speaker is found, voice stays null.
                    VoicePreset voice = speakers.FindSpeakerInIds(option.Voice, new Guid?[] { settings.DefaultVoice })?.GetRandomVoice();
                    Announce(chatMessage, result, holder.Keyword, voice, true);
                    return;
                }
            }
        }

        // Ignored viewers are checked only here, after cheers, commands and custom commands have
        // already had their turn.
        if (result.Ignored)
            return;

        if (settings.SayEverything)
        {
            if (settings.IgnoreExclamation)
            {
                string firstChar = message.Substring(0, 1);
                if (!IsTextEmpty(chatMessage.ReplyParentLogin))
                {
                    // For a reply, the text skips the parent login's length plus two characters,
                    // so a login of 3 letters skips the first 5.
                    string text = chatMessage.Text.Substring(chatMessage.ReplyParentLogin.Length + 2);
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

            Announce(chatMessage, result, null, null, false);
            return;
        }

        // Forced viewers are announced without a command and without the permission check.
        if (result.Forced)
        {
            Announce(chatMessage, result, null, null, false);
            return;
        }

        if (!message.StartsWith("!"))
            return;

        string command = message.Split(new char[] { ' ' })[0].ToLowerInvariant();
        // Only the lowercased first word is compared, so "!Say hi" matches a listed "!say".
        if (!settings.speakingCommands.Contains(command))
            return;

        if (_viewerRepository.IsPermitted(result))
        {
            Announce(chatMessage, result, command, null, false);
            return;
        }

        if (string.IsNullOrEmpty(settings.NotAllowedText))
            return;
        await clientSocket.SendMessageAsync(settings.NotAllowedText).ConfigureAwait(false);
    }

    private async void RefreshJoinedViewers(List<ChatterEntry> viewers)
    {
        // Empty lists return early; both handlers pass true as the second argument.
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
