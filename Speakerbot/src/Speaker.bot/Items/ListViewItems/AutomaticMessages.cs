/// <summary>
/// The texts that the list rows show for an entry's flag (missing from the first commit; written from its callers,
/// ScoredListItem and VoiceListItem, which show whether an entry is enabled or ignored).
/// </summary>
internal static class AutomaticMessages
{
    public const string ACTIVE = "Yes";

    public const string IGNORED = "No";
}
