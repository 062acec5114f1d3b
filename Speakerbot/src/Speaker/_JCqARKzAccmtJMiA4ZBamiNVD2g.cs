/*
 * Two chat event kinds, Message and Action, valued 0 and 1.
 */
using Speaker.Enums;
using System;

public enum ChatEventKind
{
    Message,
    Action
}
