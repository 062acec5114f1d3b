using System.Runtime.CompilerServices;

public class KeyedReport : ReportBase
{
  private string _id;

  public string Id
  {
    get
    {
      return this._id;
    }
    set
    {
      this._id = value;
    }
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public override string ToString()
  {
    // Same positions as IdentifiedReport: the flag marker (empty when false), then Id, then Label.
    // ValueSource must be set.
    return string.Format(Module.r<string>(992015536), (object) ValueSource.GetText(), (object) ValueSource.GetAmount(), (object) ValueSource.GetRatio(), (object) ValueSource.GetScale(), ValueSource.GetFlag() ? Module.p<string>(1555842533) : string.Empty, (object) Id, (object) Label);
  }
}
