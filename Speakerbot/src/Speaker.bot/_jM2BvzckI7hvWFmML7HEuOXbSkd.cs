/*
 * Bit flags for chat user roles; values combine with bitwise OR.
 */
using Speaker.Enums;
using System;

[Flags]
public enum UserRoles {
    Broadcaster = 1,
    Moderator = 2,
    Subscriber = 4,
    Vip = 8,
    Regular = 16,
    Forced = 32,
    Ignored = 64,
    Viewer = 256
}
