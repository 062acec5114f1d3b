/// <summary>
/// Response actions Update, Cancel and Go, with Unknown as the zero default.
/// </summary>
public enum ResponseAction
{
    Unknown,
    Update,
    Cancel,
    Go
}
