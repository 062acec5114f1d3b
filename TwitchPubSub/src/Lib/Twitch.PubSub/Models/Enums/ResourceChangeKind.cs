/// <summary>
/// Whether a resource was created or updated; Unknown is the zero default.
/// </summary>
public enum ResourceChangeKind
{
    Unknown,
    Created,
    Updated
}
