using System;
using System.Runtime.CompilerServices;

public class ContextException : Exception
{
  private string _code;
  private string _detail;

  public string Code
  {
    get
    {
      return this._code;
    }
    set
    {
      this._code = value;
    }
  }

  public string Detail
  {
    get
    {
      return this._detail;
    }
    set
    {
      this._detail = value;
    }
  }

  /// <summary>
  /// The base message is detail plus a fixed suffix, while Code and Detail keep the raw arguments.
  /// </summary>
  [MethodImpl(MethodImplOptions.NoInlining)]
  public ContextException(string code, string detail)
    : base(detail + Module.r<string>(1646433156))
  {
    this.Code = code;
    this.Detail = detail;
  }
}
