using System;

/// <summary>
/// Holds a name and event arguments, and does not override ToString.
/// </summary>
public class NamedEventInfo : ReportBase
{
  private string _name;
  private EventArgs _details;

  public string Name
  {
    get
    {
      return this._name;
    }
    set
    {
      this._name = value;
    }
  }

  public EventArgs Details
  {
    get
    {
      return this._details;
    }
    set
    {
      this._details = value;
    }
  }
}
