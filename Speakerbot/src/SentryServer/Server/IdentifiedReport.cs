using System.Runtime.CompilerServices;

public class IdentifiedReport : ReportBase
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
    // Same argument order as the other reports, with Id before Label. The flag slot is empty when
    // false.
    return string.Format(Module.s<string>(1215082009), (object) ValueSource.GetText(), (object) ValueSource.GetAmount(), (object) ValueSource.GetRatio(), (object) ValueSource.GetScale(), ValueSource.GetFlag() ? Module.t<string>(-1899735521) : string.Empty, (object) Id, (object) Label);
  }
}
