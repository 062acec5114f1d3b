/*
 * Holds the application's settings as one JSON-backed object, reads it from and writes it to
 * settings.json, and reports changes through PropertyChanged. Load parses the file into a raw
 * JObject, steps it through MigrateSettings up to version 6, binds it to a TtsSettings with the
 * camel-case Serializer, fills in a missing instance id, and then calls SubscribeToChanges so that
 * nested objects and collections report through the root event. Save does nothing until Load has
 * set the static _loaded flag. It writes to a working file under a named mutex and then swaps that
 * file into place, keeping the previous file as a backup. Scalar settings go through SetField, so
 * each assignment is passed to ChangeNotifier under the property's name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Serilog;
using Serilog.Events;

/// <summary>
/// Root settings object. Properties backed by private fields raise PropertyChanged under their own
/// name. The nested objects and collections that SubscribeToChanges hooks raise it under dotted
/// names such as "Events.EventStrings".
/// </summary>
public class TtsSettings : INotifyPropertyChanged
{
    /// <summary>
    /// Raised by SetField for this object's own properties and by the On…Changed handlers for
    /// nested changes. Those handlers only fire after SubscribeToChanges has run.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// The default of 6 matches the last step in MigrateSettings. A file first written from a fresh
    /// object therefore skips every migration step on the next load. A new migration step needs
    /// this default raised to the same number.
    /// </summary>
    [JsonProperty("version")]
    public int? SettingsVersion = 6;
    
    /// <summary>
    /// A value of Guid.Empty after binding is replaced by Load with a new Guid, and that forces a
    /// save.
    /// </summary>
    [JsonProperty("instanceId")]
    public Guid InstanceId { get; set; }

    [JsonProperty("instanceName")]
    public string InstanceName { get; set; } = "Speaker.bot";

    [JsonProperty("logLevel")]
    public LogEventLevel LogLevel { get; set; } = LogEventLevel.Debug;

    [JsonProperty("updateChannel")]
    public string UpdateChannel { get; set; } = "alpha";

    /// <summary>
    /// This is a plain field, like speakingEnabled, IgnorePrefixes and allowedEmotes.
    /// SubscribeToChanges does not hook it, so edits inside it raise no PropertyChanged here.
    /// </summary>
    [JsonProperty("windowSettings")]
    public WindowBehaviorSettings windowSettings = new();

    /// <summary>
    /// Add, remove and replace on this collection are forwarded as "SpeakingCommands" once
    /// SubscribeToChanges has run.
    /// </summary>
    [JsonProperty("speakingCommands")]
    public ObservableCollection<string> speakingCommands = new() { "!speak", "!tts" };

    [JsonProperty("speakingEnabled")]
    public bool speakingEnabled = true;

    /// <summary>
    /// Backing fields for the notifying properties below. Their initializers are the values used
    /// when no file exists or a key is absent, because binding starts from a newly constructed
    /// object.
    /// </summary>
    private bool enabled;
    private bool whisperCommands;
    private bool sayEverything;
    private bool sayUserName;
    private string userSaidPostfix = "said";
    private bool silenceCommandOutput;
    private double lastSpokeGraceSeconds;
    private bool sayUsernameLastDifferent;
    private bool swapNameWithNickname;
    private bool allowForced;
    private bool saveAudio;
    private float volume = 1f;
    private string audioFolder;
    private bool ignoreExclamation;
    private bool ignoreTwitchEmotes;
    private bool ignoreBttvEmotes;
    private bool ignoreFfzEmotes;
    private bool ignore7TvEmotes;
    private bool ignoreCheerEmotes;
    private bool highlightVoiceOverride;
    private bool allowFirstEmote;
    private string notAllowedText = "Message not allowed";
    private ProfanityFilterMode urlFilter;
    private int maxWords = 25;
    private bool stickyRandomVoice;
    private ProfanityFilterMode badWordFilter;
    /// <summary>
    /// The default is a flags combination of five roles. A stored number replaces the whole set,
    /// not individual flags.
    /// </summary>
    private UserRoles permissions = UserRoles.Broadcaster | UserRoles.Moderator | UserRoles.Subscriber | UserRoles.Vip | UserRoles.Regular;
    /// <summary>
    /// From version 3 onward this holds the Id of a speaker created in SpeakerPersistence by
    /// migration step 2, not an inline preset. It is null when the old preset was null.
    /// </summary>
    private Guid? defaultVoice;
    private Guid? highlightVoice;
    private bool stopAndSkipOnMessageDeleted = true;
    private bool stopAndSkipOnTimeout = true;
    private bool stopAndSkipOnBan = true;
    private Guid? ignoredVoicesProfile;
    
    [JsonProperty("enabled")]
    public bool Enabled
    {
        get => enabled;
        set => SetField(ref enabled, value);
    }
    
    [JsonProperty("whisperCommands")]
    public bool WhisperCommands
    {
        get => whisperCommands;
        set => SetField(ref whisperCommands, value);
    }
    
    [JsonProperty("sayEverything")]
    public bool SayEverything
    {
        get => sayEverything;
        set => SetField(ref sayEverything, value);
    }
    
    [JsonProperty("sayUserName")]
    public bool SayUserName
    {
        get => sayUserName;
        set => SetField(ref sayUserName, value);
    }
    
    [JsonProperty("userSaidPostfix")]
    public string UserSaidPostfix
    {
        get => userSaidPostfix;
        set => SetField(ref userSaidPostfix, value);
    }
    
    [JsonProperty("silenceCommandOutput")]
    public bool SilenceCommandOutput
    {
        get => silenceCommandOutput;
        set => SetField(ref silenceCommandOutput, value);
    }

    [JsonProperty("lastSpokeGraceSeconds")]
    public double LastSpokeGraceSeconds
    {
        get => lastSpokeGraceSeconds;
        set => SetField(ref lastSpokeGraceSeconds, value);
    }
    
    [JsonProperty("sayUsernameLastDifferent")]
    public bool SayUsernameLastDifferent
    {
        get => sayUsernameLastDifferent;
        set => SetField(ref sayUsernameLastDifferent, value);
    }
    
    [JsonProperty("swapNameWithNickname")]
    public bool SwapNameWithNickname
    {
        get => swapNameWithNickname;
        set => SetField(ref swapNameWithNickname, value);
    }
    
    [JsonProperty("allowForced")]
    public bool AllowForced
    {
        get => allowForced;
        set => SetField(ref allowForced, value);
    }
    
    [JsonProperty("saveAudio")]
    public bool SaveAudio
    {
        get => saveAudio;
        set => SetField(ref saveAudio, value);
    }
    
    [JsonProperty("volume")]
    public float Volume
    {
        get => volume;
        set => SetField(ref volume, value);
    }
    
    [JsonProperty("audioFolder")]
    public string AudioFolder
    {
        get => audioFolder;
        set => SetField(ref audioFolder, value);
    }
    
    /// <summary>
    /// ObjectCreationHandling.Replace in Serializer makes a stored list replace this default. A
    /// file with ["#"] yields just ["#"], not ["!", "#"].
    /// </summary>
    [JsonProperty("ignorePrefixes")]
    public ObservableCollection<string> IgnorePrefixes = new() { "!" };
    
    [JsonProperty("ignoreExclamation")]
    public bool IgnoreExclamation
    {
        get => ignoreExclamation;
        set => SetField(ref ignoreExclamation, value);
    }

    [JsonProperty("ignoreTwitchEmotes")]
    public bool IgnoreTwitchEmotes
    {
        get => ignoreTwitchEmotes;
        set => SetField(ref ignoreTwitchEmotes, value);
    }
    
    [JsonProperty("ignoreBttvEmotes")]
    public bool IgnoreBttvEmotes
    {
        get => ignoreBttvEmotes;
        set => SetField(ref ignoreBttvEmotes, value);
    }
    
    [JsonProperty("ignoreFfzEmotes")]
    public bool IgnoreFfzEmotes
    {
        get => ignoreFfzEmotes;
        set => SetField(ref ignoreFfzEmotes, value);
    }

    [JsonProperty("ignore7TvEmotes")]
    public bool Ignore7TvEmotes
    {
        get => ignore7TvEmotes;
        set => SetField(ref ignore7TvEmotes, value);
    }
    
    [JsonProperty("ignoreCheerEmotes")]
    public bool IgnoreCheerEmotes
    {
        get => ignoreCheerEmotes;
        set => SetField(ref ignoreCheerEmotes, value);
    }

    [JsonProperty("highlightVoiceOverride")]
    public bool HighlightVoiceOverride
    {
        get => highlightVoiceOverride;
        set => SetField(ref highlightVoiceOverride, value);
    }
    
    [JsonProperty("allowFirstEmote")]
    public bool AllowFirstEmote
    {
        get => allowFirstEmote;
        set => SetField(ref allowFirstEmote, value);
    }

    [JsonProperty("allowedEmotes")]
    public ObservableCollection<string> allowedEmotes = new();

    [JsonProperty("notAllowedText")]
    public string NotAllowedText
    {
        get => notAllowedText;
        set => SetField(ref notAllowedText, value);
    }
    
    [JsonProperty("urlFilter")]
    public ProfanityFilterMode UrlFilter
    {
        get => urlFilter;
        set => SetField(ref urlFilter, value);
    }
    
    [JsonProperty("maxWords")]
    public int MaxWords
    {
        get => maxWords;
        set => SetField(ref maxWords, value);
    }
    
    [JsonProperty("stickyRandomVoice")]
    public bool StickyRandomVoice
    {
        get => stickyRandomVoice;
        set => SetField(ref stickyRandomVoice, value);
    }
    
    [JsonProperty("badWordFilter")]
    public ProfanityFilterMode BadWordFilter
    {
        get => badWordFilter;
        set => SetField(ref badWordFilter, value);
    }
    
    [JsonProperty("badWords")]
    public ObservableCollection<string> badWords = new();

    [JsonProperty("permissions")]
    public UserRoles Permissions
    {
        get => permissions;
        set => SetField(ref permissions, value);
    }

    [JsonProperty("defaultVoice")]
    public Guid? DefaultVoice
    {
        get => defaultVoice;
        set => SetField(ref defaultVoice, value);
    }

    [JsonProperty("highlightVoice")]
    public Guid? HighlightVoice
    {
        get => highlightVoice;
        set => SetField(ref highlightVoice, value);
    }

    /// <summary>
    /// SubscribeToChanges forwards this object's property changes as "Events.&lt;name&gt;" and its
    /// EventStrings collection changes as "Events.EventStrings".
    /// </summary>
    [JsonProperty("events")]
    public AlertSettings events = new();

    [JsonProperty("channelPoints")]
    public SpeechSettings channelPoints = new();
    
    [JsonProperty("customCommands")]
    public CommandSettings customCommands = new();
    
    [JsonProperty("stopAndSkipOnMessageDeleted")]
    public bool StopAndSkipOnMessageDeleted
    {
        get => stopAndSkipOnMessageDeleted;
        set => SetField(ref stopAndSkipOnMessageDeleted, value);
    }
    
    [JsonProperty("stopAndSkipOnTimeout")]
    public bool StopAndSkipOnTimeout
    {
        get => stopAndSkipOnTimeout;
        set => SetField(ref stopAndSkipOnTimeout, value);
    }
    
    [JsonProperty("stopAndSkipOnBan")]
    public bool StopAndSkipOnBan
    {
        get => stopAndSkipOnBan;
        set => SetField(ref stopAndSkipOnBan, value);
    }

    /// <summary>
    /// Migration builds one profile named "Default" here from the old ignoredVoices and
    /// ignoredLocales keys. IgnoredVoicesProfile holds the Id of the selected profile.
    /// </summary>
    [JsonProperty("ignoredVoicesProfiles")]
    public ObservableCollection<SpeechProfile> ignoredVoicesProfiles = new();

    [JsonProperty("ignoredVoicesProfile")]
    public Guid? IgnoredVoicesProfile
    {
        get => ignoredVoicesProfile;
        set => SetField(ref ignoredVoicesProfile, value);
    }
    
    [JsonProperty("textToSpeech")]
    public VoiceEngineSettings textToSpeech = new();

    [JsonProperty("replacements")]
    public ObservableCollection<Replacement> replacements = new();

    /// <summary>
    /// Migration step 3 moves the old access token out and removes the "streamlabs" key. Files
    /// migrated that way bind this field to its default.
    /// </summary>
    [JsonProperty("streamlabs")]
    public ReconnectSettings streamlabs = new();
    
    [JsonProperty("streamElements")]
    public ReconnectSettings StreamElements = new();
    
    [JsonProperty("websockets")]
    public ServerSettings websockets = new();

    [JsonProperty("twitch")]
    public TwitchSettings twitch = new();

    [JsonProperty("udpPort")]
    public int UdpPort { get; set; } = 6669;

    /// <summary>
    /// CallerMemberName fills propertyName with the calling property, so each setter passes only
    /// the field and the value. The assignment and the raising of PropertyChanged happen in
    /// ChangeNotifier.SetProperty.
    /// </summary>
    private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        ChangeNotifier.SetProperty(this, ref field, value, PropertyChanged, propertyName);
    }

    /// <summary>
    /// Must run on the object that binding produced. Binding with ObjectCreationHandling.Replace
    /// builds new nested instances, so handlers on earlier instances would never fire. Each call
    /// adds another set of handlers. A nested field or collection reassigned later is not hooked.
    /// </summary>
    internal void SubscribeToChanges()
    {
        channelPoints.PropertyChanged += OnChannelPointsChanged;
        channelPoints.Rewards.CollectionChanged += OnRewardsChanged;
        textToSpeech.PropertyChanged += OnTextToSpeechChanged;
        events.PropertyChanged += OnEventsChanged;
        events.EventStrings.CollectionChanged += OnEventStringsChanged;
        speakingCommands.CollectionChanged += OnSpeakingCommandsChanged;
        badWords.CollectionChanged += OnBadWordsChanged;
        customCommands.PropertyChanged += OnCustomCommandsChanged;
        customCommands.Commands.CollectionChanged += OnCommandListChanged;
        replacements.CollectionChanged += OnReplacementsChanged;
        ignoredVoicesProfiles.CollectionChanged += OnIgnoredVoicesProfilesChanged;
        // Every change, whether local or forwarded, also writes its property name to the console.
        PropertyChanged += (sender, e) => Console.WriteLine($"{e.PropertyName}");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Save()
    {
        // _loaded is static and set only in Load. Until a Load has run, no instance can write the
        // file, so defaults cannot overwrite settings that were never read.
        if (!_loaded) return;

        var stopwatch = Stopwatch.StartNew();
        
        // The mutex name is the data file path with backslashes stripped, because Windows treats a
        // backslash in a mutex name as a namespace separator. Threads and processes saving to the
        // same path take turns.
        using var saveMutex = new Mutex(false, DataFile.Replace("\\", ""));
        
        var acquired = false;
        try
        {
            // WaitOne with no timeout blocks until the mutex is free. acquired records ownership
            // so the finally block releases only what was taken.
            acquired = saveMutex.WaitOne();
            
            // The full JSON goes to the working file first, so an interruption here leaves
            // settings.json untouched. Load later logs the leftover working file.
            using (var file = File.CreateText(WorkingFile))
            {
                // Writes with JsonConfig.Serializer, not the private Serializer field that Load
                // uses for reading.
                JsonConfig.Serializer.Serialize(file, this);
                file.Flush();
            }
        
            // File.Replace needs the destination to exist. On the very first save there is no
            // settings.json, so the working file is moved instead.
            if(File.Exists(DataFile))
            {
                // Puts the new content in settings.json and keeps the previous content as
                // settings.backup.json.
                File.Replace(WorkingFile, DataFile, BackupFile);
            }
            else
            {
                File.Move(WorkingFile, DataFile);
            }
        }
        catch (Exception ex)
        {
            // Failures are only logged, not rethrown. A caller cannot tell that a save failed, and
            // the working file may be left behind.
            Log.Error("Settings: Error saving settings. "+ ex.Message);
        }
        finally
        {
            if (acquired)
            {
                // ReleaseMutex throws when the calling thread does not own the mutex, hence the
                // acquired guard.
                saveMutex.ReleaseMutex();
            }
        }
        
        stopwatch.Stop();
        Log.Debug($"Save settings in {stopwatch.Elapsed.TotalMilliseconds}ms.");
    }

    /// <summary>
    /// Shared by all instances and set only in Load; Save checks it first.
    /// </summary>
    [JsonIgnore]
    private static bool _loaded = false;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static TtsSettings Load()
    {
        // This default object is kept only when settings.json does not exist. Otherwise binding
        // replaces it.
        var settings = new TtsSettings();

        // A leftover working file means an earlier save stopped between writing and swapping. It
        // is only logged, and settings.json is still read.
        if (File.Exists(WorkingFile))
        {
            Log.Error("Settings: Found an unfinished settings save.");
        }

        if (File.Exists(DataFile))
        {
            // The file is parsed as raw JSON so migration can rename, reshape and remove keys
            // before binding to the current class layout.
            var settingsJson = JObject.Parse(File.ReadAllText(DataFile));
            var changed = MigrateSettings(ref settingsJson);
            // Serializer maps camel-case keys, and its Replace handling lets stored lists replace
            // defaults. A file with speakingCommands ["!say"] binds to ["!say"], not three
            // entries.
            settings = settingsJson.ToObject<TtsSettings>(Serializer);

            if (settings.InstanceId == Guid.Empty)
            {
                settings.InstanceId = Guid.NewGuid();
                changed = true;
            }

            if (settings == null)
            {
                throw new ArgumentNullException("Settings");
            }

            // Set before the possible Save below, since Save returns at once while _loaded is
            // false.
            _loaded = true;

            // Migration or a new instance id changed the data, so it is written back and the next
            // load starts at version 6.
            if (changed)
            {
                settings.Save();
            }
        }
        else
        {
            // First run gives the instance a fresh id and name. Save then creates settings.json
            // through its File.Move branch.
            settings.InstanceId = Guid.NewGuid();
            settings.InstanceName = "Speaker.bot";
            _loaded = true;
            settings.Save();
        }

        // Subscribing last hooks the instances that binding created and keeps the setup above from
        // raising change events.
        settings.SubscribeToChanges();
        return settings;
    }
    
    /// <summary>
    /// Brings a stored settings document up to the newest layout, one version step at a time.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool MigrateSettings(ref JObject settingsJson)
    {
        // Tells Load that the JSON was altered and must be saved again.
        var changed = false;
        // Created only inside the version 2 step. AddVoice relies on it being set there.
        SpeakerPersistence repository = null;

        // Returns null for a null preset, so the JSON value becomes null. Otherwise it creates a
        // named speaker, attaches the preset and returns that speaker's Id.
        Guid? AddVoice(string speakerName, VoicePreset preset)
        {
            if (preset == null) return null;

            var speaker = repository.AddSpeaker(speakerName);
            repository.AddVoice(speaker, preset);
            return speaker.Id;
        }

        settingsJson.TryGetValue("version", out var version);

        // A version of 0 is removed and re-read as missing, so it takes the same legacy path as a
        // file with no version key.
        if (version != null && version.Value<int>() == 0)
        {
            settingsJson.Remove("version");
            settingsJson.TryGetValue("version", out version);
        }

        // A missing or non-integer version marks the oldest layout. The ignore lists are folded
        // into a profile, and the file becomes version 2.
        if (version == null || version.Type != JTokenType.Integer)
        {
            if (settingsJson.ContainsKey("ignoredVoices") || settingsJson.ContainsKey("ignoredLocales"))
            {
                var profile = new SpeechProfile();
                profile.Id = Guid.NewGuid();
                profile.Name = "Default";

                // The empty-array fallback covers a file that has only one of the two legacy keys.
                foreach (var voice in settingsJson["ignoredVoices"] ?? new JArray())
                {
                    profile.Voices.Add(voice.ToString());
                }

                foreach (var locale in settingsJson["ignoredLocales"] ?? new JArray())
                {
                    profile.Locales.Add(locale.ToString());
                }

                settingsJson["ignoredVoicesProfiles"] = new JArray { JObject.FromObject(profile) };
                settingsJson["ignoredVoicesProfile"] = profile.Id;
                settingsJson.Remove("ignoredVoices");
                settingsJson.Remove("ignoredLocales");
            }

            settingsJson["version"] = 2;
            // Each step re-reads the version token after writing it, so the next check sees the
            // new value and the steps chain in one call. A file at version 2 runs 2→3→4→5→6.
            settingsJson.TryGetValue("version", out version);
            changed = true;
        }

        // Turns each inline voice preset into a speaker in SpeakerPersistence and leaves only its
        // Guid, or null, in the JSON. This expects defaultVoice, highlightVoice,
        // channelPoints.rewards, channelPoints.voice and customCommands.commands to be present,
        // because a missing one throws out of Load.
        if (version.Value<int>() == 2)
        {
            repository = new SpeakerPersistence();
            repository.Load();

            var defaultVoicePreset = settingsJson["defaultVoice"].ToObject<VoicePreset>();
            settingsJson["defaultVoice"] = AddVoice("Default Voice", defaultVoicePreset);

            var highlightVoicePreset = settingsJson["highlightVoice"].ToObject<VoicePreset>();
            settingsJson["highlightVoice"] = AddVoice("Highlight Voice", highlightVoicePreset);

            foreach (var reward in settingsJson["channelPoints"]["rewards"])
            {
                var rewardPreset = reward["voice"].ToObject<VoicePreset>();
                // The speaker is named from the reward's name, for example "Reward: Hydrate" for a
                // reward named Hydrate.
                reward["voice"] = AddVoice(string.Format("Reward: {0}", reward["name"]), rewardPreset);
            }

            var channelPointsToken = settingsJson["channelPoints"];
            var channelPointsPreset = channelPointsToken["voice"].ToObject<VoicePreset>();
            channelPointsToken["voice"] = AddVoice("Channel Points", channelPointsPreset);

            foreach (var command in settingsJson["customCommands"]["commands"])
            {
                var commandPreset = command["voice"].ToObject<VoicePreset>();
                command["voice"] = AddVoice(string.Format("Command: {0}", command["command"]), commandPreset);
            }

            // The repository is written once, after all speakers are added and before the version
            // is raised.
            repository.Save();
            settingsJson["version"] = 3;
            settingsJson.TryGetValue("version", out version);
            changed = true;
        }

        // Moves account tokens out of the settings JSON into TokenStore2, keyed by KnownGuids ids.
        // A key that is missing or not an object is skipped.
        if (version.Value<int>() == 3)
        {
            var tokenStore = TokenStore2.Open();

            var accounts = new Dictionary<Guid, string>
            {
                [KnownGuids.FirstId] = "firstAccount",
                [KnownGuids.SecondId] = "secondAccount",
                [KnownGuids.FourthId] = "fourthAccount",
            };

            foreach (var account in accounts)
            {
                if (!settingsJson.TryGetValue(account.Value, out var accountToken)) continue;
                if (accountToken.Type != JTokenType.Object) continue;

                var auth = (JObject)accountToken;
                var accessToken = auth.Value<string>("accessToken");
                var refreshToken = auth.Value<string>("refreshToken");
                // expiresAt is read as a long and passed to the token store unchanged.
                var expiresAt = auth.Value<long>("expiresAt");
                tokenStore.SaveToken(account.Key, accessToken, refreshToken, expiresAt);
            }

            // Only the access token is carried over for this key. The key itself is removed below
            // whether or not it existed.
            if (settingsJson.TryGetValue("streamlabs", out var streamlabsToken) && streamlabsToken.Type == JTokenType.Object)
            {
                var streamlabsAccessToken = ((JObject)streamlabsToken).Value<string>("accessToken");
                tokenStore.UpdateAccessToken(KnownGuids.ThirdId, streamlabsAccessToken);
                changed = true;
            }

            tokenStore.Dispose();
            settingsJson.Remove("streamlabs");
            settingsJson["version"] = 4;
            settingsJson.TryGetValue("version", out version);
            changed = true;
        }

        if (version.Value<int>() == 4)
        {
            // Adds a new instance id when the key is missing or JTokenChecks.IsNullOrEmpty reports
            // it empty.
            if (!settingsJson.TryGetValue("instanceId", out var instanceId) || JTokenChecks.IsNullOrEmpty(instanceId))
            {
                settingsJson["instanceId"] = Guid.NewGuid();
            }

            settingsJson["version"] = 5;
            settingsJson.TryGetValue("version", out version);
            changed = true;
        }

        // Drops every event string whose type is 7 and decides whether to issue a new instance id.
        // With no events key the id is renewed. With events and eventStrings the list is filtered
        // and the id is renewed. With events but no eventStrings the id is kept.
        if (version.Value<int>() == 5)
        {
            var renewInstanceId = true;

            if (settingsJson.TryGetValue("events", out var eventsToken))
            {
                // The casts here and below throw if events, eventStrings or an entry is not of the
                // expected JSON shape.
                var eventsJson = (JObject)eventsToken;

                if (eventsJson.TryGetValue("eventStrings", out var eventStrings))
                {
                    var kept = new JArray();

                    foreach (var item in (JArray)eventStrings)
                    {
                        var eventString = (JObject)item;
                        if (eventString.Value<int>("type") != 7)
                        {
                            kept.Add(eventString);
                        }
                    }

                    // The filtered array replaces the old one, and the entries keep their original
                    // order.
                    eventsJson["eventStrings"] = kept;
                    changed = true;
                }
                else
                {
                    renewInstanceId = false;
                }
            }

            if (renewInstanceId)
            {
                settingsJson["instanceId"] = Guid.NewGuid();
            }

            settingsJson["version"] = 6;
            settingsJson.TryGetValue("version", out version);
            changed = true;
        }

        return changed;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnChannelPointsChanged(object sender, PropertyChangedEventArgs e)
    {
        // Forwards a nested property change under a dotted name. A channelPoints change to "Voice"
        // is raised as "ChannelPoints.Voice".
        ChangeNotifier.RaisePropertyChanged(this, PropertyChanged, "ChannelPoints." + e.PropertyName);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnRewardsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Collection handlers raise one fixed name for any kind of change, so listeners cannot
        // tell an add from a remove.
        ChangeNotifier.RaisePropertyChanged(this, PropertyChanged, "ChannelPoints.Rewards");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnTextToSpeechChanged(object sender, PropertyChangedEventArgs e)
    {
        ChangeNotifier.RaisePropertyChanged(this, PropertyChanged, "TextToSpeech." + e.PropertyName);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnEventsChanged(object sender, PropertyChangedEventArgs e)
    {
        ChangeNotifier.RaisePropertyChanged(this, PropertyChanged, "Events." + e.PropertyName);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnEventStringsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        ChangeNotifier.RaisePropertyChanged(this, PropertyChanged, "Events.EventStrings");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnSpeakingCommandsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        ChangeNotifier.RaisePropertyChanged(this, PropertyChanged, "SpeakingCommands");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnBadWordsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        ChangeNotifier.RaisePropertyChanged(this, PropertyChanged, "BadWords");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnCustomCommandsChanged(object sender, PropertyChangedEventArgs e)
    {
        ChangeNotifier.RaisePropertyChanged(this, PropertyChanged, "CustomCommands." + e.PropertyName);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnCommandListChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        ChangeNotifier.RaisePropertyChanged(this, PropertyChanged, "CustomCommands.Commands");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnReplacementsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        ChangeNotifier.RaisePropertyChanged(this, PropertyChanged, "Replacements");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnIgnoredVoicesProfilesChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        ChangeNotifier.RaisePropertyChanged(this, PropertyChanged, "IgnoredVoicesProfiles");
    }

    [JsonIgnore]
    private static readonly JsonSerializerSettings Deserialization = new JsonSerializerSettings {
        ContractResolver = new CamelCasePropertyNamesContractResolver(),
        ObjectCreationHandling = ObjectCreationHandling.Replace,
    };
    
    /// <summary>
    /// Used by Load to bind the migrated JObject. Explicit JsonProperty names take precedence over
    /// the camel-case resolver.
    /// </summary>
    [JsonIgnore]
    private static readonly JsonSerializer Serializer = new JsonSerializer
    {
        ContractResolver = new CamelCasePropertyNamesContractResolver(),
        ObjectCreationHandling = ObjectCreationHandling.Replace,
    };
    
    /// <summary>
    /// All three paths are recomputed on each access through FileArchiver.CombineWithOutput, so the
    /// working and backup files sit beside settings.json.
    /// </summary>
    [JsonIgnore]
    private static string DataFile => FileArchiver.CombineWithOutput("settings.json");
    [JsonIgnore]
    private static string WorkingFile => FileArchiver.CombineWithOutput("settings.working.json");
    [JsonIgnore]
    private static string BackupFile => FileArchiver.CombineWithOutput("settings.backup.json");

    private static object _instanceLock = new object();
}
