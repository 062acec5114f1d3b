using System;

namespace Speaker.bot.Services.Events.Models
{
    [Serializable]
    public enum EventSource
    {
        [EventSourceAttribute("None")]
        None = 0x0,

        [EventSourceAttribute("Application")]
        Application = 9000,

        [EventSourceAttribute("TextToSpeech")]
        TextToSpeech = 23000,

        [EventSourceAttribute("Invalid")]
        Invalid = 0x7FFFFFFF
    }
}
