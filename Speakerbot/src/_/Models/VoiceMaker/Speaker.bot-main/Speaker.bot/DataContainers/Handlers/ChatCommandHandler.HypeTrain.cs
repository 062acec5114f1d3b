/*
 * Speaks hype train announcements through the shared audio queue when a train starts and when it
 * ends. The start handler speaks for the triggering user, makes that chatter the only entry in the
 * contributor map, and stores the level and progress fraction. The end handler renders its summary
 * from those same fields and the contributor count, then clears them. Both handlers return early
 * when the module, event speech or hype train events are switched off.
 */
using Serilog;
using Speaker.bot.Enums;
using System.Threading;

public partial class ChatCommandHandler
{
    private async void OnHypeTrainStarted(ChannelRetryEventArgs e)
    {
        if (settings.Enabled is false)
            return;

        if (settings.Events.Speak is false)
            return;

        if (settings.Events.HypeTrain == false)
            return;

        var user    = e.GetUser();
        // The chatter returned by SpeakAsync supplies the Id used as the contributor map key.
        var chatter = await SpeakAsync(user.GetName(), user.GetLogin(), user.GetDisplayName(), default, null, true);

        // Clearing before adding leaves the starting user as the only contributor of the new
        // train.
        hypeTrainContributors.Clear();
        hypeTrainContributors.TryAdd(chatter.Id, chatter);

        // The level is swapped in atomically, and the end handler later reads it for its summary.
        Interlocked.Exchange(ref retryCount, e.GetLevel());

        // Both operands are cast to double so the division keeps the fraction: progress 300 of
        // goal 1000 gives 0.3, not 0. A goal of 0 yields infinity or NaN, not an exception.
        hypeTrainProgress = (double)e.GetProgress() / (double)e.GetGoal();

        RaiseLogged(Module.r<string>(735741179), string.Format(Module.r<string>(610555958), hypeTrainProgress, e.GetLevel()));

        var record  = new ProgressRecord<int, string>(e.GetLevel(), hypeTrainProgress.ToString(Module.q<string>(1314725070)));
        var message = TemplateRenderer.Render(settings.Events.GetEventString(EventString.HypeTrainStarted), new object[] { record });

        // Returning here still keeps the level, progress and contributor state set above.
        if (string.IsNullOrEmpty(message))
            return;

        var source = voiceSelector.SelectVoice(settings.Events.Voice, [settings.DefaultVoice]);

        if (source == null)
            return;

        var preset = source.GetPreset();

        if (SpeechPreset.IsEqualTo(preset, null))
            return;

        // The voice's own audio device is preferred over the configured output device.
        var device = RandomTokenGenerator.CoalesceGuid(source.AudioDevice, settings.AudioOutput.DeviceGuid);
        var info   = new NamedEventInfo
                     {
                         Name    = Module.q<string>(2137302200),
                         Details = e,
                         State   = preset,
                         Label   = message
                     };

        // A SpeechException is caught and logged so it does not escape this async void handler.
        try
        {
            audioQueue.Enqueue(message, preset, device, info, false);
        }
        catch (SpeechException)
        {
            Log.Debug(preset.Name + Module.q<string>(1254031188));

            RaiseLogged(Module.r<string>(917435928), preset.Name + Module.t<string>(-623948175));
        }
    }

    private async void OnHypeTrainEnded(ChannelCloseEventArgs e)
    {
        if (settings.Enabled is false)
            return;

        if (settings.Events.Speak is false)
            return;

        if (settings.Events.HypeTrain == false)
            return;

        // Level, progress and contributor count are the values left by the start handler.
        RaiseLogged(Module.q<string>(-913440515), string.Format(Module.t<string>(883957507), retryCount, hypeTrainProgress, hypeTrainContributors.Count));

        var record  = new LevelRecord<int, int, string>(retryCount, hypeTrainContributors.Count, hypeTrainProgress.ToString(Module.q<string>(1314725070)));
        var message = TemplateRenderer.Render(settings.Events.GetEventString(EventString.HypeTrainEnded), new object[] { record });

        // An empty message skips speaking but still reaches the reset below. A missing voice or
        // preset returns early and skips that reset.
        if (string.IsNullOrEmpty(message) is false)
        {
            var source = voiceSelector.SelectVoice(settings.Events.Voice, [settings.DefaultVoice]);

            if (source == null)
                return;

            var preset = source.GetPreset();

            if (SpeechPreset.IsEqualTo(preset, null))
                return;

            var device = RandomTokenGenerator.CoalesceGuid(source.AudioDevice, settings.AudioOutput.DeviceGuid);
            var info   = new NamedEventInfo
                         {
                             Name    = Module.t<string>(-715448075),
                             Details = e,
                             State   = preset,
                             Label   = message
                         };

            try
            {
                audioQueue.Enqueue(message, preset, device, info, false);
            }
            catch (SpeechException)
            {
                Log.Debug(preset.Name + Module.t<string>(-623948175));

                RaiseLogged(Module.q<string>(2046552232), preset.Name + Module.q<string>(1254031188));
            }
        }

        // Clearing these values makes the next train start from zero.
        retryCount        = 0;
        hypeTrainProgress = 0d;
        hypeTrainContributors.Clear();
    }
}
