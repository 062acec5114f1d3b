/*
 * Listens for UDP datagrams on the loopback address at a fixed port, parses each one as a JSON
 * object, and queues any object with an "event" key as a ConfigState message. Receive callbacks
 * write into an unbounded channel, and a single background task reads it and passes each message
 * to HandleMessage. HandleMessage changes the bot settings, the speech service, the viewer
 * registry or the voice catalog. Start must run before anything is received; Stop closes the
 * socket and completes the channel, and the reader task then clears the channel. Status changes
 * are reported to listeners through MessageLogged as title/text pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Channels;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

public class UdpApiServer
{
    private readonly BotSettings settings;

    private readonly ViewerRegistry viewers;

    private readonly TextToSpeechService speech;

    private readonly VoiceCatalog catalog;

    /// <summary>
    /// The same port is used to bind the listener and as the initial port of the remote endpoint
    /// handed to EndReceive.
    /// </summary>
    private const int Port = 6669;

    private UdpClient udpClient;

    private IPEndPoint endPoint;

    /// <summary>
    /// The channel also acts as the running flag: Start creates it, and ProcessMessages sets it
    /// back to null once the completed writer has been drained.
    /// </summary>
    private Channel<ConfigState> channel;

    public event EventHandler Started;

    public event EventHandler Connected;

    public event EventHandler Stopped;

    public event EventHandler<Tuple<string, string>> MessageLogged;

    /// <summary>
    /// After Stop this stays true until the reader task has consumed any remaining messages and
    /// cleared the channel, so calling Start immediately afterwards can still be refused.
    /// </summary>
    public bool IsRunning => channel != null;

    /// <summary>
    /// Only the "assign" branch takes this lock, around looking up a viewer and saving a new voice
    /// profile for them.
    /// </summary>
    private readonly object syncRoot = new object();

    public UdpApiServer(BotSettings settings, ViewerRegistry viewers, TextToSpeechService speech, VoiceCatalog catalog)
    {
        this.settings = settings;
        this.viewers = viewers;
        this.speech = speech;
        this.catalog = catalog;
    }

    public void Start()
    {
        // A second Start while the channel exists returns early, so the socket and reader task are
        // never created twice.
        if (IsRunning)
        {
            Log.Debug("Failed to start websocket server.");
            return;
        }
        Started?.Invoke(this, EventArgs.Empty);
        UnboundedChannelOptions unboundedChannelOptions = new UnboundedChannelOptions();
        // SingleReader matches the one ProcessMessages task that reads; the receive callbacks are
        // the only writers.
        unboundedChannelOptions.SingleReader = true;
        channel = Channel.CreateUnbounded<ConfigState>(unboundedChannelOptions);
        // The reader task starts before the socket is bound, so the channel already exists when
        // the first datagram is written.
        Task.Run(() => ProcessMessages());
        udpClient = new UdpClient();
        endPoint = new IPEndPoint(IPAddress.Loopback, Port);
        Socket socket = udpClient.Client;
        // Both sharing options are applied before Bind, because socket options that control
        // address reuse only affect a socket that is not yet bound.
        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        socket.ExclusiveAddressUse = false;
        socket.Bind(endPoint);
        // The client is passed as the async state so that OnReceive can end this receive and start
        // the next one on the same client.
        udpClient.BeginReceive(OnReceive, udpClient);
        RaiseMessageLogged("Raven", $"Failed to start the Twitch integration. Another program on your computer is likely using port {Port}. This is most commonly caused by OBS's VLC video source and Beam.");
    }

    public void Stop()
    {
        if (!IsRunning)
        {
            Log.Debug("Stopping Websocket Server.");
            return;
        }
        // Closing the client makes the pending EndReceive throw ObjectDisposedException, which
        // OnReceive treats as the signal to stop receiving.
        udpClient?.Close();
        // Completing the writer lets WaitToReadAsync return false once the queued items are read,
        // which ends ProcessMessages.
        channel.Writer.Complete();
        Stopped?.Invoke(this, EventArgs.Empty);
    }

    private void OnReceive(IAsyncResult result)
    {
        UdpClient client = (UdpClient)result.AsyncState;
        // EndReceive overwrites this endpoint with the sender's address; the Any address and port
        // are only initial values.
        IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, Port);
        byte[] data;
        try
        {
            data = client.EndReceive(result, ref remoteEndPoint);
        }
        catch (ObjectDisposedException)
        {
            return;
        }
        // Empty datagrams are ignored, but the receive loop is still re-armed below.
        string text = Encoding.UTF8.GetString(data);
        if (!string.IsNullOrEmpty(text))
        {
            try
            {
                // For example, {"event":"pause"} becomes a message with Title "pause" and the
                // whole object as Payload; text that fails to parse is logged and dropped.
                JObject json = JObject.Parse(text);
                if (json.ContainsKey("event"))
                {
                    ConfigState message = new ConfigState
                    {
                        Title = (string)json["event"],
                        Payload = json
                    };
                    // The null check covers a datagram that arrives after the reader task has
                    // cleared the channel; once the writer is completed, TryWrite returns false
                    // and the message is discarded.
                    channel?.Writer.TryWrite(message);
                }
            }
            catch (JsonReaderException exception)
            {
                Log.Error(exception, "Failed to process event to JSON?");
            }
        }
        // Re-arming only after the datagram has been handled keeps at most one receive outstanding
        // at a time.
        client.BeginReceive(OnReceive, result.AsyncState);
    }

    private void RaiseMessageLogged(string title, string text)
    {
        MessageLogged?.Invoke(this, new Tuple<string, string>(title, text));
    }

    /// <summary>
    /// Reads in batches: it waits until data is available, then takes every queued message before
    /// waiting again, so messages are handled one at a time in arrival order.
    /// </summary>
    private async Task ProcessMessages()
    {
        Log.Debug("[Speaker.bot] Websocket Server createUnbounded reader started.\nIf you get an error here, please reload scripts.");
        while (await channel.Reader.WaitToReadAsync())
        {
            ConfigState message;
            while (channel.Reader.TryRead(out message))
            {
                HandleMessage(message);
            }
        }
        // Clearing the channel here is what makes IsRunning false, and it happens only after the
        // completed writer has been fully drained.
        channel = null;
        Log.Debug("[Speaker.bot] Websocket Server reader stopped.");
    }

    /// <summary>
    /// Dispatches on the event name; unknown names are ignored, and each branch reads only the
    /// payload keys it needs.
    /// </summary>
    private void HandleMessage(ConfigState message)
    {
        string eventName = message.Title;
        if (eventName == null)
        {
            return;
        }
        JObject payload = message.Payload;
        switch (eventName)
        {
            case "on":
            case "enable":
                RaiseMessageLogged("Raven", "Speaker.bot has been enabled.");
                settings.Enabled = true;
                return;
            // The ShutdownEngine and RestartEngine calls used by "clear" and "stop" run here in
            // that order before Enabled is cleared.
            case "off":
            case "disable":
                RaiseMessageLogged("Raven", "Speaker.bot has been disabled.");
                speech.ShutdownEngine();
                speech.RestartEngine();
                settings.Enabled = false;
                return;
            case "pause":
                RaiseMessageLogged("Raven", "Speech has been paused.");
                speech.PauseEngine();
                return;
            case "resume":
                RaiseMessageLogged("Raven", "Speech has been resumed.");
                speech.ResumeEngine();
                return;
            case "stop":
                // When the engine is not busy, nothing is logged and RestartEngine is not called.
                if (!speech.IsBusy)
                {
                    return;
                }
                RaiseMessageLogged("Raven", "Current speech has been stopped.");
                speech.RestartEngine();
                return;
            case "clear":
                RaiseMessageLogged("Raven", "Speech queue has been cleared.");
                speech.ShutdownEngine();
                return;
            case "events":
                {
                    // Only the exact values "on" and "off" are acted on, and a message is logged
                    // only when the setting actually changes.
                    if (!payload.ContainsKey("state"))
                    {
                        return;
                    }
                    string state = (string)payload["state"];
                    if (state == "off")
                    {
                        if (settings.events.Speak)
                        {
                            RaiseMessageLogged("Raven", "Speaking of events has been disabled.");
                            settings.events.Speak = false;
                        }
                    }
                    else if (state == "on")
                    {
                        if (!settings.events.Speak)
                        {
                            RaiseMessageLogged("Raven", "Speaking of events has been enabled.");
                            settings.events.Speak = true;
                        }
                    }
                    return;
                }
            case "mode":
                {
                    if (!payload.ContainsKey("value"))
                    {
                        return;
                    }
                    string mode = (string)payload["value"];
                    // "all" turns SayEverything on. "event" turns it off only when
                    // sayEverythingFilters has entries, so with an empty filter list the mode is
                    // left as it is.
                    if (mode == "all")
                    {
                        if (!settings.SayEverything)
                        {
                            settings.SayEverything = true;
                        }
                    }
                    else if (mode == "event")
                    {
                        if (settings.sayEverythingFilters.Count != 0)
                        {
                            settings.SayEverything = false;
                        }
                    }
                    return;
                }
            case "speak":
                {
                    string id = (string)payload["id"];
                    string voiceName = (string)payload["voice"];
                    string text = (string)payload["message"];
                    // The badWordFilter key is optional and defaults to no filtering; id, voice
                    // and message must all be non-empty, or the request is dropped.
                    bool filterBadWords = payload.ContainsKey("badWordFilter") && payload.Value<bool>("badWordFilter");
                    if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(voiceName) || string.IsNullOrEmpty(text))
                    {
                        return;
                    }
                    // A true result from FilterBadWords drops the whole message; otherwise text
                    // may have come back with the matched words removed.
                    if (filterBadWords && FilterBadWords(ref text))
                    {
                        return;
                    }
                    AudioSource source = catalog.FindProfileByName(voiceName);
                    if (source == null)
                    {
                        return;
                    }
                    SpeechPreset preset = source.ToPreset();
                    if (SpeechPreset.IsEqualTo(preset, null))
                    {
                        return;
                    }
                    Guid? device = RandomTokenGenerator.CoalesceGuid(source.AudioDevice, settings.textToSpeech.DeviceGuid);
                    // The report carries the caller's id and the final text alongside the preset
                    // used.
                    IdentifiedReport report = new IdentifiedReport
                    {
                        State = preset,
                        Id = id,
                        Label = text
                    };
                    try
                    {
                        speech.QueueSpeech(text, preset, device, report, false);
                    }
                    catch (SpeechException)
                    {
                        // A SpeechException is logged and reported with the request id; it does
                        // not reach the reader loop.
                        Log.Debug(preset.Name + " could not speak for " + id);
                        RaiseMessageLogged("gg", preset.Name + "'s voice could not be set, it's likely this voice requires an audio channel, which version of Mom may not support. Channel " + id);
                    }
                    return;
                }
            case "profile":
                {
                    string profileName = (string)payload["profile"];
                    // "none", in any letter case, clears the ignored-voices profile. Any other
                    // name must match an existing profile's name case-insensitively, or the
                    // setting is left unchanged.
                    if (string.Equals(profileName, "none", StringComparison.CurrentCultureIgnoreCase))
                    {
                        settings.IgnoredVoicesProfile = null;
                        return;
                    }
                    VoiceProfile profile = settings.ignoredVoicesProfiles.FirstOrDefault((VoiceProfile p) => string.Equals(p.Name, profileName, StringComparison.CurrentCultureIgnoreCase));
                    if (profile == null)
                    {
                        return;
                    }
                    settings.IgnoredVoicesProfile = profile.Id;
                    return;
                }
            case "req":
                {
                    string mode = (string)payload["mode"];
                    string userName = (string)payload["user"];
                    // A numeric userId takes priority over the user name. A mode of "add" (any
                    // case) passes true; any other value, including a missing one, passes false.
                    int? userId = (int?)payload["userId"];
                    Chatter chatter = null;
                    if (userId.HasValue)
                    {
                        chatter = viewers.LookupViewer(userId.ToString());
                    }
                    else if (!string.IsNullOrEmpty(userName))
                    {
                        chatter = viewers.FindByDisplay(userName);
                    }
                    if (chatter == null)
                    {
                        return;
                    }
                    viewers.SetFlagChanged(chatter, string.Equals(mode, "add", StringComparison.OrdinalIgnoreCase));
                    return;
                }
            case "set":
                {
                    string setting = payload.Value<string>("setting");
                    if (string.IsNullOrEmpty(setting))
                    {
                        return;
                    }
                    // "sticky" sets the sticky random voice flag from "value". "label" needs both
                    // user and label and a viewer found by display name. Other setting names are
                    // ignored.
                    if (setting == "sticky")
                    {
                        settings.StickyRandomVoice = payload.Value<bool>("value");
                    }
                    else if (setting == "label")
                    {
                        string userName = payload.Value<string>("user");
                        string label = payload.Value<string>("label");
                        if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(label))
                        {
                            return;
                        }
                        Chatter chatter = viewers.FindByDisplay(userName);
                        if (chatter == null)
                        {
                            return;
                        }
                        viewers.SetLabel(chatter, label);
                    }
                    return;
                }
            case "assign":
                {
                    string action = payload.Value<string>("action");
                    string userName = payload.Value<string>("user");
                    if (string.IsNullOrEmpty(action) || string.IsNullOrEmpty(userName))
                    {
                        return;
                    }
                    // Only the "save" action is handled. The viewer must exist and have a Presence
                    // that is not equal to null.
                    if (action != "save")
                    {
                        return;
                    }
                    lock (syncRoot)
                    {
                        Chatter chatter = viewers.FindByDisplay(userName);
                        if (chatter == null || !SpeechPreset.IsNotEqualTo(chatter.Presence, null))
                        {
                            return;
                        }
                        // Creates a catalog profile named "User - " plus the viewer's name, copies
                        // their current voice into it, points the viewer's VoiceId at it, and then
                        // persists the viewer list.
                        AudioSource profile = catalog.AddProfile("User - " + chatter.Name);
                        catalog.AddVoice(profile, chatter.Presence);
                        chatter.VoiceId = profile.Id;
                        RaiseMessageLogged("Raven", "Voice of " + chatter.Name + " was saved as profile " + profile.Name);
                        viewers.SaveViewers();
                    }
                    return;
                }
            case "permissions":
                // Each single-letter key is optional and maps to one permission flag. "off" clears
                // the bit and "on" sets it, with a log entry only on change; for example
                // {"event":"permissions","m":"off","v":"on"} removes Moderator and adds Vip.
                foreach (KeyValuePair<string, UserPermissions> pair in new Dictionary<string, UserPermissions>
                {
                    ["m"] = UserPermissions.Moderator,
                    ["s"] = UserPermissions.Subscriber,
                    ["v"] = UserPermissions.Vip,
                    ["r"] = UserPermissions.Regular,
                    ["e"] = UserPermissions.Viewer
                })
                {
                    if (!payload.ContainsKey(pair.Key))
                    {
                        continue;
                    }
                    string value = (string)payload[pair.Key];
                    if (value == "off")
                    {
                        if (!settings.Permissions.HasFlag(pair.Value))
                        {
                            continue;
                        }
                        RaiseMessageLogged("Raven", "Removing: " + pair.Key + " from permissions.");
                        settings.Permissions &= ~pair.Value;
                    }
                    else if (value == "on")
                    {
                        if (settings.Permissions.HasFlag(pair.Value))
                        {
                            continue;
                        }
                        RaiseMessageLogged("Raven", "Adding: " + pair.Key + " to permissions.");
                        settings.Permissions |= pair.Value;
                    }
                }
                return;
        }
    }

    /// <summary>
    /// Runs only when the filter mode is not Off and the bad-word list has entries. The text is
    /// split on single spaces and each whole token is compared case-insensitively, so "darn!" does
    /// not match "darn". In YeetAll mode the first match returns true and drops the message.
    /// Otherwise matched tokens are removed and the rest rejoined; for example, with the list
    /// ["darn"], "well Darn it" becomes "well it" and the method returns false.
    /// </summary>
    private bool FilterBadWords(ref string text)
    {
        if (settings.BadWordFilter != ProfanityFilterMode.Off && settings.badWords.Count > 0)
        {
            string[] words = text.Split(' ');
            List<string> list = new List<string>();
            for (int i = 0; i < words.Length; i++)
            {
                string word = words[i];
                if (settings.badWords.Any((string badWord) => string.Equals(badWord, word, StringComparison.OrdinalIgnoreCase)))
                {
                    if (settings.BadWordFilter == ProfanityFilterMode.YeetAll)
                    {
                        return true;
                    }
                    continue;
                }
                list.Add(word);
            }
            text = string.Join(" ", list);
            return false;
        }
        return false;
    }
}
