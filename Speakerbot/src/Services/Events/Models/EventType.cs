/*
 * Assigns fixed numeric codes to serializable event types. An attribute on each member pairs it
 * with an EventSource value and a display label. Application codes sit at 9010 and 9011, and
 * text-to-speech codes run from 23001 to 23006. Renumbering a member changes what any stored or
 * compared code refers to.
 */
namespace Speaker.bot.Services.Events.Models
{
    [System.Serializable]
    public enum EventType
    {
        /// <summary>
        /// The attribute's first argument is the source and its second is the label text.
        /// </summary>
        [EventTypeAttribute(Speaker.bot.Services.Events.Models.EventSource.Application, "Started Speaking")]
        ApplicationStartedSpeaking = 9010,

        [EventTypeAttribute(Speaker.bot.Services.Events.Models.EventSource.Application, "Stopped Speaking")]
        ApplicationStoppedSpeaking = 9011,

        /// <summary>
        /// The text-to-speech codes are consecutive, so adding one after 23006 keeps the range
        /// contiguous.
        /// </summary>
        [EventTypeAttribute(Speaker.bot.Services.Events.Models.EventSource.TextToSpeech, "Text Queued")]
        TextToSpeechTextQueued = 23001,

        [EventTypeAttribute(Speaker.bot.Services.Events.Models.EventSource.TextToSpeech, "Engine Processed")]
        TextToSpeechEngineProcessed = 23002,

        [EventTypeAttribute(Speaker.bot.Services.Events.Models.EventSource.TextToSpeech, "Playing")]
        TextToSpeechPlaying = 23003,

        [EventTypeAttribute(Speaker.bot.Services.Events.Models.EventSource.TextToSpeech, "Finished")]
        TextToSpeechFinished = 23004,

        [EventTypeAttribute(Speaker.bot.Services.Events.Models.EventSource.TextToSpeech, "Deleted")]
        TextToSpeechDeleted = 23005,

        [EventTypeAttribute(Speaker.bot.Services.Events.Models.EventSource.TextToSpeech, "Error")]
        TextToSpeechError = 23006
    }
}
