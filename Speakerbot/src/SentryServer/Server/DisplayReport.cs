using System.Runtime.CompilerServices;

public class DisplayReport : ReportBase
{
  private Chatter _style;
  private MessageBatch _layout;

  public Chatter Style
  {
    get
    {
      return this._style;
    }
    set
    {
      this._style = value;
    }
  }

  public MessageBatch Layout
  {
    get
    {
      return this._layout;
    }
    set
    {
      this._layout = value;
    }
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public override string ToString()
  {
    // Arguments are positional: text, amount, ratio, scale, flag marker (empty when false),
    // Style.Display, Label. ValueSource and Style must be set.
    return string.Format(Module.q<string>(-1352014305), (object) ValueSource.GetText(), (object) ValueSource.GetAmount(), (object) ValueSource.GetRatio(), (object) ValueSource.GetScale(), ValueSource.GetFlag() ? Module.r<string>(-1482676922) : string.Empty, (object) Style.Display, (object) Label);
  }
}
