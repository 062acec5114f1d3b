using System;

public class DetailedException : Exception
{
  private string _code;
  private string _reason;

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

  public string Reason
  {
    get
    {
      return this._reason;
    }
    set
    {
      this._reason = value;
    }
  }

  /// <summary>
  /// The message goes to the base unchanged. Code and reason are stored separately and are not part
  /// of it.
  /// </summary>
  public DetailedException(string code, string reason, string message)
    : base(message)
  {
    this.Code = code;
    this.Reason = reason;
  }
}
