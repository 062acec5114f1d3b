/*
 * Exception pairing a VoiceType with a caller-given message, which goes unchanged to the base
 * Exception.
 */
using System;
using Speaker.Enums;

public class VoiceFailureException : Exception
{
    public VoiceType Voice { get; set; }

    public VoiceFailureException(VoiceType voiceType, string message) : base(message)
    {
        Voice = voiceType;
    }
}
