/// <summary>
/// Formats a voice clip's settings with Caption and Label, and ToString returns FormatCompact's
/// text.
/// </summary>
public class CompactReport : ReportBase
{
    public string Caption { get; set; }

    public override string ToString()
    {
        return FormatCompact();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public string FormatCompact()
    {
        // Measurement must be set or this throws, and the fifth argument is empty text unless
        // IsRandomVoice is true.
        return string.Format(Module.q<string>(1931548378), Measurement.VoiceName,
            Measurement.Pitch,
            Measurement.Volume,
            Measurement.Rate,
            Measurement.IsRandomVoice ? Module.r<string>(736522935) : string.Empty,
            Caption,
            Label);
    }
}
