/*
 * Lists event sources as serializable enum values, each carrying an EventSourceName string.
 */
using System;

namespace Speaker.bot.Services.Events.Models
{
    [Serializable]
    public enum EventSource
    {
        [EventSourceName("None")]
        None = 0x0,

        [EventSourceName("Application")]
        Application = 9000,

        [EventSourceName("TextToSpeech")]
        TextToSpeech = 23000,

        /// <summary>
        /// 0x7FFFFFFF equals int.MaxValue, the largest value this int-backed enum can hold.
        /// </summary>
        [EventSourceName("Invalid")]
        Invalid = 0x7FFFFFFF
    }
}
