/*
 * Marks user categories as single bits that combine with bitwise OR.
 */
using System;

[Flags]
public enum UserFilter
{
    Broadcaster = 1,

    Moderator = 1 << 1,

    Subscriber = 1 << 2,

    Vip = 1 << 3,

    Regular = 1 << 4,

    Forced = 1 << 5,

    Ignored = 1 << 6,

    /// <summary>
    /// Viewer skips bit 7 (value 128) and uses 256.
    /// </summary>
    Viewer = 1 << 8
}
