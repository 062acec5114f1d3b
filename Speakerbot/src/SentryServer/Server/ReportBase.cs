using System.Runtime.CompilerServices;

/// <summary>
/// Shared report fields. Subclasses read ValueSource in ToString, so it must be assigned before
/// formatting.
/// </summary>
public class ReportBase
{
  private SpeechPreset _state;
  private string _label;
  private DataEventArgs _valueSource;

  public SpeechPreset State
  {
    get
    {
      return this._state;
    }
    set
    {
      this._state = value;
    }
  }

  public string Label
  {
    get
    {
      return this._label;
    }
    set
    {
      this._label = value;
    }
  }

  public DataEventArgs ValueSource
  {
    get
    {
      return this._valueSource;
    }
    set
    {
      this._valueSource = value;
    }
  }
}
