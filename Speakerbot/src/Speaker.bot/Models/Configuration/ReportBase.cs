/// <summary>
/// Holds a target preset, a label and a voice clip for report subclasses.
/// </summary>
public class ReportBase
{
    public VoicePreset Target { get; set; }

    public string Label { get; set; }

    public VoiceClip Measurement { get; set; }
}
