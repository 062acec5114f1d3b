using Twitch.Common.Enums;

/// <summary>
/// A Twitch user account (missing from the first commit; written from its callers, ViewerExtensions, ViewerRegistry and
/// Viewer, with the members they read).
/// </summary>
public class Account
{
    public string Id { get; set; }

    public string Name { get; set; }

    public string Display { get; set; }

    public ViewerRole Role { get; set; }

    public bool Subscribed { get; set; }
}

/// <summary>A user seen in the channel's chat (missing from the first commit, like Account).</summary>
public class ChatMessage2 : Account
{
    /// <summary>Twitch's broadcaster type: "partner", "affiliate" or empty (a channel without subscriptions).</summary>
    public string BroadcasterType { get; set; }
}

/// <summary>
/// A viewer's ban or timeout as Twitch reports it (missing from the first commit; written from its caller,
/// ViewerRegistry.ApplyViewerUpdates, where a listed viewer whose record is not active is timed out): active again
/// once the timeout has run out; a ban without an end never is.
/// </summary>
public class ViewerRecord
{
    public string UserId { get; set; }

    public System.DateTime? ExpiresAt { get; set; }

    public bool IsActive() => ExpiresAt != null && ExpiresAt <= System.DateTime.Now;
}
