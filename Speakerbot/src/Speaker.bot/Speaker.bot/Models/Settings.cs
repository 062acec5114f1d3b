/*
 * Loads, migrates, holds and saves the bot's settings as one JSON document. Load reads the data
 * file into a JObject and runs Migrate, which upgrades it one version step at a time until it
 * reaches 7. Load then deserializes the result, saves it back if anything changed, and wires
 * change forwarding with WireUpHandlers. Property setters and nested collections report changes
 * through PropertyChanged. Save writes to a working file under a named mutex and swaps it in,
 * keeping the previous data file as a backup. A static loaded flag keeps Save from writing
 * anything until Load has run once in the process.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Serilog;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;

/// <summary>
/// Settings model bound to the UI through INotifyPropertyChanged and persisted by Save and Load.
/// </summary>
public class BotSettings2 : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Target of Migrate: its last step writes 7, and new instances start with Version set to this.
    /// </summary>
    private const int CurrentVersion = 7;

    /// <summary>
    /// Static for the whole process, not per instance: once any Load has run, Save on any instance
    /// writes to disk.
    /// </summary>
    [JsonIgnore]
    private static bool _loaded;
    /// <summary>
    /// ObjectCreationHandling.Replace makes Json.NET build new collections instead of adding to the
    /// defaults, so a file listing "tts" and "speak" gives two SpeakingCommands rather than four.
    /// </summary>
    [JsonIgnore]
    private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver(), ObjectCreationHandling = ObjectCreationHandling.Replace, };
    /// <summary>
    /// Used by Load's JObject.ToObject call; Save serializes through SerializationHelper.Serializer
    /// instead.
    /// </summary>
    [JsonIgnore]
    private static readonly JsonSerializer Serializer = new JsonSerializer { ContractResolver = new CamelCasePropertyNamesContractResolver(), ObjectCreationHandling = ObjectCreationHandling.Replace, };
    /// <summary>
    /// Not referenced by any method here; cross-process saving is guarded by the named mutex in
    /// Save.
    /// </summary>
    private static readonly object SyncLock = new object();

    /// <summary>
    /// Backing fields for the notifying properties below; the initializers are the defaults a fresh
    /// or partial settings file keeps.
    /// </summary>
    private bool _enabled;
    private bool _whisperCommands;
    private bool _sayEverything;
    private bool _sayUserName;
    private string _userSaidPostfix = "said";
    private bool _silenceCommandOutput;
    private double _lastSpokeGraceSeconds;
    private bool _sayUsernameLastDifferent;
    private bool _swapNameWithNickname;
    private bool _allowForced;
    private bool _saveAudio;
    private float _volume = 1f;
    private string _audioFolder;
    private bool _ignoreExclamation;
    private bool _ignoreTwitchEmotes;
    private bool _ignoreBttvEmotes;
    private bool _ignoreFfzEmotes;
    private bool _ignore7TvEmotes;
    private bool _ignoreCheerEmotes;
    private bool _highlightVoiceOverride;
    private bool _allowFirstEmote;
    private string _notAllowedText = "#Speaker#";
    private SpamFilterMode _urlFilter;
    private int _maxWords = 25;
    private bool _stickyRandomVoice;
    private SpamFilterMode _badWordFilter;
    private UserRoles _permissions = UserRoles.Broadcaster | UserRoles.Moderator | UserRoles.Subscriber | UserRoles.Vip | UserRoles.Regular;
    private Guid? _defaultVoice;
    private Guid? _highlightVoice;
    private bool _stopAndSkipOnMessageDeleted = true;
    private bool _stopAndSkipOnTimeout = true;
    private bool _stopAndSkipOnBan = true;
    private Guid? _ignoredVoicesProfile;

    /// <summary>
    /// Plain field, so changing it raises no PropertyChanged; Migrate works on the raw token before
    /// deserialization.
    /// </summary>
    [JsonProperty("version")]
    public int? Version = CurrentVersion;
    [JsonProperty("instanceId")]
    public Guid InstanceId { get; set; }
    [JsonProperty("instanceName")]
    public string InstanceName { get; set; } = Environment.UserName;
    [JsonProperty("logLevel")]
    public LogEventLevel LogLevel { get; set; } = LogEventLevel.Debug;
    [JsonProperty("updateChannel")]
    public string UpdateChannel { get; set; } = "Default";

    /// <summary>
    /// Public fields from here on raise no notification when reassigned; only their own events are
    /// forwarded, and only after WireUpHandlers has run.
    /// </summary>
    [JsonProperty("windowSettings")]
    public UiSettings Window = new UiSettings();
    [JsonProperty("speakingCommands")]
    public ObservableCollection<string> SpeakingCommands = new ObservableCollection<string>
    {
        "tts",
        "speak",
    };
    [JsonProperty("ignorePrefixes")]
    public ObservableCollection<string> IgnorePrefixes = new ObservableCollection<string>
    {
        "!",
    };

    [JsonProperty("lastVersion")]
    public string LastVersion { get; set; }
    [JsonProperty("speakingEnabled")]
    public bool SpeakingEnabled = true;
    /// <summary>
    /// Every setter goes through NotifyHelper.SetField with the handler and its own property name,
    /// so listeners get the bare name, unlike the prefixed names forwarded from nested objects.
    /// </summary>
    [JsonProperty("enabled")]
    public bool Enabled { get => _enabled; set => NotifyHelper.SetField(this, ref _enabled, value, PropertyChanged, nameof(Enabled)); }
    [JsonProperty("whisperCommands")]
    public bool WhisperCommands { get => _whisperCommands; set => NotifyHelper.SetField(this, ref _whisperCommands, value, PropertyChanged, nameof(WhisperCommands)); }
    [JsonProperty("sayEverything")]
    public bool SayEverything { get => _sayEverything; set => NotifyHelper.SetField(this, ref _sayEverything, value, PropertyChanged, nameof(SayEverything)); }
    [JsonProperty("sayUserName")]
    public bool SayUserName { get => _sayUserName; set => NotifyHelper.SetField(this, ref _sayUserName, value, PropertyChanged, nameof(SayUserName)); }
    [JsonProperty("userSaidPostfix")]
    public string UserSaidPostfix { get => _userSaidPostfix; set => NotifyHelper.SetField(this, ref _userSaidPostfix, value, PropertyChanged, nameof(UserSaidPostfix)); }
    [JsonProperty("silenceCommandOutput")]
    public bool SilenceCommandOutput { get => _silenceCommandOutput; set => NotifyHelper.SetField(this, ref _silenceCommandOutput, value, PropertyChanged, nameof(SilenceCommandOutput)); }
    [JsonProperty("lastSpokeGraceSeconds")]
    public double LastSpokeGraceSeconds { get => _lastSpokeGraceSeconds; set => NotifyHelper.SetField(this, ref _lastSpokeGraceSeconds, value, PropertyChanged, nameof(LastSpokeGraceSeconds)); }
    [JsonProperty("sayUsernameLastDifferent")]
    public bool SayUsernameLastDifferent { get => _sayUsernameLastDifferent; set => NotifyHelper.SetField(this, ref _sayUsernameLastDifferent, value, PropertyChanged, nameof(SayUsernameLastDifferent)); }
    [JsonProperty("swapNameWithNickname")]
    public bool SwapNameWithNickname { get => _swapNameWithNickname; set => NotifyHelper.SetField(this, ref _swapNameWithNickname, value, PropertyChanged, nameof(SwapNameWithNickname)); }
    [JsonProperty("allowForced")]
    public bool AllowForced { get => _allowForced; set => NotifyHelper.SetField(this, ref _allowForced, value, PropertyChanged, nameof(AllowForced)); }
    [JsonProperty("saveAudio")]
    public bool SaveAudio { get => _saveAudio; set => NotifyHelper.SetField(this, ref _saveAudio, value, PropertyChanged, nameof(SaveAudio)); }

    [JsonProperty("volume")]
    public float Volume { get => _volume; set => NotifyHelper.SetField(this, ref _volume, value, PropertyChanged, nameof(Volume)); }
    [JsonProperty("audioFolder")]
    public string AudioFolder { get => _audioFolder; set => NotifyHelper.SetField(this, ref _audioFolder, value, PropertyChanged, nameof(AudioFolder)); }

    [JsonProperty("allowedEmotes")]
    public ObservableCollection<string> AllowedEmotes = new ObservableCollection<string>();
    [JsonProperty("ignoreExclamation")]
    public bool IgnoreExclamation { get => _ignoreExclamation; set => NotifyHelper.SetField(this, ref _ignoreExclamation, value, PropertyChanged, nameof(IgnoreExclamation)); }
    [JsonProperty("ignoreTwitchEmotes")]
    public bool IgnoreTwitchEmotes { get => _ignoreTwitchEmotes; set => NotifyHelper.SetField(this, ref _ignoreTwitchEmotes, value, PropertyChanged, nameof(IgnoreTwitchEmotes)); }
    [JsonProperty("ignoreBttvEmotes")]
    public bool IgnoreBttvEmotes { get => _ignoreBttvEmotes; set => NotifyHelper.SetField(this, ref _ignoreBttvEmotes, value, PropertyChanged, nameof(IgnoreBttvEmotes)); }
    [JsonProperty("ignoreFfzEmotes")]
    public bool IgnoreFfzEmotes { get => _ignoreFfzEmotes; set => NotifyHelper.SetField(this, ref _ignoreFfzEmotes, value, PropertyChanged, nameof(IgnoreFfzEmotes)); }
    [JsonProperty("ignore7TvEmotes")]
    public bool Ignore7TvEmotes { get => _ignore7TvEmotes; set => NotifyHelper.SetField(this, ref _ignore7TvEmotes, value, PropertyChanged, nameof(Ignore7TvEmotes)); }
    [JsonProperty("ignoreCheerEmotes")]
    public bool IgnoreCheerEmotes { get => _ignoreCheerEmotes; set => NotifyHelper.SetField(this, ref _ignoreCheerEmotes, value, PropertyChanged, nameof(IgnoreCheerEmotes)); }

    [JsonProperty("highlightVoiceOverride")]
    public bool HighlightVoiceOverride { get => _highlightVoiceOverride; set => NotifyHelper.SetField(this, ref _highlightVoiceOverride, value, PropertyChanged, nameof(HighlightVoiceOverride)); }
    [JsonProperty("allowFirstEmote")]
    public bool AllowFirstEmote { get => _allowFirstEmote; set => NotifyHelper.SetField(this, ref _allowFirstEmote, value, PropertyChanged, nameof(AllowFirstEmote)); }
    [JsonProperty("notAllowedText")]
    public string NotAllowedText { get => _notAllowedText; set => NotifyHelper.SetField(this, ref _notAllowedText, value, PropertyChanged, nameof(NotAllowedText)); }
    [JsonProperty("urlFilter")]
    public SpamFilterMode UrlFilter { get => _urlFilter; set => NotifyHelper.SetField(this, ref _urlFilter, value, PropertyChanged, nameof(UrlFilter)); }
    [JsonProperty("maxWords")]
    public int MaxWords { get => _maxWords; set => NotifyHelper.SetField(this, ref _maxWords, value, PropertyChanged, nameof(MaxWords)); }
    [JsonProperty("badWordFilter")]
    public SpamFilterMode BadWordFilter { get => _badWordFilter; set => NotifyHelper.SetField(this, ref _badWordFilter, value, PropertyChanged, nameof(BadWordFilter)); }
    [JsonProperty("badWords")]
    public ObservableCollection<string> BadWords = new ObservableCollection<string>();
    [JsonProperty("stickyRandomVoice")]
    public bool StickyRandomVoice { get => _stickyRandomVoice; set => NotifyHelper.SetField(this, ref _stickyRandomVoice, value, PropertyChanged, nameof(StickyRandomVoice)); }
    [JsonProperty("permissions")]
    public UserRoles Permissions { get => _permissions; set => NotifyHelper.SetField(this, ref _permissions, value, PropertyChanged, nameof(Permissions)); }

    [JsonProperty("defaultVoice")]
    public Guid? DefaultVoice { get => _defaultVoice; set => NotifyHelper.SetField(this, ref _defaultVoice, value, PropertyChanged, nameof(DefaultVoice)); }
    [JsonProperty("highlightVoice")]
    public Guid? HighlightVoice { get => _highlightVoice; set => NotifyHelper.SetField(this, ref _highlightVoice, value, PropertyChanged, nameof(HighlightVoice)); }

    [JsonProperty("stopAndSkipOnMessageDeleted")]
    public bool StopAndSkipOnMessageDeleted { get => _stopAndSkipOnMessageDeleted; set => NotifyHelper.SetField(this, ref _stopAndSkipOnMessageDeleted, value, PropertyChanged, nameof(StopAndSkipOnMessageDeleted)); }
    [JsonProperty("stopAndSkipOnTimeout")]
    public bool StopAndSkipOnTimeout { get => _stopAndSkipOnTimeout; set => NotifyHelper.SetField(this, ref _stopAndSkipOnTimeout, value, PropertyChanged, nameof(StopAndSkipOnTimeout)); }
    [JsonProperty("stopAndSkipOnBan")]
    public bool StopAndSkipOnBan { get => _stopAndSkipOnBan; set => NotifyHelper.SetField(this, ref _stopAndSkipOnBan, value, PropertyChanged, nameof(StopAndSkipOnBan)); }

    [JsonProperty("events")]
    public AlertSettings Events = new AlertSettings();
    [JsonProperty("channelPoints")]
    public Scenario ChannelPoints = new Scenario();
    [JsonProperty("customCommands")]
    public CommandPermissions CustomCommands = new CommandPermissions();
    [JsonProperty("ignoredVoicesProfiles")]
    public ObservableCollection<VoiceProfile> IgnoredVoicesProfiles = new ObservableCollection<VoiceProfile>();
    [JsonProperty("ignoredVoicesProfile")]
    public Guid? IgnoredVoicesProfile { get => _ignoredVoicesProfile; set => NotifyHelper.SetField(this, ref _ignoredVoicesProfile, value, PropertyChanged, nameof(IgnoredVoicesProfile)); }

    [JsonProperty("textToSpeech")]
    public DeviceConfig TextToSpeech = new DeviceConfig();
    [JsonProperty("replacements")]
    public ObservableCollection<ChatCommandOptions> Replacements = new ObservableCollection<ChatCommandOptions>();

    [JsonProperty("streamlabs")]
    public ConnectionOptions2 Streamlabs = new ConnectionOptions2();
    [JsonProperty("streamElements")]
    public ReconnectSettings StreamElements = new ReconnectSettings();
    [JsonProperty("websockets")]
    public ServerEndpoint Websockets = new ServerEndpoint();

    /// <summary>
    /// Must run after deserialization, because Replace swaps in new collection and object instances
    /// and handlers attached earlier would stay on the discarded ones. Calling it twice subscribes
    /// every handler twice.
    /// </summary>
    internal void WireUpHandlers()
    {
        // Nested property changes are re-raised as "Parent:Child", for example "Events:" followed
        // by the inner name, so one listener can tell sections apart.
        ChannelPoints.PropertyChanged += (b, x) => PropertyChangedF(nameof(ChannelPoints) + ":" + x.PropertyName);
        // Collection changes forward only the collection's name; the change details in x are
        // dropped.
        ChannelPoints.Rewards.CollectionChanged += (b, x) => PropertyChangedF(nameof(ChannelPoints.Rewards));
        Events.PropertyChanged += (b, x) => PropertyChangedF(nameof(Events) + ":" + x.PropertyName);
        Events.EventStrings.CollectionChanged += (b, x) => PropertyChangedF(nameof(Events.EventStrings));
        TextToSpeech.PropertyChanged += (b, x) => PropertyChangedF(nameof(TextToSpeech) + ":" + x.PropertyName);

        SpeakingCommands.CollectionChanged += (b, x) => PropertyChangedF(nameof(SpeakingCommands));
        Replacements.CollectionChanged += (b, x) => PropertyChangedF(nameof(Replacements));
        BadWords.CollectionChanged += (b, x) => PropertyChangedF(nameof(BadWords));
        CustomCommands.PropertyChanged += (b, x) => PropertyChangedF(nameof(CustomCommands) + ":" + x.PropertyName);
        // Command list changes report the bare section name, while property changes on the same
        // object use the prefixed form above.
        CustomCommands.Commands.CollectionChanged += (b, x) => PropertyChangedF(nameof(CustomCommands));
        IgnoredVoicesProfiles.CollectionChanged += (b, x) => PropertyChangedF(nameof(IgnoredVoicesProfiles));

        // Echoes every raised name, own or forwarded, to the console; a null name prints an empty
        // line.
        PropertyChanged += (b, x) => Console.WriteLine(x.PropertyName ?? "");
    }

    /// <summary>
    /// Shared funnel for the forwarders, raising this object's PropertyChanged with the composed
    /// name.
    /// </summary>
    private void PropertyChangedF(string o) => NotifyHelper.Raise(this, PropertyChanged, o);

    /// <summary>
    /// Each access resolves the path again through ArchiveTasks.ResolveInputPath; the three files
    /// sit side by side for the write-then-replace sequence in Save.
    /// </summary>
    [JsonIgnore]
    private static string DataFile => ArchiveTasks.ResolveInputPath("settings.json");
    [JsonIgnore]
    private static string WorkingFile => ArchiveTasks.ResolveInputPath("settings.working.json");
    [JsonIgnore]
    private static string BackupFile => ArchiveTasks.ResolveInputPath("settings.backup.json");

    /// <summary>
    /// Writes the full settings to the working file, then swaps it in, so the data file is replaced
    /// whole once the write has finished. Errors are logged and swallowed, so callers cannot tell
    /// whether the save succeeded.
    /// </summary>
    public void Save()
    {
        // Before Load has set the flag this returns without writing, so a default instance cannot
        // overwrite the file on disk.
        if (!_loaded)
            return;

        var sw = Stopwatch.StartNew();
        // Named mutexes cannot contain backslashes, so they are removed from the path. Processes
        // saving to the same file then share one lock.
        using (var m = new Mutex(false, DataFile.Replace("\\", "")))
        {
            var w = false;
            try
            {
                // The flag records whether the lock was actually taken, so finally releases only a
                // mutex this thread owns.
                w = m.WaitOne();
                using (var writer = new StreamWriter(WorkingFile, false))
                {
                    SerializationHelper.Serializer.Serialize(writer, this);
                    writer.Flush();
                }

                // File.Replace moves the working file over the data file and keeps the old data
                // file as the backup. With no data file yet there is nothing to back up, so a
                // plain move is used.
                if (File.Exists(DataFile))
                    File.Replace(WorkingFile, DataFile, BackupFile);
                else
                    File.Move(WorkingFile, DataFile);
            }
            catch (Exception ex)
            {
                // Only the message is logged; an interrupted write can leave the working file
                // behind, which Load reports next time.
                Log.Error("Unable to save settings. " + ex.Message);
            }
            finally
            {
                if (w)
                    m.ReleaseMutex();
            }
        }
        // Elapsed time covers the wait for the mutex as well as the write.
        sw.Stop();
        Log.Debug($"Saved settings. ({sw.Elapsed.TotalMilliseconds}ms)");
    }

    /// <summary>
    /// Returns ready-to-use settings. An existing file is migrated and deserialized, and a missing
    /// file is created with defaults. Parse and migration exceptions are not caught here and reach
    /// the caller.
    /// </summary>
    public static BotSettings2 Load()
    {
        var settings = new BotSettings2();
        var migrated = false;
        // A leftover working file means an earlier save did not reach the replace step; it is only
        // logged, and the data file is still the one read.
        if (File.Exists(WorkingFile))
            Log.Error("");

        if (File.Exists(DataFile))
        {
            var o = JObject.Parse(File.ReadAllText(DataFile));
            // Migration runs on the raw JObject before typed deserialization, so renamed or
            // reshaped fields are fixed while still JSON.
            migrated = Migrate(ref o);
            settings = o.ToObject<BotSettings2>(Serializer);
            // A file with no usable id gets a new one, and the migrated flag makes sure the new id
            // is written back.
            if (settings.InstanceId == Guid.Empty)
            {
                settings.InstanceId = Guid.NewGuid();
                migrated = true;
            }
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));

            // Set before Save, which would otherwise return at once without writing.
            _loaded = true;
            if (migrated)
                settings.Save();
        }
        else
        {
            // First run: a fresh id, the instance name cleared from its default, and an immediate
            // save that creates the data file.
            settings.InstanceId = Guid.NewGuid();
            settings.InstanceName = "";
            _loaded = true;
            settings.Save();
        }

        // Wired last, after the object that will be returned has been fully built.
        settings.WireUpHandlers();
        return settings;
    }

    /// <summary>
    /// Upgrades the JSON in place through stages 2, 3, 4, 5, 6 and 7. Each stage writes the next
    /// version and reads the token again, so the following check sees it. A file at version 4 thus
    /// passes the 4, 5 and 6 steps in one call. Returns true if any step ran, which tells Load to
    /// save.
    /// </summary>
    private static bool Migrate(ref JObject o1)
    {
        var changed = false;
        // Only set in the version-2 step; AddPreset uses this captured variable, so it can be
        // called only after that step has created and loaded it.
        PresetStore store = null;

        o1.TryGetValue("", out var version);
        // A stored version of zero jumps straight to 7; no later step matches 7, so none runs and
        // changed stays false.
        if (version != null && version.Value<int>() == 0)
        {
            o1[""] = 7;
            o1.TryGetValue("", out version);
        }

        // A missing or non-integer version marks the oldest layout. The block below runs and ends
        // at version 2.
        if (version == null || version.Type != JTokenType.Integer)
        {
            if (o1.ContainsKey("") || o1.ContainsKey(""))
            {
                // The old voice and locale arrays are gathered into one new profile with a fresh
                // id. The profile is stored as a one-element array and referenced by its id, and
                // the old keys are removed.
                var profile = new VoiceProfile();
                profile.Id = Guid.NewGuid();
                profile.Name = "";
                foreach (var voice in o1[""])
                    profile.Voices.Add(voice.ToString());
                foreach (var locale in o1[""])
                    profile.Locales.Add(locale.ToString());
                o1[""] = new JArray { JObject.FromObject(profile) };
                o1[""] = profile.Id;
                o1.Remove("");
                o1.Remove("");
            }

            o1[""] = 2;
            o1.TryGetValue("", out version);
            changed = true;
        }

        // Each stored voice profile becomes a preset in the PresetStore, and its token is replaced
        // by the preset id, or by null when AddPreset creates nothing.
        if (version.Value<int>() == 2)
        {
            store = new PresetStore();
            store.Load();
            var first = o1[""].ToObject<VoiceProfile3>();
            o1[""] = AddPreset("", first);
            var second = o1[""].ToObject<VoiceProfile3>();
            o1[""] = AddPreset("", second);

            // List items get one preset each, named with string.Format from a field of the same
            // item.
            foreach (var item in o1[""][""])
            {
                var itemProfile = item[""].ToObject<VoiceProfile3>();
                item[""] = AddPreset(string.Format("", item[""]), itemProfile);
            }

            var section = o1[""];
            var sectionProfile = section[""].ToObject<VoiceProfile3>();
            section[""] = AddPreset("", sectionProfile);

            foreach (var item in o1[""][""])
            {
                var itemProfile = item[""].ToObject<VoiceProfile3>();
                item[""] = AddPreset(string.Format("", item[""]), itemProfile);
            }

            // The presets are written once, after every conversion in this step has been added.
            store.Save();
            o1[""] = 3;
            o1.TryGetValue("", out version);
            changed = true;
        }

        // Values stored inline are moved into the VoiceStore under fixed KnownGuids keys. Only
        // object tokens are copied; a missing or differently typed entry is skipped.
        if (version.Value<int>() == 3)
        {
            var voiceStore = VoiceStore.Open();
            var keys = new Dictionary<Guid, string>();
            keys[KnownGuids.PrimaryGuid] = "";
            keys[KnownGuids.SecondaryGuid] = "";
            keys[KnownGuids.QuaternaryGuid] = "";
            foreach (var pair in keys)
            {
                if (o1.TryGetValue(pair.Value, out var token) && token.Type == JTokenType.Object)
                {
                    var entry = (JObject)token;
                    // Each entry provides two strings and a long, saved together under its Guid.
                    voiceStore.SaveFields(pair.Key, entry.Value<string>(""), entry.Value<string>(""), entry.Value<long>(""));
                }
            }

            if (o1.TryGetValue("", out var nameToken) && nameToken.Type == JTokenType.Object)
                voiceStore.SaveName(KnownGuids.TertiaryGuid, ((JObject)nameToken).Value<string>(""));

            // The store is disposed before the key is removed and the version advanced.
            voiceStore.Dispose();
            o1.Remove("");
            o1[""] = 4;
            o1.TryGetValue("", out version);
            changed = true;
        }

        if (version.Value<int>() == 4)
        {
            // A key that is missing, or holds a token TokenValidator treats as null or empty, gets
            // a new Guid. Any other value is kept.
            if (!o1.TryGetValue("", out var idToken))
                o1[""] = Guid.NewGuid();
            else if (TokenValidator.IsNullOrEmpty(idToken))
                o1[""] = Guid.NewGuid();

            o1[""] = 5;
            o1.TryGetValue("", out version);
            changed = true;
        }

        if (version.Value<int>() == 5)
        {
            // If the section exists, list entries whose integer field equals 7 are dropped. If it
            // does not exist, a new Guid is written instead. The casts expect an object and an
            // array, and other token types throw.
            if (o1.TryGetValue("", out var sectionToken))
            {
                var section = (JObject)sectionToken;
                if (section.TryGetValue("", out var itemsToken))
                {
                    var kept = new JArray();
                    foreach (var item in (JArray)itemsToken)
                    {
                        var entry = (JObject)item;
                        if (entry.Value<int>("") != 7)
                            kept.Add(entry);
                    }
                    section[""] = kept;
                }
            }
            else
            {
                o1[""] = Guid.NewGuid();
            }

            o1[""] = 6;
            o1.TryGetValue("", out version);
            changed = true;
        }

        // Runs only when the section is present. Without it the version stays 6 and this step runs
        // again on the next load.
        if (version.Value<int>() == 6 && o1.TryGetValue("", out var ttsToken))
        {
            var tts = (JObject)ttsToken;
            // Loading the ids into a HashSet removes duplicates, so [2, 2, 3] yields two names,
            // not three.
            var ids = tts.Value<JArray>("").ToObject<HashSet<int>>();
            var names = new JArray();
            foreach (var id in ids)
            {
                switch (id)
                {
                    case 0:
                        names.Add("");
                        break;
                    // Id 1 and any id outside 0 to 10 add no name, so they drop out of the rebuilt
                    // array.
                    case 1:
                        break;
                    case 2:
                        names.Add("");
                        break;
                    case 3:
                        names.Add("");
                        break;
                    case 4:
                        names.Add("");
                        break;
                    case 5:
                        names.Add("");
                        break;
                    case 6:
                        names.Add("");
                        break;
                    case 7:
                        names.Add("");
                        break;
                    case 8:
                        names.Add("");
                        break;
                    case 9:
                        names.Add("");
                        break;
                    case 10:
                        names.Add("");
                        break;
                }
            }
            // The numeric array is replaced by the name array built above.
            tts[""] = names;

            // The flat fields below are regrouped into one nested object per provider, which is
            // written back as a single object at the end.
            var providers = new Dictionary<string, JObject>();

            // Each group follows the same pattern. A non-empty main value creates an entry, any
            // companion fields are copied in, and all of them are removed from the section. An
            // empty or missing main value leaves its fields where they are.
            var value1 = tts.Value<string>("");
            if (!string.IsNullOrEmpty(value1))
            {
                var entry = new JObject();
                entry[""] = value1;
                providers[""] = entry;
                tts.Remove("");
            }

            var value2 = tts.Value<string>("");
            if (!string.IsNullOrEmpty(value2))
            {
                var entry = new JObject();
                entry[""] = value2;
                entry[""] = tts.Value<string>("");
                providers[""] = entry;
                tts.Remove("");
                tts.Remove("");
            }

            var value3 = tts.Value<string>("");
            if (!string.IsNullOrEmpty(value3))
            {
                var entry = new JObject();
                entry[""] = value3;
                entry[""] = tts.Value<string>("");
                providers[""] = entry;
                tts.Remove("");
                tts.Remove("");
            }

            var value4 = tts.Value<string>("");
            if (!string.IsNullOrEmpty(value4))
            {
                var entry = new JObject();
                entry[""] = value4;
                providers[""] = entry;
                tts.Remove("");
            }

            var value5 = tts.Value<string>("");
            if (!string.IsNullOrEmpty(value5))
            {
                var entry = new JObject();
                entry[""] = value5;
                entry[""] = tts.Value<string>("");
                providers[""] = entry;
                tts.Remove("");
                tts.Remove("");
            }

            var value6 = tts.Value<string>("");
            if (!string.IsNullOrEmpty(value6))
            {
                var entry = new JObject();
                entry[""] = value6;
                entry[""] = tts.Value<string>("");
                providers[""] = entry;
                tts.Remove("");
                tts.Remove("");
            }

            var value7 = tts.Value<string>("");
            if (!string.IsNullOrEmpty(value7))
            {
                var entry = new JObject();
                entry[""] = value7;
                entry[""] = tts.Value<string>("");
                // This group's third companion is read as an integer rather than a string.
                entry[""] = tts.Value<int>("");
                providers[""] = entry;
                tts.Remove("");
                tts.Remove("");
                tts.Remove("");
            }

            var value8 = tts.Value<string>("");
            if (!string.IsNullOrEmpty(value8))
            {
                var entry = new JObject();
                entry[""] = value8;
                entry[""] = tts.Value<string>("");
                providers[""] = entry;
                tts.Remove("");
                tts.Remove("");
            }

            var value9 = tts.Value<string>("");
            if (!string.IsNullOrEmpty(value9))
            {
                var entry = new JObject();
                entry[""] = value9;
                providers[""] = entry;
                tts.Remove("");
            }

            // The dictionary is serialized as a JSON object whose property names are its keys;
            // with no providers found it is an empty object.
            tts[""] = JObject.FromObject(providers);
            o1[""] = 7;
            o1.TryGetValue("", out version);
            changed = true;
        }

        return changed;

        // Returns null without touching the store when VoiceProfile3.AreRoutesEqual reports the
        // profile equal to null. Otherwise it adds a named preset, applies the profile to it and
        // returns its id.
        Guid? AddPreset(string name, VoiceProfile3 profile)
        {
            if (VoiceProfile3.AreRoutesEqual(profile, null))
                return null;
            var preset = store.AddItem(name);
            store.ApplyProfile(preset, profile);
            return preset.Id;
        }
    }
}
