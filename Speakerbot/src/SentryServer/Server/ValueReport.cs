using System.Runtime.CompilerServices;

public class ValueReport : ReportBase
{
  [MethodImpl(MethodImplOptions.NoInlining)]
  public override string ToString()
  {
    // Takes only six arguments, with no Id or style. Label directly follows the flag slot.
    return string.Format(Module.q<string>(-1655483715), (object) ValueSource.GetText(), (object) ValueSource.GetAmount(), (object) ValueSource.GetRatio(), (object) ValueSource.GetScale(), ValueSource.GetFlag() ? Module.t<string>(-1899735521) : string.Empty, (object) Label);
  }
}
