// Stand-in for Twitch's chat client library (Twitch.ChatClient), which no package registry serves. It speaks Twitch's
// IRC over WebSocket for real: it signs in with the account's token (CAP REQ, PASS, NICK), joins the channel, answers
// PING, sends PRIVMSG lines, and turns the lines it receives (PRIVMSG, WHISPER, USERNOTICE, CLEARMSG, JOIN, PART) into
// the events the program listens to. Its types keep the names under which the program's files use them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Twitch.Common.Enums;

public class ChatClient : TwitchSocket
{
    private readonly ChatChannel _api;
    private readonly Dictionary<string, string> _senders = new Dictionary<string, string>();
    private string _joined;

    public ChatClient(string name, ChatChannel api)
    {
        Name = name;
        _api = api;
    }

    public string Name { get; }

    /// <summary>A chat message (with its bits, emotes and badges).</summary>
    public event EventHandler<RaidRequest> ChatMessage;

    public event EventHandler<ChatNoticeArgs> Whisper;

    /// <summary>Chatters that joined (present) and that left the channel.</summary>
    public event EventHandler<List<ChatterEntry>> ViewersJoined;

    public event EventHandler<List<ChatterEntry>> ViewersLeft;

    public event EventHandler<ClientConnectedEventArgs> Subscription;

    public event EventHandler<ClientDisconnectedEventArgs> Resubscription;

    public event EventHandler<ReplyRequest> GiftSubscription;

    public event EventHandler<CommandRequest> GiftBomb;

    public event EventHandler<DeliveryInfo> MessageDeleted;

    protected override async Task OnOpenedAsync()
    {
        await SendTextAsync("CAP REQ :twitch.tv/tags twitch.tv/commands twitch.tv/membership").ConfigureAwait(false);
        await SendTextAsync("PASS oauth:" + _api.AccessToken).ConfigureAwait(false);
        await SendTextAsync("NICK " + (_api.UserLogin ?? "justinfan" + new Random().Next(10000, 99999))).ConfigureAwait(false);
    }

    /// <summary>Joins a channel's chat (the signed-in broadcaster's).</summary>
    public Task JoinAsync(string channel)
    {
        _joined = channel.ToLowerInvariant();
        return SendTextAsync("JOIN #" + _joined);
    }

    public Task SendMessageAsync(string text)
    {
        return SendTextAsync("PRIVMSG #" + _joined + " :" + text);
    }

    protected override void OnText(string text)
    {
        foreach (var raw in text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
        {
            var line = IrcLine.Parse(raw);
            switch (line.Command)
            {
                case "PING":
                    SendRaw("PONG :" + line.Trailing);
                    break;
                case "001":
                    RaiseConnected();
                    break;
                case "PRIVMSG":
                    var message = ChannelState.From(line);
                    lock (_senders)
                    {
                        if (_senders.Count > 5000)
                            _senders.Clear();
                        if (message.Id != null)
                            _senders[message.Id] = message.UserId;
                    }
                    ChatMessage?.Invoke(this, new RaidRequest { Message = message });
                    break;
                case "WHISPER":
                    Whisper?.Invoke(this, new ChatNoticeArgs
                    {
                        UserId = line.Tag("user-id"), Login = line.Nick, DisplayName = line.Tag("display-name") ?? line.Nick,
                        Text = line.Trailing
                    });
                    break;
                case "JOIN":
                case "PART":
                    var chatters = new List<ChatterEntry> { new ChatterEntry { Login = line.Nick } };
                    (line.Command == "JOIN" ? ViewersJoined : ViewersLeft)?.Invoke(this, chatters);
                    break;
                case "CLEARMSG":
                    string sender;
                    lock (_senders)
                        _senders.TryGetValue(line.Tag("target-msg-id") ?? string.Empty, out sender);
                    MessageDeleted?.Invoke(this, new DeliveryInfo
                    {
                        MessageId = line.Tag("target-msg-id"), UserId = sender, Login = line.Tag("login"), Text = line.Trailing
                    });
                    break;
                case "USERNOTICE":
                    OnUserNotice(line);
                    break;
            }
        }
    }

    private void OnUserNotice(IrcLine line)
    {
        string kind = line.Tag("msg-id");
        SubscriptionTier tier = (line.Tag("msg-param-sub-plan") ?? "1000").ToTier();
        bool anonymous = kind != null && kind.StartsWith("anon");
        switch (kind)
        {
            case "sub":
                Subscription?.Invoke(this, new ClientConnectedEventArgs
                {
                    UserId = line.Tag("user-id"), UserLogin = line.Tag("login"), UserName = line.Tag("display-name"),
                    Tier = tier, Message = line.Trailing ?? string.Empty, Emotes = ChatToken.FromTag(line, line.Trailing)
                });
                break;
            case "resub":
                Resubscription?.Invoke(this, new ClientDisconnectedEventArgs
                {
                    UserId = line.Tag("user-id"), UserLogin = line.Tag("login"), UserName = line.Tag("display-name"),
                    Tier = tier, Message = line.Trailing ?? string.Empty, Emotes = ChatToken.FromTag(line, line.Trailing),
                    CumulativeMonths = line.IntTag("msg-param-cumulative-months"), StreakMonths = line.IntTag("msg-param-streak-months")
                });
                break;
            case "subgift":
            case "anonsubgift":
                GiftSubscription?.Invoke(this, new ReplyRequest
                {
                    SenderId = line.Tag("user-id"), SenderLogin = line.Tag("login"), SenderDisplayName = line.Tag("display-name"),
                    ViewerId = line.Tag("msg-param-recipient-id"), ViewerLogin = line.Tag("msg-param-recipient-user-name"),
                    ViewerDisplayName = line.Tag("msg-param-recipient-display-name"), Tier = tier, IsAnonymous = anonymous,
                    CumulativeMonths = line.IntTag("msg-param-months")
                });
                break;
            case "submysterygift":
            case "anonsubmysterygift":
                GiftBomb?.Invoke(this, new CommandRequest
                {
                    UserId = line.Tag("user-id"), Login = line.Tag("login"), DisplayName = line.Tag("display-name"),
                    Tier = tier, Count = line.IntTag("msg-param-mass-gift-count"),
                    Total = line.IntTag("msg-param-sender-count"), Anonymous = anonymous
                });
                break;
        }
    }
}

/// <summary>One IRC line: tags, prefix nick, command, middle parameters and trailing text.</summary>
public class IrcLine
{
    public Dictionary<string, string> Tags = new Dictionary<string, string>();
    public string Nick;
    public string Command;
    public List<string> Params = new List<string>();
    public string Trailing;

    public string Tag(string key)
    {
        return Tags.TryGetValue(key, out var value) && value.Length > 0 ? value : null;
    }

    public int IntTag(string key)
    {
        int.TryParse(Tag(key), out var value);
        return value;
    }

    public static IrcLine Parse(string raw)
    {
        var line = new IrcLine();
        string rest = raw;
        if (rest.StartsWith("@"))
        {
            int space = rest.IndexOf(' ');
            foreach (var pair in rest.Substring(1, space - 1).Split(';'))
            {
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                line.Tags[key] = eq < 0 ? string.Empty : Unescape(pair.Substring(eq + 1));
            }
            rest = rest.Substring(space + 1);
        }
        if (rest.StartsWith(":"))
        {
            int space = rest.IndexOf(' ');
            string prefix = rest.Substring(1, space - 1);
            int bang = prefix.IndexOf('!');
            line.Nick = bang < 0 ? prefix : prefix.Substring(0, bang);
            rest = rest.Substring(space + 1);
        }
        int colon = rest.IndexOf(" :", StringComparison.Ordinal);
        if (colon >= 0)
        {
            line.Trailing = rest.Substring(colon + 2);
            rest = rest.Substring(0, colon);
        }
        var parts = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        line.Command = parts.Length > 0 ? parts[0] : string.Empty;
        line.Params.AddRange(parts.Skip(1));
        if (line.Command == "PING" && line.Trailing == null)
            line.Trailing = line.Params.FirstOrDefault();
        return line;
    }

    private static string Unescape(string value)
    {
        return value.Replace("\\s", " ").Replace("\\:", ";").Replace("\\r", "\r").Replace("\\n", "\n").Replace("\\\\", "\\");
    }
}

/// <summary>The chat message event (the message is its state).</summary>
public class RaidRequest : EventArgs
{
    public ChannelState Message { get; set; }
}

/// <summary>A chat message: who sent it, its text, bits, emotes and the sender's badges (its Id is in the program's
/// own piece of this class, which the speech service reads).</summary>
public partial class ChannelState
{
    public string UserId { get; set; }
    public string Login { get; set; }
    public string DisplayName { get; set; }
    public string Text { get; set; }
    public int Bits { get; set; }
    public bool IsAction { get; set; }
    public bool IsHighlighted { get; set; }
    public bool IsBroadcaster { get; set; }
    public bool IsModerator { get; set; }
    public bool IsVip { get; set; }
    public bool IsSubscriber { get; set; }
    /// <summary>Login of the user whose message this one replies to ("@login " leads the text).</summary>
    public string ReplyParentLogin { get; set; }
    public List<ChatToken> Emotes { get; set; } = new List<ChatToken>();
    public List<EmoteDefinition> CheerEmotes { get; set; } = new List<EmoteDefinition>();

    /// <summary>A cheer sent anonymously (Twitch's stand-in account).</summary>
    public bool IsAnonymous => Login == "ananonymouscheerer";

    public ViewerRole Role => IsBroadcaster ? ViewerRole.Broadcaster : IsModerator ? ViewerRole.Moderator : IsVip ? ViewerRole.Vip : ViewerRole.Viewer;

    public static ChannelState From(IrcLine line)
    {
        string text = line.Trailing ?? string.Empty;
        bool action = text.StartsWith("\u0001ACTION ") && text.EndsWith("\u0001");
        if (action)
            text = text.Substring(8, text.Length - 9);
        string badges = line.Tag("badges") ?? string.Empty;
        var message = new ChannelState
        {
            Id = line.Tag("id"), UserId = line.Tag("user-id"), Login = line.Nick, DisplayName = line.Tag("display-name") ?? line.Nick,
            Text = text, Bits = line.IntTag("bits"), IsAction = action, IsHighlighted = line.Tag("msg-id") == "highlighted-message",
            IsBroadcaster = badges.Contains("broadcaster/"), IsModerator = line.Tag("mod") == "1" || badges.Contains("moderator/"),
            IsVip = badges.Contains("vip/"), IsSubscriber = line.Tag("subscriber") == "1" || badges.Contains("founder/"),
            ReplyParentLogin = line.Tag("reply-parent-user-login"), Emotes = ChatToken.FromTag(line, text)
        };
        if (message.Bits > 0)
            message.CheerEmotes = EmoteDefinition.FindCheers(text);
        return message;
    }
}

/// <summary>An emote in a message: its source (Twitch, 7TV, FFZ, BTTV or Cheer), name and character range.</summary>
public class ChatToken
{
    public string Source { get; set; }
    public string Name { get; set; }
    public int StartIndex { get; set; }
    public int EndIndex { get; set; }

    /// <summary>Reads the Twitch emotes of an IRC line's "emotes" tag ("id:start-end,start-end/id:...").</summary>
    public static List<ChatToken> FromTag(IrcLine line, string text)
    {
        var list = new List<ChatToken>();
        string tag = line.Tag("emotes");
        text = text ?? string.Empty;
        if (tag == null)
            return list;
        foreach (var emote in tag.Split('/'))
        {
            int colon = emote.IndexOf(':');
            if (colon < 0)
                continue;
            foreach (var range in emote.Substring(colon + 1).Split(','))
            {
                var ends = range.Split('-');
                if (ends.Length != 2 || !int.TryParse(ends[0], out int start) || !int.TryParse(ends[1], out int end))
                    continue;
                string name = end < text.Length ? text.Substring(start, end - start + 1) : string.Empty;
                list.Add(new ChatToken { Source = "Twitch", Name = name, StartIndex = start, EndIndex = end });
            }
        }
        return list;
    }
}

/// <summary>A cheer emote ("Cheer100") in a message with bits.</summary>
public class EmoteDefinition : ChatToken
{
    public static List<EmoteDefinition> FindCheers(string text)
    {
        var list = new List<EmoteDefinition>();
        int index = 0;
        foreach (var word in text.Split(' '))
        {
            int digits = word.Length - word.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9').Length;
            if (digits > 0 && digits < word.Length && char.IsLetter(word[0]))
                list.Add(new EmoteDefinition { Source = "Cheer", Name = word, StartIndex = index, EndIndex = index + word.Length - 1 });
            index += word.Length + 1;
        }
        return list;
    }
}

public class ChatNoticeArgs : EventArgs
{
    public string UserId { get; set; }
    public string Login { get; set; }
    public string DisplayName { get; set; }
    public string Text { get; set; }
}

/// <summary>A chatter named in a JOIN or PART line.</summary>
public class ChatterEntry
{
    public string Login { get; set; }
}

/// <summary>A new subscription.</summary>
public class ClientConnectedEventArgs : EventArgs
{
    public string UserId { get; set; }
    public string UserLogin { get; set; }
    public string UserName { get; set; }
    public SubscriptionTier Tier { get; set; }
    public string Message { get; set; }
    public List<ChatToken> Emotes { get; set; }
}

/// <summary>A resubscription.</summary>
public class ClientDisconnectedEventArgs : ClientConnectedEventArgs
{
    public int CumulativeMonths { get; set; }
    public int StreakMonths { get; set; }
}

/// <summary>A gifted subscription.</summary>
public class ReplyRequest : EventArgs
{
    public string SenderId { get; set; }
    public string SenderLogin { get; set; }
    public string SenderDisplayName { get; set; }
    public string ViewerId { get; set; }
    public string ViewerLogin { get; set; }
    public string ViewerDisplayName { get; set; }
    public SubscriptionTier Tier { get; set; }
    public bool IsAnonymous { get; set; }
    public bool IsResubscription { get; set; }
    public int CumulativeMonths { get; set; }
}

/// <summary>A gift bomb (several subscriptions gifted to the community).</summary>
public class CommandRequest : EventArgs
{
    public string UserId { get; set; }
    public string Login { get; set; }
    public string DisplayName { get; set; }
    public SubscriptionTier Tier { get; set; }
    public int Count { get; set; }
    public int Total { get; set; }
    public bool Anonymous { get; set; }

    public bool IsAnonymous() => Anonymous;
    public string GetUserId() => UserId;
    public string GetLogin() => Login;
    public string GetDisplayName() => DisplayName;
    public SubscriptionTier GetEventPayload() => Tier;
    public int GetCount() => Count;
    public int GetTotal() => Total;
}

/// <summary>A chat message deleted by a moderator.</summary>
public class DeliveryInfo : EventArgs
{
    public string MessageId { get; set; }
    /// <summary>The sender's id (CLEARMSG names only the login: the client remembers who sent each message).</summary>
    public string UserId { get; set; }
    public string Login { get; set; }
    public string Text { get; set; }
}
