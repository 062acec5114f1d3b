/// <summary>
/// Creation status with only Create beyond the zero default, Unknown.
/// </summary>
public enum CreationStatus
{
    Unknown,
    Create
}
