/// <summary>
/// Formats the clip's voice settings with Suffix and Label, and ToString returns FormatSummary's
/// text.
/// </summary>
public class SummaryReport : ReportBase
{
    public string Suffix { get; set; }

    public override string ToString()
    {
        return FormatSummary();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public string FormatSummary()
    {
        // Measurement must be non-null, and the random-voice slot gets its text only when
        // IsRandomVoice is true, otherwise an empty string.
        return string.Format(Module.s<string>(1366025229), Measurement.VoiceName,
            Measurement.Pitch,
            Measurement.Volume,
            Measurement.Rate,
            Measurement.IsRandomVoice ? Module.p<string>(-942405177) : string.Empty,
            Suffix,
            Label);
    }
}
