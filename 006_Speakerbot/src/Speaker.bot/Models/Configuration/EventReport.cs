using System;

public class EventReport : ReportBase
{
    public string Message { get; set; }

    public EventArgs EventData { get; set; }
}
