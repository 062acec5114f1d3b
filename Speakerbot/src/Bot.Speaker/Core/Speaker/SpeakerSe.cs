/*
 * Turns incoming events into speech and viewer bookkeeping. The goal handler passes several
 * settings checks, fills the goal-finished template and queues it for speech with a random voice
 * from the chosen preset. The timeout handler stores a cooldown for the marked viewer and, if a
 * setting allows, looks up the speech queue. Both empty handlers ignore their input.
 */
using System;
using Speaker.bot.Enums;

public partial class SpeechEventHandler
{
    private void OnGoalProgress(object sender, ProgressArgs args)
    {
        // Args of any other ProgressArgs type end the handler silently.
        var goal = args as _d6vlxUNahEoBVfegY2xnuIUGJ9r;
        if (goal == null) return;
        // All three flags must be on; any one off means nothing is spoken.
        if (!settings.Enabled) return;
        if (!settings.Events.Speak) return;
        if (!settings.Events.CommunityGoal) return;

        _iMB7TwGBljGJVW9VKIN265mOWSE("", aes("", aeq(goal), aer(goal)));
        var schedule = new PledgeSchedule<string, string, int>(aeq(args), aea("", aer(args)), aet(args));
        var text = TemplateFormatter.Format(settings.Events._SLMAqReU700lqBDT6Xmrvu3UX0l(EventString.GoalFinished), new object[] { schedule });
        // DefaultVoice is offered as a second candidate; a null preset means nothing is spoken.
        var preset = connectionState.FindItemWithVoices(settings.Events.Voice, new Guid?[] { settings.DefaultVoice });
        if (preset == null) return;

        var voice = preset.PickRandomVoice();
        if (VoiceProfile3.AreRoutesEqual(voice, null)) return;

        // The preset's own device wins; the text-to-speech device is used only when it is unset.
        var device = RandomTokenGenerator.CoalesceGuid(preset.AudioDevice, settings.TextToSpeech.DeviceGuid);
        var request = new SpeechRequest2
        {
            Name = aaw("", aeq(args)),
            _sd3jIsWSdr9tchYkSu2DjYE2Xyb = args,
            voice = voice,
            text = text
        };

        try
        {
            _2G0HHsBEB4YQIw3JVAnaoUiM6OM.EnqueueSpeech(text, voice, device, request, false);
        }
        catch (SpeechException)
        {
            adi(aaw(voice.Name, ""));
            _iMB7TwGBljGJVW9VKIN265mOWSE("", aaw(voice.Name, ""));
        }
    }

    private void OnViewerTimeout(object sender, ExpiryConfig args)
    {
        var expiry = new ExpirySecondsCalculator();
        expiry.Seconds = args;
        var viewer = endpoint.MarkViewer(aeu(expiry.Seconds), false);
        if (viewer == null) return;

        // The cooldown for viewer.Id ends at the current local time plus the seconds from aev.
        cooldowns.AddOrUpdate(viewer.Id, DateTime.Now.AddSeconds(aev(expiry.Seconds)), expiry._niD8eZY9UjvELTbai74dJBWkN90);
        if (!settings.StopAndSkipOnTimeout) return;

        var status = _2G0HHsBEB4YQIw3JVAnaoUiM6OM.FindVoice(aeu(expiry.Seconds), null);
        if (adw(status) || adx(status))
            _iMB7TwGBljGJVW9VKIN265mOWSE("", aeg("", expiry.Seconds, adw(status) ? "" : string.Empty, adx(status) ? aea("", adz(status)) : string.Empty));
    }

    private void OnIgnoredMessage(object sender, string value)
    {
    }

    private void OnIgnoredNotice(object sender, string value)
    {
    }

    private string GetDisplayName(Viewer b)
    {
        var message = b.Display;
        if (settings.SwapNameWithNickname)
        {
            // Display is replaced only when the setting is on and aek returns false for the
            // nickname.
            if (!aek(b._HI4uYsKFIgpn9TtWiq6i9Xe9f8e))
                message = b._HI4uYsKFIgpn9TtWiq6i9Xe9f8e;
        }

        return message;
    }
}
