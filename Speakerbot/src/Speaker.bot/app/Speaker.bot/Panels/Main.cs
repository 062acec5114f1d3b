/*
 * Handles a resubscription chat event. The viewer is first queued through QueueMessageAsync, then
 * checked against three settings gates. The message text is cleaned by banned-word, emote,
 * marker-string and word-limit filters, formatted into a template and spoken with a randomly
 * picked voice. The two drain helpers pass a non-empty batch list to SendBatchesAsync and differ
 * only in the boolean flag they send.
 */
using System;
using System.Collections.Generic;
using Serilog;
using Twitch.Common.Enums;

public partial class SpeechEventHandler
{
    /// <summary>
    /// Returns at once on an empty list, so SendBatchesAsync only receives at least one batch; this
    /// variant passes true.
    /// </summary>
    private async void DrainQueue(List<MessageBatch> queue)
    {
        if (queue.Count == 0)
        {
            return;
        }

        await this.SendBatchesAsync(queue, true);
    }

    /// <summary>
    /// Same as DrainQueue except that it passes false.
    /// </summary>
    private async void QueueDrain(List<MessageBatch> queue)
    {
        if (queue.Count == 0)
        {
            return;
        }

        await this.SendBatchesAsync(queue, false);
    }

    private async void HandleResubscription(MessageReceivedArgs viewer)
    {
        if (!viewer.IsActive())
        {
            this.retryPolicy.Update(viewer.GetLogin(), ProfileFormatter.GetRoleName(viewer.GetProfile()));
        }

        // Queueing happens before the enabled, speak and subscription gates, so it runs even when
        // speech is turned off.
        var result = await this.QueueMessageAsync(viewer.GetLogin(), viewer.GetUserName(), viewer.GetDisplayName(), default(ViewerRole), null, true).ConfigureAwait(false);

        if (!this.settings.Enabled)
        {
            return;
        }

        if (!this.settings.Capabilities.Speak)
        {
            return;
        }

        if (!this.settings.Capabilities.Subscriptions)
        {
            return;
        }

        var tier    = ProfileFormatter.GetProfileTag(viewer.GetProfile());
        var name    = this.GetViewerName(result);
        var message = viewer.GetMessageBody().Trim();

        // A banned-word hit clears the whole message, not just the word, and the resub is still
        // announced.
        if (this.FilterBannedWords(ref message))
        {
            this.WriteEventLog(string.Empty, result.Display);
            message = string.Empty;
        }

        if (!string.IsNullOrEmpty(message))
        {
            this.BuildEmoteList(viewer.GetRules(), new List<ExternalEmote>(), ref message);
        }

        // Strip keeps only the text before the first match; for "hi there" with the match at index
        // 3, message becomes "hi ". Any other active mode clears the message.
        if (!string.IsNullOrEmpty(message) && this.settings.UrlFilter != SpamFilterMode.Off)
        {
            var index = message.IndexOf("[unreadable]");
            if (index > -1)
            {
                if (this.settings.UrlFilter == SpamFilterMode.Strip)
                {
                    this.WriteEventLog(string.Empty, result.Display);
                    message = message.Substring(0, index);
                }
                else
                {
                    this.WriteEventLog(string.Empty, result.Display);
                    message = string.Empty;
                }
            }
        }

        // A message over the word limit is emptied rather than shortened.
        if (!string.IsNullOrEmpty(message) && this.ExceedsWordLimit(message, out var wordCount))
        {
            this.WriteEventLog(string.Empty, string.Format(string.Empty, result.Display, wordCount, message));
            message = string.Empty;
        }

        var progress = new LoyaltyProgress<string, int, int, string, string>(name, viewer.GetAmount(), viewer.GetCount(), tier, message);

        var body = viewer.GetMessageBody();
        // The choice uses the raw body, so a message emptied by the filters above still selects
        // the ResubWithMessage template.
        var template = !string.IsNullOrEmpty(body) && body.Length > 0
            ? this.settings.Capabilities.GetTemplate(Speaker.bot.Enums.EventString.ResubWithMessage)
            : this.settings.Capabilities.GetTemplate(Speaker.bot.Enums.EventString.Resub);

        var text = TemplateFormatter.Format(template, new object[] { progress });
        this.WriteEventLog(string.Empty, string.Format(string.Empty, result.Display, tier, viewer.GetAmount(), viewer.GetCount()));
        this.WriteEventLog(string.Empty, text);

        // A missing voice set or no pickable voice ends the method without speaking or logging.
        var voices = this.connectionState.FindVoices(this.settings.Capabilities.Voice, new Guid?[] { this.settings.DefaultVoice });
        if (voices == null)
        {
            return;
        }

        var voice = voices.PickRandomVoice();
        if (voice == null)
        {
            return;
        }

        var device  = RandomTokenGenerator.CoalesceGuid(voices.AudioDevice, this.settings.DeviceGuid.DeviceGuid);
        var request = new SpeechRequest2 { Name = string.Empty, Source = viewer, voice = voice, text = text };

        // Only SpeechException is caught and logged; other exceptions escape this async void
        // method.
        try
        {
            this.speechService.Speak(text, voice, device, request, false);
        }
        catch (SpeechException)
        {
            Log.Debug(voice.Name + result.Display);
            this.WriteEventLog(string.Empty, voice.Name + result.Display);
        }
    }
}
