/// <summary>
/// Lifecycle actions for content, with Unknown as the zero default value.
/// </summary>
public enum ContentLifecycleAction
{
    Unknown,
    Create,
    Update,
    Terminate,
    Complete,
    Archive
}
