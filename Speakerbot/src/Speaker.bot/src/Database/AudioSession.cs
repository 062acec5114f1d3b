using Speaker.Enums;

/// <summary>
/// One spoken message, as the speech service reports it (missing from the first commit). Written from its caller
/// UsageTracker.RecordUsage with only the members it reads; partial, so that the speech service's own members join it.
/// </summary>
public partial class AudioSession
{
    public VoiceType VoiceType { get; set; }

    public int CharacterCount { get; set; }

    public int SsmlCharacterCount { get; set; }
}
