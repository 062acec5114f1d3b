/*
 * Exception tied to a VoiceType; its message comes from formatting the voice into a text fetched
 * through Module.p.
 */
using System;
using Speaker.Enums;

public class InvalidVoiceException : Exception
{
    public VoiceType Voice { get; set; }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public InvalidVoiceException(VoiceType voiceType) : base(
        string.Format(Module.p<string>(-1910790962), voiceType))
    {
        Voice = voiceType;
    }
}
