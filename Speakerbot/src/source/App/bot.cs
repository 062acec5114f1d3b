/*
 * Handles channel reward and raid events. The removal and update handlers find the matching entry
 * in settings.ChannelPoints.Rewards, change it, save settings and raise an event. The raid handler
 * passes a series of settings checks, then renders a message, logs it and queues it for speech.
 * All three share the settings object and persist their changes through settings.Save().
 */
using System;
using System.Linq;
using Serilog;
using Twitch.Common.Enums;

/// <summary>
/// Reward and raid event handling
/// </summary>
public partial class ChatCommandHandler
{
    private async void OnRewardRemoved(object sender, ChannelTimeoutEventArgs e)
    {
        // The matcher carries the event args so that MatchesSecondary can act as the
        // FirstOrDefault predicate, and the first matching reward wins.
        SecondaryLocatorMatcher matcher = new SecondaryLocatorMatcher();
        matcher.SecondaryLocator = e;
        DialogueChoice reward = settings.ChannelPoints.Rewards.FirstOrDefault(matcher.MatchesSecondary);

        // Events for rewards that are not in settings are ignored, so nothing is saved or raised.
        if (reward == null)
        {
            return;
        }

        settings.ChannelPoints.Rewards.Remove(reward);
        settings.Save();
        // Subscribers are notified after the save, so the stored settings no longer contain the
        // removed reward.
        closed?.Invoke(this, reward);
    }

    private async void OnRewardUpdated(object sender, ChannelNackEventArgs e)
    {
        LocatorMatcher matcher = new LocatorMatcher();
        matcher.Locator = e;
        DialogueChoice reward = settings.ChannelPoints.Rewards.FirstOrDefault(matcher.MatchesLocator);

        if (reward == null)
        {
            return;
        }

        // Only the cost, name and user-input flag are copied from the event before saving, and
        // other reward fields keep their stored values.
        reward.Cost = matcher.Locator.Cost;
        reward.Name = matcher.Locator.Title;
        reward.UserInput = matcher.Locator.IsUserInputRequired;
        settings.Save();
        _statusChanged?.Invoke(this, reward);
    }

    private async void OnRaid(object sender, ChannelErrorEventArgs e)
    {
        // The chatter is resolved before any setting check, so this call runs even when raids or
        // speech are turned off.
        Chatter chatter = await SpeakAsync(e.FromUserId, e.FromUserLogin, e.FromUserName, default(ViewerRole), null, true).ConfigureAwait(false);

        if (!settings.Enabled)
        {
            return;
        }

        if (!settings.Events.Speak)
        {
            return;
        }

        if (!settings.Events.Raids)
        {
            return;
        }

        // A minimum of zero turns the check off. With a minimum of 5, a raid of 3 viewers is
        // skipped and a raid of 5 goes on.
        if (settings.Events.RaidMinRaiders > 0 && settings.Events.RaidMinRaiders > e.Viewers)
        {
            return;
        }

        NameViewerPair<string, int> raider = new NameViewerPair<string, int>(GetDisplayName(chatter), e.Viewers);
        string message = TemplateRenderer.Render(settings.Events.GetMessage(Speaker.bot.Enums.EventString.Raid), new object[] { raider });

        RaiseLogged(Module.s<string>(1365434250), string.Format(Module.s<string>(1411696478), chatter.Display, e.Viewers));
        RaiseLogged(Module.t<string>(1555465413), Module.r<string>(-1534946209) + message + Module.q<string>(1190418438));

        // Selection is given the event voice and the default voice, and when it returns null the
        // raid has been logged but is not spoken.
        AudioSource voice = voiceSelector.SelectVoice(settings.Events.Voice, new Guid?[] { settings.DefaultVoice });

        if (voice == null)
        {
            return;
        }

        SpeechPreset preset = voice.GetPreset();

        if (SpeechPreset.IsEqualTo(preset, null))
        {
            return;
        }

        Guid? device = RandomTokenGenerator.CoalesceGuid(voice.AudioDevice, settings.Audio.DeviceGuid);

        NamedEventInfo info = new NamedEventInfo()
        {
            Name = Module.s<string>(-2077949737),
            Details = e,
            State = preset,
            Label = message
        };

        // A SpeechException from queuing is caught and logged with the preset and chatter names
        // rather than escaping this async void handler.
        try
        {
            audioQueue.Enqueue(message, preset, device, info, false);
        }
        catch (SpeechException)
        {
            Log.Debug(preset.Name + Module.t<string>(-1310197425) + chatter.Display);
            RaiseLogged(Module.s<string>(-1892665417), preset.Name + Module.t<string>(-1310197425) + chatter.Display);
        }
    }
}
