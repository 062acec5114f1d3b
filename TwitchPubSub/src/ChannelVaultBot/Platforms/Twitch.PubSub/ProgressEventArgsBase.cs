/*
 * Empty EventArgs base shared by the level and user progress payload classes.
 */
using System;

public class ProgressEventArgsBase : EventArgs
{
    public ProgressEventArgsBase() { }
}
