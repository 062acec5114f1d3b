/*
 * Carries a channel's status and game change as event data. The second constructor copies a
 * ChannelUpdateInfo's fields and builds an old and a new GameInfo through the static helpers. Each
 * JsonProperty name fixes the JSON key that its property is written and read under.
 */
using System;
using Newtonsoft.Json;

public class ChannelUpdateEventArgs : System.EventArgs
{
    private string _channelId;
    private string _channel;
    private string _status;
    private string _oldStatus;
    private GameInfo _oldGame;
    private GameInfo _game;

    [JsonProperty("channelId")]
    public string ChannelId { get { return _channelId; } set { _channelId = value; } }

    [JsonProperty("channel")]
    public string Channel { get { return _channel; } set { _channel = value; } }

    [JsonProperty("status")]
    public string Status { get { return _status; } set { _status = value; } }

    [JsonProperty("oldStatus")]
    public string OldStatus { get { return _oldStatus; } set { _oldStatus = value; } }

    [JsonProperty("oldGame")]
    public GameInfo OldGame { get { return _oldGame; } set { _oldGame = value; } }

    [JsonProperty("game")]
    public GameInfo Game { get { return _game; } set { _game = value; } }

    public ChannelUpdateEventArgs()
    {
    }

    /// <summary>
    /// A null b throws NullReferenceException at its first read, before any property is set.
    /// </summary>
    public ChannelUpdateEventArgs(ChannelUpdateInfo b)
    {
        ChannelId = b.ChannelId;
        Channel = b.Channel;
        Status = b.Status;
        OldStatus = b.OldStatus;
        // The old and new game each get their own GameInfo, filled with name first and then id.
        // The helpers pass values on as given, so nulls from b reach SetName and SetId.
        GameInfo old = CreateGameInfo();
        AssignName(old, b.OldGameName);
        AssignId(old, b.OldGameId);
        OldGame = old;
        GameInfo ga = CreateGameInfo();
        AssignName(ga, b.GameName);
        AssignId(ga, b.GameId);
        Game = ga;
    }

    internal static GameInfo CreateGameInfo()
    {
        return new GameInfo();
    }

    internal static void AssignName(GameInfo game, string name)
    {
        game.SetName(name);
    }

    internal static void AssignId(GameInfo game, string id)
    {
        game.SetId(id);
    }
}
