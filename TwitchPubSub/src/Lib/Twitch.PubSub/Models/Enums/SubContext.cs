/// <summary>
/// Subscription contexts; there is no Unknown member, so the default value is Sub.
/// </summary>
public enum SubContext
{
    Sub,
    Resub,
    Subgift,
    Anonsubgift
}
