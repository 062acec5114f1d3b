/*
 * Holds the bot's persisted settings as one JSON-mapped object and moves them between memory and a
 * data file. Load reads the file into a JObject and upgrades it one version at a time through
 * Migrate. It then deserializes the result, gives it an instance id if it lacks one, saves when
 * anything changed, and wires up child change events. Save writes to a working file under a named
 * mutex and swaps that file into place, keeping the previous file as a backup. The static
 * _migrated flag ties the two together, because Save does nothing until Load has run. Scalar
 * setters go through SetField so that listeners receive PropertyChanged.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Linq;
using Serilog;
using Serilog.Events;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

/// <summary>
/// Both public fields and properties carry JsonProperty names, so fields such as SpeakingCommands
/// and the child settings objects are written and read along with the properties. Only the
/// properties raise change events through SetField, while collections and child objects are watched
/// by SubscribeToChildEvents.
/// </summary>
public class BotSettings : INotifyPropertyChanged
{
    /// <summary>
    /// A new object is stamped with this version, and the last step in Migrate also ends at 8. That
    /// way, files written by Save and files upgraded by Load carry the same number.
    /// </summary>
    private const int CurrentVersion = 8;

    [JsonProperty("version")]
    public int? Version = CurrentVersion;

    // Instance
    [JsonProperty("instanceId")]
    public Guid InstanceId { get; set; }
    /// <summary>
    /// Load also sets this to "First" explicitly when no data file exists yet.
    /// </summary>
    [JsonProperty("instanceName")]
    public string InstanceName { get; set; } = "First";

    // Main
    [JsonProperty("logLevel")]
    public LogEventLevel LogLevel { get; set; } = LogEventLevel.Debug;

    [JsonProperty("updateChannel")]
    public string UpdateChannel { get; set; } = "stable";

    [JsonProperty("lastVersion")]
    public string LastVersion { get; set; }

    [JsonProperty("windowSettings")]
    public UiSettings WindowSettings = new UiSettings();

    [JsonProperty("enabled")]
    public bool Enabled
    {
        get => _enabled;
        set => SetField(ref _enabled, value);
    }

    [JsonProperty("whisperCommands")]
    public bool WhisperCommands
    {
        get => _whisperCommands;
        set => SetField(ref _whisperCommands, value);
    }


    [JsonProperty("sayEverything")]
    public bool SayEverything
    {
        get => _sayEverything;
        set => SetField(ref _sayEverything, value);
    }

    [JsonProperty("sayUserName")]
    public bool SayUserName
    {
        get => _sayUserName;
        set => SetField(ref _sayUserName, value);
    }

    [JsonProperty("userSaidPostfix")]
    public string UserSaidPostfix
    {
        get => _userSaidPostfix;
        set => SetField(ref _userSaidPostfix, value);
    }

    [JsonProperty("speakingCommands")]
    public ObservableCollection<string> SpeakingCommands = new ObservableCollection<string>
    {
        "!speak", "!uberspeak"
    };

    [JsonProperty("ignorePrefixes")]
    public ObservableCollection<string> ignorePrefixes = new ObservableCollection<string>
    {
        "!"
    };

    [JsonProperty("silenceCommandOutput")]
    public bool SilenceCommandOutput
    {
        get => _silenceCommandOutput;
        set => SetField(ref _silenceCommandOutput, value);
    }

    [JsonProperty("lastSpokeGraceSeconds")]
    public double LastSpokeGraceSeconds
    {
        get => _lastSpokeGraceSeconds;
        set => SetField(ref _lastSpokeGraceSeconds, value);
    }

    [JsonProperty("sayUsernameLastDifferent")]
    public bool SayUsernameLastDifferent
    {
        get => _sayUsernameLastDifferent;
        set => SetField(ref _sayUsernameLastDifferent, value);
    }

    [JsonProperty("swapNameWithNickname")]
    public bool SwapNameWithNickname
    {
        get => _swapNameWithNickname;
        set => SetField(ref _swapNameWithNickname, value);
    }

    [JsonProperty("allowForced")]
    public bool AllowForced
    {
        get => _allowForced;
        set => SetField(ref _allowForced, value);
    }

    [JsonProperty("saveAudio")]
    public bool SaveAudio
    {
        get => _saveAudio;
        set => SetField(ref _saveAudio, value);
    }

    [JsonProperty("volume")]
    public float Volume
    {
        get => _speakingVolume;
        set => SetField(ref _speakingVolume, value);
    }

    [JsonProperty("audioFolder")]
    public string AudioFolder
    {
        get => _audioFolder;
        set => SetField(ref _audioFolder, value);
    }

    [JsonProperty("ignoreExclamation")]
    public bool IgnoreExclamation
    {
        get => _ignoreExclamation;
        set => SetField(ref _ignoreExclamation, value);
    }
    [JsonProperty("ignoreTwitchEmotes")]
    public bool IgnoreTwitchEmotes
    {
        get => _ignoreTwitchEmotes;
        set => SetField(ref _ignoreTwitchEmotes, value);
    }

    [JsonProperty("ignoreBttvEmotes")]
    public bool IgnoreBttvEmotes
    {
        get => _ignoreBttvEmotes;
        set => SetField(ref _ignoreBttvEmotes, value);
    }

    [JsonProperty("ignoreFfzEmotes")]
    public bool IgnoreFfzEmotes
    {
        get => _ignoreFfzEmotes;
        set => SetField(ref _ignoreFfzEmotes, value);
    }

    [JsonProperty("ignore7TvEmotes")]
    public bool Ignore7TvEmotes
    {
        get => _ignore7TvEmotes;
        set => SetField(ref _ignore7TvEmotes, value);
    }

    [JsonProperty("ignoreCheerEmotes")]
    public bool IgnoreCheerEmotes
    {
        get => _ignoreCheerEmotes;
        set => SetField(ref _ignoreCheerEmotes, value);
    }

    [JsonProperty("highlightVoiceOverride")]
    public bool HighlightVoiceOverride
    {
        get => _highlightVoiceOverride;
        set => SetField(ref _highlightVoiceOverride, value);
    }

    [JsonProperty("allowedEmotes")]
    public ObservableCollection<string> allowedEmotes = new ObservableCollection<string>();

    [JsonProperty("allowFirstEmote")]
    public bool AllowFirstEmote
    {
        get => _allowFirstEmote;
        set => SetField(ref _allowFirstEmote, value);
    }

    [JsonProperty("notAllowedText")]
    public string NotAllowedText
    {
        get => _notAllowedText;
        set => SetField(ref _notAllowedText, value);
    }

    [JsonProperty("urlFilter")]
    public ProfanityFilterMode UrlFilter
    {
        get => _urlFilter;
        set => SetField(ref _urlFilter, value);
    }
    [JsonProperty("maxWords")]
    public int MaxWords
    {
        get => _maxWords;
        set => SetField(ref _maxWords, value);
    }
    [JsonProperty("maxType")]
    public int MaxType
    {
        get => _maxType;
        set => SetField(ref _maxType, value);
    }

    [JsonProperty("badWords")]
    public ObservableCollection<string> badWords = new ObservableCollection<string>();

    [JsonProperty("stickyRandomVoice")]
    public bool StickyRandomVoice
    {
        get => _stickyRandomVoice;
        set => SetField(ref _stickyRandomVoice, value);
    }
    [JsonProperty("badWordFilter")]
    public ProfanityFilterMode BadWordFilter
    {
        get => _badWordFilter;
        set => SetField(ref _badWordFilter, value);
    }
    [JsonProperty("permissions")]
    public Permissions Permissions
    {
        get => _permissions;
        set => SetField(ref _permissions, value);
    }
    [JsonProperty("defaultVoice")]
    public Guid? DefaultVoice
    {
        get => _defaultVoice;
        set => SetField(ref _defaultVoice, value);
    }
    [JsonProperty("highlightVoice")]
    public Guid? HighlightVoice
    {
        get => _highlightVoice;
        set => SetField(ref _highlightVoice, value);
    }

    [JsonProperty("stopAndSkipOnMessageDeleted")]
    public bool StopAndSkipOnMessageDeleted
    {
        get => _stopAndSkipOnMessageDeleted;
        set => SetField(ref _stopAndSkipOnMessageDeleted, value);
    }

    [JsonProperty("stopAndSkipOnTimeout")]
    public bool StopAndSkipOnTimeout
    {
        get => _stopAndSkipOnTimeout;
        set => SetField(ref _stopAndSkipOnTimeout, value);
    }

    [JsonProperty("stopAndSkipOnBan")]
    public bool StopAndSkipOnBan
    {
        get => _stopAndSkipOnBan;
        set => SetField(ref _stopAndSkipOnBan, value);
    }

    [JsonProperty("events")]
    public AlertSettings events = new AlertSettings();

    [JsonProperty("channelPoints")]
    public Scenario channelPoints = new Scenario();

    [JsonProperty("customCommands")]
    public CustomCommands customCommands = new CustomCommands();

    [JsonProperty("ignoredVoicesProfile")]
    public Guid? IgnoredVoicesProfile
    {

        get => _ignoredVoicesProfile;
        set => SetField(ref _ignoredVoicesProfile, value);
    }
    [JsonProperty("ignoredVoicesProfiles")]
    public ObservableCollection<UserVoiceProfile> ignoredVoicesProfiles = new ObservableCollection<UserVoiceProfile>();

    [JsonProperty("textToSpeech")]
    public DeviceEngineSettings textToSpeech = new DeviceEngineSettings();

    [JsonProperty("replacements")]
    public ObservableCollection<ReplacementRule> replacements = new ObservableCollection<ReplacementRule>();
        
    [JsonProperty("speakingEnabled")]
    public bool speakingEnabled = true;

    [JsonProperty("streamlabs")]

    public RetrySettings streamlabs = new RetrySettings();

    [JsonProperty("streamElements")]
    public ConnectionSettings streamElements = new ConnectionSettings();

    [JsonProperty("websockets")]
    public ServerSettings Websockets = new ServerSettings();
    /// <summary>
    /// The backing fields hold the values a fresh install starts with, for example at most 25 words
    /// and all five permission flags. Any value present in the data file overwrites them when Load
    /// deserializes.
    /// </summary>
    private string _notAllowedText = "Did not say that";
    private bool _enabled;
    private bool _whisperCommands;
    private bool _sayEverything;
    private bool _sayUserName;
    private string _userSaidPostfix = " said, ";
    private bool _silenceCommandOutput;
    private double _lastSpokeGraceSeconds;
    private bool _sayUsernameLastDifferent;
    private bool _swapNameWithNickname;
    private bool _allowForced;
    private bool _saveAudio;
    private float _speakingVolume = 1f; // Initialized to 100%
    private string _audioFolder;
    private bool _ignoreExclamation;
    private bool _ignoreTwitchEmotes;
    private bool _ignoreBttvEmotes;
    private bool _ignoreFfzEmotes;
    private bool _ignore7TvEmotes;
    private bool _ignoreCheerEmotes;
    private bool _highlightVoiceOverride;
    private bool _allowFirstEmote;
    private ProfanityFilterMode _urlFilter;
    private int _maxWords = 25;
    private int _maxType = 0;
    private bool _stickyRandomVoice;
    private ProfanityFilterMode _badWordFilter;
    /// <summary>
    /// This is a flags combination, so each role can be tested or removed on its own. The default
    /// grants every listed role.
    /// </summary>
    private Permissions _permissions = Permissions.Broadcaster | Permissions.Moderator | Permissions.Subscriber | Permissions.Vip | Permissions.Regular;
    private Guid? _defaultVoice;
    private Guid? _highlightVoice;
    private bool _stopAndSkipOnMessageDeleted = true;
    private bool _stopAndSkipOnTimeout = true;
    private bool _stopAndSkipOnBan = true;
    private Guid? _ignoredVoicesProfile;

    [JsonIgnore]
    private static readonly JsonSerializerSettings CamelSettings = new JsonSerializerSettings
    {
        ContractResolver = new CamelCasePropertyNamesContractResolver(),
        ObjectCreationHandling = ObjectCreationHandling.Replace
    };

    /// <summary>
    /// Load deserializes through this serializer. Replace makes Json.NET build new collections and
    /// child objects from the file instead of adding into the instances created by field
    /// initializers. Without it, "!speak" and "!uberspeak" would be added again on every load.
    /// </summary>
    [JsonIgnore]
    private static readonly JsonSerializer CamelSerializer = new JsonSerializer
    {
        ContractResolver = new CamelCasePropertyNamesContractResolver(),
        ObjectCreationHandling = ObjectCreationHandling.Replace
    };

    private static object _syncRoot = new object();

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling property's name, so the Enabled setter reports
    /// "Enabled" without passing it. The current PropertyChanged delegate is handed to
    /// NotifyHelper, which decides whether to raise it.
    /// </summary>
    private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        NotifyHelper.SetField(this, ref field, value, PropertyChanged, propertyName);
    }

    /// <summary>
    /// Forwards changes in nested objects and collections as PropertyChanged on this object,
    /// prefixing the child name: a change to TextToSpeech's Voice arrives as "TextToSpeech.Voice".
    /// Collection changes report just the collection name. The handlers attach to the instances
    /// held right now, so a collection or child object assigned afterwards is not watched. Load
    /// calls this exactly once, after deserialization has replaced the defaults.
    /// </summary>
    internal void SubscribeToChildEvents()
    {
        channelPoints.PropertyChanged += (sender, e) => NotifyHelper.RaisePropertyChanged(this, PropertyChanged, "ChannelPoints." + e.PropertyName);
        channelPoints.Rewards.CollectionChanged += (sender, e) => NotifyHelper.RaisePropertyChanged(this, PropertyChanged, "ChannelPoints.Rewards");
        textToSpeech.PropertyChanged += (sender, e) => NotifyHelper.RaisePropertyChanged(this, PropertyChanged, "TextToSpeech." + e.PropertyName);
        events.PropertyChanged += (sender, e) => NotifyHelper.RaisePropertyChanged(this, PropertyChanged, "Events." + e.PropertyName);
        events.EventStrings.CollectionChanged += (sender, e) => NotifyHelper.RaisePropertyChanged(this, PropertyChanged, "Events.EventStrings");
        SpeakingCommands.CollectionChanged += (sender, e) => NotifyHelper.RaisePropertyChanged(this, PropertyChanged, "SpeakingCommands");
        badWords.CollectionChanged += (sender, e) => NotifyHelper.RaisePropertyChanged(this, PropertyChanged, "BadWords");
        customCommands.PropertyChanged += (sender, e) => NotifyHelper.RaisePropertyChanged(this, PropertyChanged, "CustomCommands." + e.PropertyName);
        customCommands.Commands.CollectionChanged += (sender, e) => NotifyHelper.RaisePropertyChanged(this, PropertyChanged, "CustomCommands.Commands");
        replacements.CollectionChanged += (sender, e) => NotifyHelper.RaisePropertyChanged(this, PropertyChanged, "Replacements");
        ignoredVoicesProfiles.CollectionChanged += (sender, e) => NotifyHelper.RaisePropertyChanged(this, PropertyChanged, "IgnoredVoicesProfiles");
        // Every change, forwarded or direct, is also written to the console. A null property name
        // is written as an empty line.
        PropertyChanged += (sender, e) => Console.WriteLine(e.PropertyName ?? "");
    }

    /// <summary>
    /// Each access resolves the path again through FileArchiver.ToBackupPath. All three files
    /// therefore sit wherever that method points, side by side.
    /// </summary>
    [JsonIgnore]
    private static string DataFile => FileArchiver.ToBackupPath("Data.json");
    [JsonIgnore]
    private static string WorkingFile => FileArchiver.ToBackupPath("DataWorking.json");
    [JsonIgnore]
    private static string BackupFile => FileArchiver.ToBackupPath("DataBackup.json");

    /// <summary>
    /// Writes the whole object to disk in a way that never leaves a half-written Data.json.
    /// Serialization goes to the working file first, and only a finished file replaces the data
    /// file. Failures are logged and swallowed, so callers get no exception and no result.
    /// </summary>
    public void Save()
    {
        // Until Load has read and upgraded the existing file, saving is skipped. Otherwise a
        // default object could overwrite settings that had not been migrated yet.
        if (!_migrated)
        {
            return;
        }

        Stopwatch overallStopwatch = Stopwatch.StartNew();

        // A named mutex is visible to other processes, so two running copies saving to the same
        // path take turns. Backslashes are stripped because Windows treats a backslash in a mutex
        // name as a namespace separator.
        using (Mutex m = new Mutex(false, DataFile.Replace("\\", "")))
        {
            bool hasHandle = false;
            try
            {
                // hasHandle records whether the wait succeeded. The finally block releases the
                // mutex only in that case, since releasing a mutex not owned throws.
                hasHandle = m.WaitOne();

                // Save and replace
                using (StreamWriter sw = new StreamWriter(WorkingFile, false))
                {
                    JsonConfig.Serializer.Serialize(sw, this);
                    // Flushing before the writer closes makes sure the full JSON is on disk before
                    // the file is swapped in below.
                    sw.Flush();
                }

                if (File.Exists(DataFile))
                {
                    // File.Replace puts the working file's contents into Data.json, moves the
                    // previous Data.json to DataBackup.json and removes the working file. This
                    // keeps one backup of the last good save.
                    File.Replace(WorkingFile, DataFile, BackupFile);
                }
                else
                {
                    // On the first save there is nothing to replace or back up, so the working
                    // file is simply renamed.
                    File.Move(WorkingFile, DataFile);
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged. The working file may remain, and the next Load will
                // report it.
                Log.Error("Configuration file failed to save " + ex.Message);
            }
            finally
            {
                if (hasHandle)
                    m.ReleaseMutex();
            }
        }

        overallStopwatch.Stop();
        Log.Debug(string.Format("Save completed in {0}ms", overallStopwatch.Elapsed.TotalMilliseconds));
    }

    /// <summary>
    /// Static, so the flag is shared by every BotSettings instance. Once any Load completes, Save
    /// works on all of them.
    /// </summary>
    [JsonIgnore]
    private static bool _migrated = false;

    /// <summary>
    /// Builds the settings object from Data.json, or creates and saves defaults when the file is
    /// absent. The returned object already has its child events wired. The file goes through
    /// Migrate as raw JSON before typed deserialization, so renamed or restructured keys are fixed
    /// up first.
    /// </summary>
    public static BotSettings Load()
    {
        var config = new BotSettings();

        JObject root;

        // A leftover working file means an earlier Save wrote it but never reached the replace or
        // move step. It is only reported here, and the next successful Save overwrites it.
        if (File.Exists(WorkingFile))
        {
            Log.Error("Working configuration file found, the last save may not have completed");
        }

        if (File.Exists(DataFile))
        {
            root = JObject.Parse(File.ReadAllText(DataFile));
            bool changed = Migrate(ref root);

            // The upgraded JSON is deserialized with CamelSerializer. Its Replace handling keeps
            // stored lists from merging with the field-initializer defaults.
            config = root.ToObject<BotSettings>(CamelSerializer);
            // A file that still has no id after migration gets a new one, and changed forces a
            // save so the id persists.
            if (config.InstanceId == Guid.Empty)
            {
                config.InstanceId = Guid.NewGuid();
                changed = true;
            }

            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            // Set before the Save call below, which would otherwise return without writing.
            _migrated = true;
            if (changed)
            {
                config.Save();
            }
        }
        else
        {
            // A first run saves immediately, so the next start finds Data.json with this instance
            // id and name.
            config.InstanceId = Guid.NewGuid();
            config.InstanceName = "First";
            _migrated = true;
            config.Save();
        }

        // Done after any save and only on the object returned. Change events therefore start with
        // the loaded state rather than firing during setup.
        config.SubscribeToChildEvents();
        return config;
    }

    /// <summary>
    /// Upgrades the raw JSON in place, one version at a time. Each block matches exactly one
    /// version, rewrites the data, bumps the version by one and reads the token again, so the
    /// blocks run in sequence. A version-2 file passes through 2→3→4→5→6→7→8. Returns true if any
    /// block ran, which tells Load to save the upgraded file.
    /// </summary>
    private static bool Migrate(ref JObject root)
    {
        bool changed = false;

        JToken token;
        // token stays null when the file has no "version" key. The block below handles that case.
        root.TryGetValue("version", out token);

        // A stored version of 0 is rewritten as 7. Only the 7→8 step then runs for such a file.
        if (token != null && token.Value<int>() == 0)
        {
            root["version"] = 7;
            // Assigning root["version"] replaces the JValue, while token still holds the old one.
            // So the token is fetched again after every bump, and later checks see the new number.
            root.TryGetValue("version", out token);
        }

        // A missing or non-integer version counts as the oldest layout. Separate ignoredVoices and
        // ignoredLocales lists become one profile named "Default", which is stored in
        // ignoredVoicesProfiles and selected through ignoredVoicesProfile.
        if (token == null || token.Type != JTokenType.Integer)
        {
            if (root.ContainsKey("ignoredVoices") || root.ContainsKey("ignoredLocales"))
            {
                UserVoiceProfile profile = new UserVoiceProfile();
                profile.Id = Guid.NewGuid();
                profile.Name = "Default";

                // The ?? fallback lets the conversion run when only one of the two legacy keys is
                // present.
                foreach (JToken voice in root["ignoredVoices"] ?? new JArray())
                {
                    profile.Voices.Add(voice.ToString());
                }

                foreach (JToken locale in root["ignoredLocales"] ?? new JArray())
                {
                    profile.Locales.Add(locale.ToString());
                }

                JArray profiles = new JArray();
                profiles.Add(JObject.FromObject(profile));
                root["ignoredVoicesProfiles"] = profiles;
                root["ignoredVoicesProfile"] = profile.Id;

                root.Remove("ignoredVoices");
                root.Remove("ignoredLocales");
            }

            // Version 2 is set even when no legacy keys existed, so every unversioned file moves
            // on to the voice-catalog step.
            root["version"] = 2;
            root.TryGetValue("version", out token);
            changed = true;
        }

        // Moves inline voice settings out of the JSON into the VoiceCatalog. Each place that held
        // a preset now holds the Guid of a catalog profile instead. That covers the default voice,
        // the highlight voice, every custom command, the events voice and every channel-point
        // reward.
        if (token.Value<int>() == 2)
        {
            VoiceCatalog catalog = new VoiceCatalog();
            catalog.Load();

            // Creates a catalog profile holding one voice built from the preset and returns that
            // profile's id. A null preset returns null, so the JSON gets a null id instead of an
            // empty profile.
            Guid? AddVoiceProfile(string name, SpeechPreset preset)
            {
                if (preset == null)
                {
                    return null;
                }

                AudioSource source = catalog.AddProfile(name);
                catalog.AddVoice(source, preset);
                return source.Id;
            }

            SpeechPreset defaultPreset = root["defaultVoiceSettings"].ToObject<SpeechPreset>();
            root["defaultVoice"] = AddVoiceProfile("Default", defaultPreset);

            SpeechPreset highlightPreset = root["highlightVoiceSettings"].ToObject<SpeechPreset>();
            root["highlightVoice"] = AddVoiceProfile("Highlight", highlightPreset);

            foreach (JToken command in root["customCommands"]["commands"])
            {
                SpeechPreset commandPreset = command["voiceSettings"].ToObject<SpeechPreset>();
                // The profile name embeds the command text. A command "!hi" yields a profile
                // called "Command !hi".
                command["voice"] = AddVoiceProfile(string.Format("Command {0}", command["command"]), commandPreset);
            }

            JToken eventSettings = root["events"];
            SpeechPreset eventPreset = eventSettings["voice"].ToObject<SpeechPreset>();
            eventSettings["speaker"] = AddVoiceProfile("Events", eventPreset);

            foreach (JToken reward in root["channelPoints"]["rewards"])
            {
                SpeechPreset rewardPreset = reward["speaker"].ToObject<SpeechPreset>();
                reward["voice"] = AddVoiceProfile(string.Format("Reward {0}", reward["name"]), rewardPreset);
            }

            // The catalog is saved before the version moves to 3, so the new profile ids written
            // into the JSON point at stored profiles.
            catalog.Save();

            root["version"] = 3;
            root.TryGetValue("version", out token);
            changed = true;
        }

        // Copies the last spoken entries and the last user out of the JSON into the RecordStore,
        // each under a fixed GuidRegistry key.
        if (token.Value<int>() == 3)
        {
            RecordStore store = RecordStore.Open();

            Dictionary<Guid, string> legacyEntries = new Dictionary<Guid, string>();
            legacyEntries[GuidRegistry.FirstKey] = "lastSpeech";
            legacyEntries[GuidRegistry.SecondKey] = "lastCommand";
            legacyEntries[GuidRegistry.FourthKey] = "lastEvent";

            // An entry is copied only when its key holds a JSON object. Missing or differently
            // shaped entries are skipped.
            foreach (KeyValuePair<Guid, string> entry in legacyEntries)
            {
                JToken entryToken;
                if (root.TryGetValue(entry.Value, out entryToken) && entryToken.Type == JTokenType.Object)
                {
                    JObject entryObject = (JObject)entryToken;
                    string name = entryObject.Value<string>("name");
                    string text = entryObject.Value<string>("text");
                    long timestamp = entryObject.Value<long>("timestamp");
                    store.SaveSpeech(entry.Key, name, text, timestamp);
                }
            }

            JToken lastUserToken;
            if (root.TryGetValue("lastUser", out lastUserToken) && lastUserToken.Type == JTokenType.Object)
            {
                string userName = ((JObject)lastUserToken).Value<string>("name");
                store.SaveName(GuidRegistry.ThirdKey, userName);
            }

            // The store is disposed before the version moves on. Of these keys, only lastUser is
            // removed from the JSON.
            store.Dispose();
            root.Remove("lastUser");

            root["version"] = 4;
            root.TryGetValue("version", out token);
            changed = true;
        }

        // Ensures the file has an instance id, generating one when the key is missing or its token
        // is null or empty by JTokenHelper's test.
        if (token.Value<int>() == 4)
        {
            JToken instanceIdToken;
            if (!root.TryGetValue("instanceId", out instanceIdToken) || JTokenHelper.IsNullOrEmpty(instanceIdToken))
            {
                root["instanceId"] = Guid.NewGuid();
            }

            root["version"] = 5;
            root.TryGetValue("version", out token);
            changed = true;
        }

        // Rewrites the channel-point rewards array without any reward whose "type" is 7. The
        // remaining rewards keep their order.
        if (token.Value<int>() == 5)
        {
            JToken channelPointsToken;
            JToken rewardsToken;
            if (root.TryGetValue("channelPoints", out channelPointsToken))
            {
                JObject channelPointsObject = (JObject)channelPointsToken;
                if (channelPointsObject.TryGetValue("rewards", out rewardsToken))
                {
                    JArray keptRewards = new JArray();
                    foreach (JToken item in (JArray)rewardsToken)
                    {
                        JObject reward = (JObject)item;
                        if (reward.Value<int>("type") != 7)
                        {
                            keptRewards.Add(reward);
                        }
                    }

                    channelPointsObject["rewards"] = keptRewards;
                }
            }

            root["version"] = 6;
            root.TryGetValue("version", out token);
            changed = true;
        }

        // Turns the numeric events.eventList into event-name strings. It also gathers the flat
        // per-event message and voice fields into one "alerts" object keyed by those names.
        if (token.Value<int>() == 6)
        {
            JToken eventsToken;
            if (root.TryGetValue("events", out eventsToken))
            {
                JObject eventsObject = (JObject)eventsToken;

                // Reading into a HashSet drops duplicate codes, so each event name appears at most
                // once.
                HashSet<int> eventList = eventsObject.Value<JArray>("eventList").ToObject<HashSet<int>>();
                JArray eventStrings = new JArray();
                // Codes with no case are skipped. A list of [0, 1, 3] becomes ["Follow",
                // "Subscribe"].
                foreach (int eventType in eventList)
                {
                    switch (eventType)
                    {
                        case 0:
                            eventStrings.Add("Follow");
                            break;

                        case 2:
                            eventStrings.Add("Raid");
                            break;

                        case 3:
                            eventStrings.Add("Subscribe");
                            break;

                        case 4:
                            eventStrings.Add("Resubscribe");
                            break;

                        case 5:
                            eventStrings.Add("GiftSubscription");
                            break;

                        case 6:
                            eventStrings.Add("GiftBomb");
                            break;

                        case 7:
                            eventStrings.Add("FirstWords");
                            break;

                        case 8:
                            eventStrings.Add("Cheer");
                            break;

                        case 9:
                            eventStrings.Add("HypeTrain");
                            break;

                        case 10:
                            eventStrings.Add("RewardRedemption");
                            break;
                    }
                }

                eventsObject["eventStrings"] = eventStrings;

                // An alert is created only for an event whose old message is non-empty. Its voice
                // field, and for cheers its minimum, are moved and removed only in that case. An
                // event without a message keeps no alert.
                Dictionary<string, JObject> alerts = new Dictionary<string, JObject>();

                string subscribeMessage = eventsObject.Value<string>("subscribeMessage");
                if (!string.IsNullOrEmpty(subscribeMessage))
                {
                    JObject subscribeAlert = new JObject();
                    subscribeAlert["message"] = subscribeMessage;
                    alerts["Subscribe"] = subscribeAlert;
                    eventsObject.Remove("subscribeMessage");
                }

                string followMessage = eventsObject.Value<string>("followMessage");
                if (!string.IsNullOrEmpty(followMessage))
                {
                    JObject followAlert = new JObject();
                    followAlert["message"] = followMessage;
                    followAlert["voice"] = eventsObject.Value<string>("followVoice");
                    alerts["Follow"] = followAlert;
                    eventsObject.Remove("followMessage");
                    eventsObject.Remove("followVoice");
                }

                string raidMessage = eventsObject.Value<string>("raidMessage");
                if (!string.IsNullOrEmpty(raidMessage))
                {
                    JObject raidAlert = new JObject();
                    raidAlert["message"] = raidMessage;
                    raidAlert["voice"] = eventsObject.Value<string>("raidVoice");
                    alerts["Raid"] = raidAlert;
                    eventsObject.Remove("raidMessage");
                    eventsObject.Remove("raidVoice");
                }

                string resubscribeMessage = eventsObject.Value<string>("resubscribeMessage");
                if (!string.IsNullOrEmpty(resubscribeMessage))
                {
                    JObject resubscribeAlert = new JObject();
                    resubscribeAlert["message"] = resubscribeMessage;
                    alerts["Resubscribe"] = resubscribeAlert;
                    eventsObject.Remove("resubscribeMessage");
                }

                string giftMessage = eventsObject.Value<string>("giftMessage");
                if (!string.IsNullOrEmpty(giftMessage))
                {
                    JObject giftAlert = new JObject();
                    giftAlert["message"] = giftMessage;
                    giftAlert["voice"] = eventsObject.Value<string>("giftVoice");
                    alerts["GiftSubscription"] = giftAlert;
                    eventsObject.Remove("giftMessage");
                    eventsObject.Remove("giftVoice");
                }

                string giftBombMessage = eventsObject.Value<string>("giftBombMessage");
                if (!string.IsNullOrEmpty(giftBombMessage))
                {
                    JObject giftBombAlert = new JObject();
                    giftBombAlert["message"] = giftBombMessage;
                    giftBombAlert["voice"] = eventsObject.Value<string>("giftBombVoice");
                    alerts["GiftBomb"] = giftBombAlert;
                    eventsObject.Remove("giftBombMessage");
                    eventsObject.Remove("giftBombVoice");
                }

                string cheerMessage = eventsObject.Value<string>("cheerMessage");
                if (!string.IsNullOrEmpty(cheerMessage))
                {
                    JObject cheerAlert = new JObject();
                    cheerAlert["message"] = cheerMessage;
                    cheerAlert["voice"] = eventsObject.Value<string>("cheerVoice");
                    cheerAlert["minimum"] = eventsObject.Value<int>("cheerMinimum");
                    alerts["Cheer"] = cheerAlert;
                    eventsObject.Remove("cheerMessage");
                    eventsObject.Remove("cheerVoice");
                    eventsObject.Remove("cheerMinimum");
                }

                string hypeTrainMessage = eventsObject.Value<string>("hypeTrainMessage");
                if (!string.IsNullOrEmpty(hypeTrainMessage))
                {
                    JObject hypeTrainAlert = new JObject();
                    hypeTrainAlert["message"] = hypeTrainMessage;
                    hypeTrainAlert["voice"] = eventsObject.Value<string>("hypeTrainVoice");
                    alerts["HypeTrain"] = hypeTrainAlert;
                    eventsObject.Remove("hypeTrainMessage");
                    eventsObject.Remove("hypeTrainVoice");
                }

                string firstWordsMessage = eventsObject.Value<string>("firstWordsMessage");
                if (!string.IsNullOrEmpty(firstWordsMessage))
                {
                    JObject firstWordsAlert = new JObject();
                    firstWordsAlert["message"] = firstWordsMessage;
                    alerts["FirstWords"] = firstWordsAlert;
                    eventsObject.Remove("firstWordsMessage");
                }

                // The dictionary keys become property names, giving for example
                // alerts.Follow.message and alerts.Follow.voice.
                eventsObject["alerts"] = JObject.FromObject(alerts);
                root["version"] = 7;
                root.TryGetValue("version", out token);
                changed = true;
            }
        }

        // Merges the FirstWords alert's "prefix" and "message" into one "template" string and
        // removes the two old keys. Files without events, alerts or a FirstWords alert still move
        // to version 8.
        if (token.Value<int>() == 7)
        {
            JToken eventsToken;
            if (root.TryGetValue("events", out eventsToken))
            {
                JObject eventsObject = (JObject)eventsToken;
                JToken alertsToken;
                if (eventsObject.TryGetValue("alerts", out alertsToken))
                {
                    JObject alerts = (JObject)alertsToken;
                    JToken alertToken;
                    if (alerts.TryGetValue("FirstWords", out alertToken))
                    {
                        JObject alert = (JObject)alertToken;
                        string prefix = alert.Value<string>("prefix");
                        string message = alert.Value<string>("message");
                        alert.Remove("prefix");
                        alert.Remove("message");
                        // With prefix "says" and message "hello", the template is "{user} says
                        // hello". A missing prefix is concatenated as empty text, giving "{user}
                        // hello".
                        string template = "{user} " + prefix + " " + message;
                        alert["template"] = template;
                        alerts["FirstWords"] = alert;
                    }

                    eventsObject["alerts"] = alerts;
                }
            }

            root["version"] = 8;
            root.TryGetValue("version", out token);
            changed = true;
        }

        // changed is true whenever at least one block above ran.
        return changed;
    }
}
