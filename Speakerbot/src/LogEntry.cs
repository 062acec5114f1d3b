/*
 * Holds one log record with a level, message and category, stamped with the local time when it is
 * constructed, and exposes a formatted line for display.
 */
using System;
using Module = _596RRGpEc77xrLIuVbsDesu3KfA.n3MECFLtve91Q1ZJKTHDJzqenKC;

public class LogEntry {
    DateTime _timestamp;

    string _level;

    string _message;

    ItemCategory _category;

    public string DisplayText {
        // Built on each read from the stored timestamp, the level upper-cased with the invariant
        // culture, and the message.
        get { return string.Format(Module.q<string>(-798565122), Timestamp, Level.ToUpperInvariant(), Message); }
    }

    DateTime Timestamp {
        get { return _timestamp; }
        set { _timestamp = value; }
    }

    string Level {
        get { return _level; }
        set { _level = value; }
    }

    string Message {
        get { return _message; }
        set { _message = value; }
    }

    public ItemCategory Category {
        get { return _category; }
        set { _category = value; }
    }

    public LogEntry(string level, string message, ItemCategory category) {
        Timestamp = DateTime.Now;
        Level = level;
        Message = message;
        Category = category;
    }
}
