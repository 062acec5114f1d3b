/*
 * Decides whether a viewer may use custom commands by matching their role or status against the
 * permission flags in settings.
 */
using Twitch.Common.Enums;

public partial class SpeechEventHandler
{
    private bool IsAuthorized(Viewer viewer)
    {
        var v = viewer;
        var permissions = this.settings.CustomCommands.Permissions;

        // The first matching flag returns true, so a moderator without the Moderator flag can
        // still pass through the Subscriber, VIP, Regular or Viewer checks.
        if (v.Role == ViewerRole.Streamer && permissions.HasFlag(UserRoles.Broadcaster))
            return true;
        if (v.Role == ViewerRole.Moderator && permissions.HasFlag(UserRoles.Moderator))
            return true;
        if (v.IsSubscribed && permissions.HasFlag(UserRoles.Subscriber))
            return true;
        if (v.Role == ViewerRole.VIP && permissions.HasFlag(UserRoles.Vip))
            return true;
        if (v.IsRegular && permissions.HasFlag(UserRoles.Regular))
            return true;

        // With the Viewer flag set, every viewer passes.
        return permissions.HasFlag(UserRoles.Viewer);
    }
}
