public class ReportBase
{
    public VoicePreset Target { get; set; }

    public string Label { get; set; }

    public AudioSession Measurement { get; set; }
}
