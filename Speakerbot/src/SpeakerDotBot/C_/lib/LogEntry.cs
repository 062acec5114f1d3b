/*
 * Holds one chat line with its author, a report context and the local time of construction, and
 * renders it for display.
 */
using System;

public class LogEntry
{
    DateTime _timestamp;
    string _userName;
    string _chatMessage;
    ReportBase _context;

    public string FormattedMessage
    {
        // Uses the culture's short time pattern: user "user" saying "hi" at 15:45 gives "[15:45]
        // <[USER]> hi". A null user name throws here.
        get { return string.Format("[{0:t}] <[{1}]> {2}", _Timestamp, _UserName.ToUpperInvariant(), _ChatMessage); }
    }

    DateTime _Timestamp { get => _timestamp; set => _timestamp = value; }
    string _UserName { get => _userName; set => _userName = value; }
    string _ChatMessage { get => _chatMessage; set => _chatMessage = value; }

    public ReportBase Context { get => _context; set => _context = value; }

    public LogEntry(string userName, string chatMessage, ReportBase context)
    {
        _timestamp = DateTime.Now;
        _userName = userName;
        _chatMessage = chatMessage;
        _context = context;
    }
}
