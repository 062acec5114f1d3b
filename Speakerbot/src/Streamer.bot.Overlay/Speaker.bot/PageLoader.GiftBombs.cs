/*
 * Speaks a gift-bomb announcement. It records a named gifter as a viewer, stops unless speech,
 * event speaking and gift-bomb events are all enabled, and fills a message template. It then logs
 * the message, picks a voice preset and audio device, and passes the text to the speech service.
 * Two helpers send chat text and apply a per-viewer cooldown.
 */
using System;
using System.Threading.Tasks;
using Serilog;
using Speaker.bot.Enums;
using Twitch.Common.Enums;

public partial class PageLoader
{
    private async Task SendChatMessageAsync(string text)
    {
        await clientSocket.SendMessageAsync(text).ConfigureAwait(false);
    }

    private async Task ApplyCooldownAsync(Viewer viewer, int seconds)
    {
        Cooldown cooldown = new Cooldown();
        cooldown.Seconds = seconds;
        // The remote cooldown request is awaited before the local map entry is written.
        await _api.RequestAsync(_account.Id, viewer.Id.ToString(), cooldown.Seconds, null).ConfigureAwait(false);
        // The local expiry is measured from when the remote call returns, so 30 seconds gives an
        // entry about 30 seconds after the request finished.
        cooldowns.AddOrUpdate(viewer.Id, DateTime.Now.AddSeconds(cooldown.Seconds), cooldown.Update);
    }

    private async void OnGiftBomb(CommandRequest request)
    {
        Viewer viewer = null;
        // The viewer record is updated before the enabled checks, so it happens even when speaking
        // is switched off.
        if (!request.IsAnonymous())
        {
            viewer = await AddOrUpdateViewerAsync(request.GetUserId(), request.GetLogin(), request.GetDisplayName(), default(ViewerRole), null).ConfigureAwait(false);
        }

        if (!settings.Enabled)
        {
            return;
        }
        if (!settings.events.Speak)
        {
            return;
        }
        if (!settings.events.GiftBomb)
        {
            return;
        }

        string tier = TierFormatter.ToTierKey(request.GetEventPayload());
        string gifter;
        if (request.IsAnonymous())
        {
            gifter = Module.t<string>(-1368190419);
        }
        else
        {
            gifter = GetDisplayName(viewer);
        }

        // Bundles gifter, count, total and tier as the single object the template is formatted
        // against.
        DonorTier<string, int, int, string> gift = new DonorTier<string, int, int, string>(gifter, request.GetCount(), request.GetTotal(), tier);

        string template;
        // A total above zero picks the template that mentions it; a total of 0 falls back to the
        // plain gift-bomb wording.
        if (request.GetTotal() > 0)
        {
            template = settings.events.GetEventString(EventString.GiftBombWithTotal);
        }
        else
        {
            template = settings.events.GetEventString(EventString.GiftBomb);
        }

        string message = TemplateFormatter.Format(template, new object[] { gift });
        RaiseMessageLogged(Module.s<string>(-1745714238), string.Format(Module.s<string>(-16702543), new object[] { request.GetCount(), tier, gifter, request.GetTotal() }));
        RaiseMessageLogged(Module.p<string>(1668742177), Module.s<string>(1915734901) + message + Module.p<string>(593638735));

        // The default voice is passed as the fallback id; if neither matches, nothing is spoken.
        DeviceModel voice = speakers.FindSpeakerInIds(settings.events.Voice, new Guid?[] { settings.DefaultVoice });
        if (voice == null)
        {
            return;
        }

        VoicePreset preset = voice.GetRandomVoice();
        if (preset == null)
        {
            return;
        }

        Guid? device = RandomTokenGenerator.CoalesceGuid(voice.AudioDevice, settings.textToSpeech.DeviceGuid);

        EventReport report = new EventReport
        {
            Message = Module.t<string>(1301727100),
            EventData = request,
            Target = preset,
            Label = message
        };
        try
        {
            speechService.SpeakText(message, preset, device, report);
        }
        catch (SuffixedException)
        {
            Log.Debug(string.Format(Module.r<string>(-1632782194), preset.Name, request.GetCount(), gifter));
            RaiseMessageLogged(Module.q<string>(-1498402075), string.Format(Module.s<string>(-199640736), preset.Name, request.GetCount(), gifter));
        }
    }
}
