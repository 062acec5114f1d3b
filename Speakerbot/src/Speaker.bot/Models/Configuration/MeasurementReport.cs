/// <summary>
/// Formats the clip's voice settings with the viewer's display text and Label. ToString returns
/// FormatMeasurement's result, and Scale is stored alongside.
/// </summary>
public class MeasurementReport : ReportBase
{
    public Viewer Unit { get; set; }

    public ChannelState Scale { get; set; }

    public override string ToString()
    {
        return FormatMeasurement();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public string FormatMeasurement()
    {
        // Both Measurement and Unit must be non-null, or a NullReferenceException is thrown here.
        return string.Format(Module.r<string>(111112802), Measurement.VoiceName,
            Measurement.Pitch,
            Measurement.Volume,
            Measurement.Rate,
            Measurement.IsRandomVoice ? Module.r<string>(736522935) : string.Empty,
            Unit.Display,
            Label);
    }
}
