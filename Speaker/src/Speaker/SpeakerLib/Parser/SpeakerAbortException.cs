/*
 * Exception raised when a named voice is missing, keeping that name in VoiceName.
 */
using System;
using System.Runtime.CompilerServices;

public class VoiceNotFoundException : Exception
{
    public string VoiceName { get; set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public VoiceNotFoundException(string voiceName) : base(voiceName + "SpeakerException: ")
    {
        VoiceName = voiceName;
    }
}
