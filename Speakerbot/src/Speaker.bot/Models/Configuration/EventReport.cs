/*
 * Formats the clip's voice settings with Message and Label, using the same template that
 * MeasurementReport fills with its viewer's Display.
 */
using System;

public class EventReport : ReportBase
{
    public string Message { get; set; }

    public EventArgs EventData { get; set; }

    public override string ToString()
    {
        return string.Format(Module.r<string>(111112802), Measurement.VoiceName,
            Measurement.Pitch,
            Measurement.Volume,
            Measurement.Rate,
            Measurement.IsRandomVoice ? Module.r<string>(736522935) : string.Empty,
            Message,
            Label);
    }
}
