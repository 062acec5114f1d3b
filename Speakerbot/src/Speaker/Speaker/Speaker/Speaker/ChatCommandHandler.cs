/*
 * Turns a channel point redemption into queued speech. The handler resolves the viewer and logs
 * the redemption, then stops unless three settings switches are all on. It finds the configured
 * reward entry, creating and saving one from fetched reward data if none exists, and records the
 * redemption. It then takes exactly one of three speech paths: the generic event template, the
 * viewer's own input, or one of the reward's weighted messages. Each path picks a voice, preset
 * and device, builds event info and hands everything to the audio queue. The static helpers at the
 * end are one-line accessors that the handler reads redemption and reward fields through.
 */
using System;
using System.Linq;
using Speaker.bot.Enums;
using Twitch.Common.Enums;

public partial class ChatCommandHandler
{

    private async void RewardsChannelPointRedemption(ChannelPointRedemption redemption)
    {
        // The closure carries the redemption and this handler, so its MatchesSource and
        // LoadPageAsync members can work with them when passed as delegates below.
        var closure = new PageLoadClosure();
        closure.Source = redemption;
        closure.Owner = this;
        var userId = GetMessage(closure.Source);
        // ConfigureAwait(false) lets the remaining work, including settings writes and enqueueing,
        // continue on any thread-pool thread.
        var viewer = await SpeakAsync(userId, GetUserName(closure.Source), GetDisplayName2(closure.Source), ViewerRole.Viewer, null, true).ConfigureAwait(false);
        var viewerLabel = GetDisplayName(viewer);
        // Viewer lookup and this log line run before the enable checks, so they happen even when
        // speaking is switched off.
        RaiseLogged(Module.p<string>(79132858), FormatMessage(Module.t<string>(-1835400516), viewer.Display, GetRewardTitle(GetRewardIdentity(closure.Source)), GetRewardCost(GetRewardIdentity(closure.Source))));
        if (!settings.Enabled)
        {
            return;
        }
        if (!settings.Events.Speak)
        {
            return;
        }
        if (!settings.Events.ChannelPoints)
        {
            return;
        }
        var reward = settings.Redemptions.Rewards.FirstOrDefault(closure.MatchesSource);
        // Recording comes before the Ignored check, so ignored rewards are still recorded.
        userFilter.RecordRedemption(viewer, GetRewardTitle(closure.Source), GetLabelText(GetRewardIdentity(closure.Source)), GetRewardTitle(GetRewardIdentity(closure.Source)), GetRewardCost(GetRewardIdentity(closure.Source)));
        if (DialogueChoice.IsEqualTo(reward, null))
        {
            // An unknown reward is fetched and added as a default entry: not ignored, no input
            // reading, and an empty voice Guid. It is saved at once, before anything is spoken.
            var customReward = await RunAsync<CustomReward>(closure.LoadPageAsync).ConfigureAwait(false);
            reward = new DialogueChoice
            {
                Id = GetViewerName(customReward),
                Name = GetViewerDisplay(customReward),
                Cost = GetViewerCost(customReward),
                UserInput = IsViewerActive(customReward),
                Ignored = false,
                SayInput = false,
                Voice = Guid.Empty
            };
            settings.Redemptions.Rewards.Add(reward);
            settings.Save();
        }
        faulted?.Invoke(this, reward);
        if (reward.Ignored)
        {
            return;
        }
        // Branch order matters: a reward with no messages uses the generic template whenever
        // SpeakGeneric is on, even if SayInput is set. SayInput is only reached when that first
        // branch is skipped.
        if (!reward.HasMessages && settings.Redemptions.SpeakGeneric)
        {
            // The template receives cost, raw display name, reward title and details text, in that
            // order. The message branch instead passes the resolved viewer label.
            var input = new InputItem<int, string, string, string>(GetRewardCost(GetRewardIdentity(closure.Source)), GetDisplayName2(closure.Source), GetRewardTitle(GetRewardIdentity(closure.Source)), GetDetailsText(closure.Source));
            var text = TemplateRenderer.Render(settings.Events.GetMessage(EventString.ChannelPoints), new object[] { input });
            // Here the voice candidates are only the event voice and the default voice, since the
            // reward's own voice is not consulted. A null voice or null preset ends the handler
            // without speaking.
            var voice = voiceSelector.SelectVoice(settings.Events.Voice, new Guid?[] { settings.DefaultVoice });
            if (voice == null)
            {
                return;
            }
            var preset = voice.GetPreset();
            if (SpeechPreset.IsEqualTo(preset, null))
            {
                return;
            }
            var device = RandomTokenGenerator.CoalesceGuid(voice.AudioDevice, settings.AudioOutput.DeviceGuid);
            var info = new NamedEventInfo { Name = Module.r<string>(1009253779), Details = closure.Source, State = preset, Label = text };
            try
            {
                audioQueue.Enqueue(text, preset, device, info, false);
            }
            catch (SpeechException)
            {
                LogDebug(JoinStrings(new string[] { preset.Name, Module.q<string>(1587847539), reward.Name, Module.s<string>(1983587747), viewer.Display }));
                RaiseLogged(Module.q<string>(2046552232), JoinStrings(new string[] { preset.Name, Module.q<string>(1587847539), reward.Name, Module.t<string>(14708457), viewer.Display }));
            }
            return;
        }
        if (reward.SayInput)
        {
            // An empty details text means the viewer gave no input, so nothing is spoken.
            if (IsBlank(GetDetailsText(closure.Source)))
            {
                return;
            }
            var text = GetDetailsText(closure.Source);
            // The reward's own voice is offered first, with the event voice and default voice
            // listed after it.
            var voice = voiceSelector.SelectVoice(reward.Voice, new Guid?[] { settings.Events.Voice, settings.DefaultVoice });
            if (voice == null)
            {
                return;
            }
            var preset = voice.GetPreset();
            if (SpeechPreset.IsEqualTo(preset, null))
            {
                return;
            }
            var device = RandomTokenGenerator.CoalesceGuid(voice.AudioDevice, settings.AudioOutput.DeviceGuid);
            var info = new NamedEventInfo { Name = Concatenate(Module.t<string>(2139317130), reward.Name), Details = closure.Source, State = preset, Label = text };
            try
            {
                audioQueue.Enqueue(text, preset, device, info, false);
            }
            catch (SpeechException)
            {
                LogDebug(JoinStrings(new string[] { preset.Name, Module.t<string>(-1789650566), reward.Name, Module.p<string>(1420141827), viewer.Display }));
                RaiseLogged(Module.p<string>(612716919), JoinStrings(new string[] { preset.Name, Module.q<string>(1587847539), reward.Name, Module.s<string>(1983587747), viewer.Display }));
            }
            return;
        }
        // A reward that has no messages, and reached this point with SpeakGeneric off and SayInput
        // off, produces no speech.
        if (reward.HasMessages)
        {
            var input = new InputItem<int, string, string, string>(GetRewardCost(GetRewardIdentity(closure.Source)), viewerLabel, GetRewardTitle(GetRewardIdentity(closure.Source)), GetDetailsText(closure.Source));
            // One message is drawn by weight from the reward and rendered with the same four
            // fields as the generic template.
            var text = TemplateRenderer.Render(reward.PickWeightedMessage(), new object[] { input });
            var voice = voiceSelector.SelectVoice(reward.Voice, new Guid?[] { settings.Events.Voice, settings.DefaultVoice });
            if (voice == null)
            {
                return;
            }
            var preset = voice.GetPreset();
            if (SpeechPreset.IsEqualTo(preset, null))
            {
                return;
            }
            var device = RandomTokenGenerator.CoalesceGuid(voice.AudioDevice, settings.AudioOutput.DeviceGuid);
            var info = new NamedEventInfo { Name = Concatenate(Module.r<string>(-2015872283), reward.Name), Details = closure.Source, State = preset, Label = text };
            try
            {
                audioQueue.Enqueue(text, preset, device, info, false);
            }
            catch (SpeechException)
            {
                LogDebug(JoinStrings(new string[] { preset.Name, Module.p<string>(-1432267884), reward.Name, Module.q<string>(-1550726276), viewer.Display }));
                RaiseLogged(Module.q<string>(2046552232), JoinStrings(new string[] { preset.Name, Module.q<string>(1587847539), reward.Name, Module.t<string>(14708457), viewer.Display }));
            }
        }
    }

    internal static string GetMessage(RewardDetails details)
    {
        return details.GetMessage();
    }

    internal static string GetUserName(RewardDetails details)
    {
        return details.GetUserName();
    }

    internal static string GetDisplayName2(RewardDetails details)
    {
        return details.GetDisplayName();
    }

    internal static LabelSource GetRewardIdentity(RewardDetails details)
    {
        return details.GetReward();
    }

    internal static string GetRewardTitle(LabelSource source)
    {
        return source.GetTitle();
    }

    internal static int GetRewardCost(LabelSource source)
    {
        return source.GetCost();
    }

    /// <summary>
    /// Uses string.Format with exactly three arguments, so the format may use only placeholders {0}
    /// to {2}; a higher index throws FormatException.
    /// </summary>
    internal static string FormatMessage(string format, object first, object second, object third)
    {
        return string.Format(format, first, second, third);
    }
}
