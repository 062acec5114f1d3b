/*
 * Holds the program's persisted settings as one change-notifying object and loads, migrates and
 * saves it as JSON on disk. Load parses the data file into a JObject and runs Migrate to upgrade
 * older layouts one numbered step at a time. It then deserializes the result, gives it an instance
 * id if it has none, and saves it back when anything changed. Finally it calls
 * SubscribeToChildEvents, so edits inside nested settings objects and collections come out as
 * PropertyChanged on this object. Save writes to a working file under a named mutex and then swaps
 * that file in over the data file, keeping a backup. The static loaded flag makes Save a no-op
 * until a Load has reached its loaded point.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Serilog;
using Serilog.Events;

/// <summary>
/// Most scalar settings are properties over private backing fields that notify through
/// ChangeNotifier. Collections and nested settings objects are public fields marked with
/// JsonProperty, so Json.NET reads and writes both kinds under the given camelCase keys.
/// </summary>
public class AppSettings : INotifyPropertyChanged
{
	private Guid instanceId;

	private bool enabled;

	private bool whisperCommands;

	private bool sayEverything;

	private bool sayUserName;

	private bool silenceCommandOutput;

	private double lastSpokeGraceSeconds;

	private bool sayUsernameLastDifferent;

	private bool swapNameWithNickname;

	private bool allowForced;

	private bool saveAudio;

	private string audioFolder;

	private bool ignoreExclamation;

	private bool ignoreTwitchEmotes;

	private bool ignoreBttvEmotes;

	private bool ignoreFfzEmotes;

	private bool ignore7TvEmotes;

	private bool ignoreCheerEmotes;

	private bool highlightVoiceOverride;

	private bool allowFirstEmote;

	private ProfanityFilterMode urlFilter;

	private bool stickyRandomVoice;

	private ProfanityFilterMode badWordFilter;

	private Guid? defaultVoice;

	private Guid? highlightVoice;

	private Guid? ignoredVoicesProfile;

	/// <summary>
	/// Shared by every instance. Load sets it true before it calls Save, because Save returns
	/// immediately while it is false.
	/// </summary>
	[JsonIgnore]
	private static bool loaded;

	/// <summary>
	/// Built in the static constructor with camelCase property names and
	/// ObjectCreationHandling.Replace.
	/// </summary>
	[JsonIgnore]
	private static readonly JsonSerializerSettings SerializerSettings;

	/// <summary>
	/// Used by Load's ToObject. With Replace, values from JSON replace initialized members instead
	/// of adding to them. For example, the two default speakingCommands entries plus a file list of
	/// ["x"] deserialize to just ["x"], not three entries.
	/// </summary>
	[JsonIgnore]
	private static readonly JsonSerializer Serializer;

	private static object SaveLock;

	public event PropertyChangedEventHandler PropertyChanged;

	/// <summary>
	/// A plain field, not a property, so setting it raises no change notification. Migrate reads
	/// the version from the raw JSON before this object exists, so this initializer only affects
	/// newly created settings.
	/// </summary>
	[JsonProperty("version")]
	public int? Version = 5;

	[JsonProperty("instanceId")]
	public Guid InstanceId
	{
		get
		{
			return instanceId;
		}
		set
		{
			instanceId = value;
		}
	}

	[JsonProperty("instanceName")]
	public string InstanceName { get; set; } = Module.s<string>(-1314164210);

	[JsonProperty("logLevel")]
	public LogEventLevel LogLevel { get; set; } = LogEventLevel.Debug;

	[JsonProperty("updateChannel")]
	public string UpdateChannel { get; set; } = Module.q<string>(-919766692);

	[JsonProperty("enabled")]
	public bool Enabled
	{
		get
		{
			return enabled;
		}
		set
		{
			// The setter passes the backing field by reference, the current PropertyChanged
			// delegate and a property name to ChangeNotifier.SetProperty. Every notifying property
			// below follows this same pattern.
			ChangeNotifier.SetProperty<bool>(this, ref enabled, value, PropertyChanged, Module.p<string>(1595128179));
		}
	}

	[JsonProperty("whisperCommands")]
	public bool WhisperCommands
	{
		get
		{
			return whisperCommands;
		}
		set
		{
			ChangeNotifier.SetProperty<bool>(this, ref whisperCommands, value, PropertyChanged, Module.t<string>(1836863463));
		}
	}

	[JsonProperty("sayEverything")]
	public bool SayEverything
	{
		get
		{
			return sayEverything;
		}
		set
		{
			ChangeNotifier.SetProperty<bool>(this, ref sayEverything, value, PropertyChanged, Module.s<string>(1898208852));
		}
	}

	[JsonProperty("sayUserName")]
	public bool SayUserName
	{
		get
		{
			return sayUserName;
		}
		set
		{
			ChangeNotifier.SetProperty<bool>(this, ref sayUserName, value, PropertyChanged, Module.q<string>(-1165093695));
		}
	}

	/// <summary>
	/// Its backing field is declared further down with a default initializer. Field initializers
	/// all run before the constructor body, so the default is in place when Json.NET or Load uses
	/// the object.
	/// </summary>
	[JsonProperty("userSaidPostfix")]
	public string UserSaidPostfix
	{
		get
		{
			return userSaidPostfix;
		}
		set
		{
			ChangeNotifier.SetProperty<string>(this, ref userSaidPostfix, value, PropertyChanged, Module.r<string>(1369427350));
		}
	}

	[JsonProperty("silenceCommandOutput")]
	public bool SilenceCommandOutput
	{
		get
		{
			return silenceCommandOutput;
		}
		set
		{
			ChangeNotifier.SetProperty<bool>(this, ref silenceCommandOutput, value, PropertyChanged, Module.r<string>(-945349900));
		}
	}

	/// <summary>
	/// A double with no range check here, so negative or very large values from the file or the UI
	/// are stored as given.
	/// </summary>
	[JsonProperty("lastSpokeGraceSeconds")]
	public double LastSpokeGraceSeconds
	{
		get
		{
			return lastSpokeGraceSeconds;
		}
		set
		{
			ChangeNotifier.SetProperty<double>(this, ref lastSpokeGraceSeconds, value, PropertyChanged, Module.t<string>(-1128499807));
		}
	}

	[JsonProperty("sayUsernameLastDifferent")]
	public bool SayUsernameLastDifferent
	{
		get
		{
			return sayUsernameLastDifferent;
		}
		set
		{
			ChangeNotifier.SetProperty<bool>(this, ref sayUsernameLastDifferent, value, PropertyChanged, Module.q<string>(1809386007));
		}
	}

	[JsonProperty("swapNameWithNickname")]
	public bool SwapNameWithNickname
	{
		get
		{
			return swapNameWithNickname;
		}
		set
		{
			ChangeNotifier.SetProperty<bool>(this, ref swapNameWithNickname, value, PropertyChanged, Module.r<string>(-625329779));
		}
	}

	[JsonProperty("allowForced")]
	public bool AllowForced
	{
		get
		{
			return allowForced;
		}
		set
		{
			ChangeNotifier.SetProperty<bool>(this, ref allowForced, value, PropertyChanged, Module.t<string>(592072859));
		}
	}

	[JsonProperty("saveAudio")]
	public bool SaveAudio
	{
		get
		{
			return saveAudio;
		}
		set
		{
			ChangeNotifier.SetProperty<bool>(this, ref saveAudio, value, PropertyChanged, Module.t<string>(-23858074));
		}
	}

	/// <summary>
	/// Defaults to 1f through its field initializer, and the setter does not clamp the value.
	/// </summary>
	[JsonProperty("volume")]
	public float Volume
	{
		get
		{
			return volume;
		}
		set
		{
			ChangeNotifier.SetProperty<float>(this, ref volume, value, PropertyChanged, Module.r<string>(527704639));
		}
	}

	[JsonProperty("audioFolder")]
	public string AudioFolder
	{
		get
		{
			return audioFolder;
		}
		set
		{
			ChangeNotifier.SetProperty<string>(this, ref audioFolder, value, PropertyChanged, Module.t<string>(1501230272));
		}
	}

	[JsonProperty("ignoreExclamation")]
	public bool IgnoreExclamation
	{
		get
		{
			return ignoreExclamation;
		}
		set
		{
			ChangeNotifier.SetProperty<bool>(this, ref ignoreExclamation, value, PropertyChanged, Module.s<string>(1625269358));
		}
	}

	[JsonProperty("ignoreTwitchEmotes")]
	public bool IgnoreTwitchEmotes
	{
		get
		{
			return ignoreTwitchEmotes;
		}
		set
		{
			ChangeNotifier.SetProperty<bool>(this, ref ignoreTwitchEmotes, value, PropertyChanged, Module.p<string>(200921883));
		}
	}

	[JsonProperty("ignoreBttvEmotes")]
	public bool IgnoreBttvEmotes
	{
		get
		{
			return ignoreBttvEmotes;
		}
		set
		{
			ChangeNotifier.SetProperty<bool>(this, ref ignoreBttvEmotes, value, PropertyChanged, Module.p<string>(1749148241));
		}
	}

	[JsonProperty("ignoreFfzEmotes")]
	public bool IgnoreFfzEmotes
	{
		get
		{
			return ignoreFfzEmotes;
		}
		set
		{
			ChangeNotifier.SetProperty<bool>(this, ref ignoreFfzEmotes, value, PropertyChanged, Module.r<string>(-586734968));
		}
	}

	[JsonProperty("ignore7TvEmotes")]
	public bool Ignore7TvEmotes
	{
		get
		{
			return ignore7TvEmotes;
		}
		set
		{
			ChangeNotifier.SetProperty<bool>(this, ref ignore7TvEmotes, value, PropertyChanged, Module.p<string>(-1127780732));
		}
	}

	[JsonProperty("ignoreCheerEmotes")]
	public bool IgnoreCheerEmotes
	{
		get
		{
			return ignoreCheerEmotes;
		}
		set
		{
			ChangeNotifier.SetProperty<bool>(this, ref ignoreCheerEmotes, value, PropertyChanged, Module.q<string>(393611409));
		}
	}

	[JsonProperty("highlightVoiceOverride")]
	public bool HighlightVoiceOverride
	{
		get
		{
			return highlightVoiceOverride;
		}
		set
		{
			ChangeNotifier.SetProperty<bool>(this, ref highlightVoiceOverride, value, PropertyChanged, Module.t<string>(451923988));
		}
	}

	[JsonProperty("allowFirstEmote")]
	public bool AllowFirstEmote
	{
		get
		{
			return allowFirstEmote;
		}
		set
		{
			ChangeNotifier.SetProperty<bool>(this, ref allowFirstEmote, value, PropertyChanged, Module.t<string>(732221730));
		}
	}

	[JsonProperty("notAllowedText")]
	public string NotAllowedText
	{
		get
		{
			return notAllowedText;
		}
		set
		{
			ChangeNotifier.SetProperty<string>(this, ref notAllowedText, value, PropertyChanged, Module.t<string>(927706050));
		}
	}

	[JsonProperty("urlFilter")]
	public ProfanityFilterMode UrlFilter
	{
		get
		{
			return urlFilter;
		}
		set
		{
			ChangeNotifier.SetProperty<ProfanityFilterMode>(this, ref urlFilter, value, PropertyChanged, Module.r<string>(526496703));
		}
	}

	/// <summary>
	/// Defaults to 25, and the setter does not validate the value.
	/// </summary>
	[JsonProperty("maxWords")]
	public int MaxWords
	{
		get
		{
			return maxWords;
		}
		set
		{
			ChangeNotifier.SetProperty<int>(this, ref maxWords, value, PropertyChanged, Module.q<string>(-654603012));
		}
	}

	[JsonProperty("stickyRandomVoice")]
	public bool StickyRandomVoice
	{
		get
		{
			return stickyRandomVoice;
		}
		set
		{
			ChangeNotifier.SetProperty<bool>(this, ref stickyRandomVoice, value, PropertyChanged, Module.r<string>(-1315978696));
		}
	}

	[JsonProperty("badWordFilter")]
	public ProfanityFilterMode BadWordFilter
	{
		get
		{
			return badWordFilter;
		}
		set
		{
			ChangeNotifier.SetProperty<ProfanityFilterMode>(this, ref badWordFilter, value, PropertyChanged, Module.q<string>(1835815784));
		}
	}

	/// <summary>
	/// A flags value. The default ORs five roles together, so any combination, including none, can
	/// be stored.
	/// </summary>
	[JsonProperty("permissions")]
	public ChatterRoles Permissions
	{
		get
		{
			return permissions;
		}
		set
		{
			ChangeNotifier.SetProperty<ChatterRoles>(this, ref permissions, value, PropertyChanged, Module.s<string>(1037220133));
		}
	}

	[JsonProperty("defaultVoice")]
	public Guid? DefaultVoice
	{
		get
		{
			return defaultVoice;
		}
		set
		{
			ChangeNotifier.SetProperty<Guid?>(this, ref defaultVoice, value, PropertyChanged, Module.q<string>(1127928485));
		}
	}

	[JsonProperty("highlightVoice")]
	public Guid? HighlightVoice
	{
		get
		{
			return highlightVoice;
		}
		set
		{
			ChangeNotifier.SetProperty<Guid?>(this, ref highlightVoice, value, PropertyChanged, Module.q<string>(-532886231));
		}
	}

	[JsonProperty("stopAndSkipOnMessageDeleted")]
	public bool StopAndSkipOnMessageDeleted
	{
		get
		{
			return stopAndSkipOnMessageDeleted;
		}
		set
		{
			ChangeNotifier.SetProperty<bool>(this, ref stopAndSkipOnMessageDeleted, value, PropertyChanged, Module.t<string>(-1004900171));
		}
	}

	[JsonProperty("stopAndSkipOnTimeout")]
	public bool StopAndSkipOnTimeout
	{
		get
		{
			return stopAndSkipOnTimeout;
		}
		set
		{
			ChangeNotifier.SetProperty<bool>(this, ref stopAndSkipOnTimeout, value, PropertyChanged, Module.q<string>(1618869376));
		}
	}

	[JsonProperty("stopAndSkipOnBan")]
	public bool StopAndSkipOnBan
	{
		get
		{
			return stopAndSkipOnBan;
		}
		set
		{
			ChangeNotifier.SetProperty<bool>(this, ref stopAndSkipOnBan, value, PropertyChanged, Module.p<string>(-1452691659));
		}
	}

	[JsonProperty("ignoredVoicesProfile")]
	public Guid? IgnoredVoicesProfile
	{
		get
		{
			return ignoredVoicesProfile;
		}
		set
		{
			ChangeNotifier.SetProperty<Guid?>(this, ref ignoredVoicesProfile, value, PropertyChanged, Module.q<string>(-1444132099));
		}
	}

	/// <summary>
	/// A public field, so replacing the whole collection raises nothing. Handlers from
	/// SubscribeToChildEvents stay attached to the old instance, and only in-place edits after
	/// subscription raise notifications.
	/// </summary>
	[JsonProperty("speakingCommands")]
	public ObservableCollection<string> speakingCommands = new ObservableCollection<string>
	{
		Module.q<string>(-1894194719),
		Module.r<string>(-2132328396)
	};

	[JsonProperty("ignorePrefixes")]
	public ObservableCollection<string> ignorePrefixes = new ObservableCollection<string>
	{
		Module.t<string>(-1092306096)
	};

	/// <summary>
	/// A plain field that raises no notification when set in code.
	/// </summary>
	[JsonProperty("speakingEnabled")]
	public bool speakingEnabled = true;

	private string userSaidPostfix = Module.t<string>(-348127036);

	private float volume = 1f;

	[JsonProperty("allowedEmotes")]
	public ObservableCollection<string> allowedEmotes = new ObservableCollection<string>();

	private string notAllowedText = Module.r<string>(1719926920);

	private int maxWords = 25;

	[JsonProperty("badWords")]
	public ObservableCollection<string> badWords = new ObservableCollection<string>();

	/// <summary>
	/// Default permission set, combining Broadcaster, Moderator, Subscriber, Vip and Regular.
	/// </summary>
	private ChatterRoles permissions = ChatterRoles.Broadcaster | ChatterRoles.Moderator | ChatterRoles.Subscriber | ChatterRoles.Vip | ChatterRoles.Regular;

	private bool stopAndSkipOnMessageDeleted = true;

	private bool stopAndSkipOnTimeout = true;

	private bool stopAndSkipOnBan = true;

	/// <summary>
	/// Nested settings objects. On Load, Replace creation handling builds fresh instances from the
	/// JSON, and SubscribeToChildEvents then hooks the instances that deserialization produced.
	/// </summary>
	[JsonProperty("events")]
	public AlertSettings events = new AlertSettings();

	[JsonProperty("channelPoints")]
	public ChannelPointSettings channelPoints = new ChannelPointSettings();

	[JsonProperty("customCommands")]
	public ObservableModel customCommands = new ObservableModel();

	[JsonProperty("ignoredVoicesProfiles")]
	public ObservableCollection<VoiceProfile> ignoredVoicesProfiles = new ObservableCollection<VoiceProfile>();

	[JsonProperty("textToSpeech")]
	public TextToSpeechSettings textToSpeech = new TextToSpeechSettings();

	[JsonProperty("replacements")]
	public ObservableCollection<FilterRule> replacements = new ObservableCollection<FilterRule>();

	[JsonProperty("streamlabs")]
	public StreamlabsSettings streamlabs = new StreamlabsSettings();

	[JsonProperty("streamElements")]
	public StreamElementsSettings streamElements = new StreamElementsSettings();

	[JsonProperty("websockets")]
	public WebSocketSettings websockets = new WebSocketSettings();

	/// <summary>
	/// The data, working and backup paths are each resolved through
	/// ArchiveBuilder.ResolveSourcePath again on every access, not cached.
	/// </summary>
	[JsonIgnore]
	private static string DataFile
	{
		get
		{
			return ArchiveBuilder.ResolveSourcePath(Module.q<string>(-144112329));
		}
	}

	[JsonIgnore]
	private static string WorkingFile
	{
		get
		{
			return ArchiveBuilder.ResolveSourcePath(Module.t<string>(-2039221729));
		}
	}

	[JsonIgnore]
	private static string BackupFile
	{
		get
		{
			return ArchiveBuilder.ResolveSourcePath(Module.r<string>(-1208309625));
		}
	}

	/// <summary>
	/// Runs once before first use. It resets loaded and builds the static serializer settings and
	/// serializer.
	/// </summary>
	static AppSettings()
	{
		loaded = false;
		JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings();
		jsonSerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
		jsonSerializerSettings.ObjectCreationHandling = ObjectCreationHandling.Replace;
		SerializerSettings = jsonSerializerSettings;
		JsonSerializer jsonSerializer = new JsonSerializer();
		jsonSerializer.ContractResolver = new CamelCasePropertyNamesContractResolver();
		jsonSerializer.ObjectCreationHandling = ObjectCreationHandling.Replace;
		Serializer = jsonSerializer;
		SaveLock = new object();
	}

	/// <summary>
	/// Load uses it when no data file exists, and the new object then keeps all the field
	/// initializer defaults.
	/// </summary>
	public AppSettings()
	{
	}

	/// <summary>
	/// Must run after the nested objects are final, which Load does as its last step. Each call
	/// adds handlers again with +=, so a second call would raise every bubbled notification twice.
	/// It also dereferences the Rewards, EventStrings and Commands members, so those must be
	/// non-null.
	/// </summary>
	internal void SubscribeToChildEvents()
	{
		channelPoints.PropertyChanged += OnChannelPointsPropertyChanged;
		channelPoints.Rewards.CollectionChanged += OnRewardsChanged;
		textToSpeech.PropertyChanged += OnTextToSpeechPropertyChanged;
		events.PropertyChanged += OnEventsPropertyChanged;
		events.EventStrings.CollectionChanged += OnEventStringsChanged;
		speakingCommands.CollectionChanged += OnSpeakingCommandsChanged;
		badWords.CollectionChanged += OnBadWordsChanged;
		customCommands.PropertyChanged += OnCustomCommandsPropertyChanged;
		customCommands.Commands.CollectionChanged += OnCommandsChanged;
		replacements.CollectionChanged += OnReplacementsChanged;
		ignoredVoicesProfiles.CollectionChanged += OnIgnoredVoicesProfilesChanged;
		// Writes each changed property name to the console, or an empty line when the name is
		// null.
		PropertyChanged += delegate(object _, PropertyChangedEventArgs __)
		{
			Console.WriteLine(__.PropertyName ?? "");
		};
	}

	/// <summary>
	/// Nested property changes are re-raised on this object with a fixed prefix joined to the
	/// child's property name, so listeners can tell which section changed. The collection handlers
	/// below raise one fixed name and drop the details of the change.
	/// </summary>
	private void OnChannelPointsPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		ChangeNotifier.RaisePropertyChanged(this, PropertyChanged, Module.s<string>(-1686088663) + e.PropertyName);
	}

	private void OnRewardsChanged(object sender, NotifyCollectionChangedEventArgs e)
	{
		ChangeNotifier.RaisePropertyChanged(this, PropertyChanged, Module.q<string>(862477920));
	}

	private void OnTextToSpeechPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		ChangeNotifier.RaisePropertyChanged(this, PropertyChanged, Module.r<string>(-1713644144) + e.PropertyName);
	}

	private void OnEventsPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		ChangeNotifier.RaisePropertyChanged(this, PropertyChanged, Module.p<string>(1444684419) + e.PropertyName);
	}

	private void OnEventStringsChanged(object sender, NotifyCollectionChangedEventArgs e)
	{
		ChangeNotifier.RaisePropertyChanged(this, PropertyChanged, Module.t<string>(1300560946));
	}

	private void OnSpeakingCommandsChanged(object sender, NotifyCollectionChangedEventArgs e)
	{
		ChangeNotifier.RaisePropertyChanged(this, PropertyChanged, Module.p<string>(-2081970718));
	}

	private void OnBadWordsChanged(object sender, NotifyCollectionChangedEventArgs e)
	{
		ChangeNotifier.RaisePropertyChanged(this, PropertyChanged, Module.t<string>(-1133684813));
	}

	private void OnCustomCommandsPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		ChangeNotifier.RaisePropertyChanged(this, PropertyChanged, Module.t<string>(727036724) + e.PropertyName);
	}

	private void OnCommandsChanged(object sender, NotifyCollectionChangedEventArgs e)
	{
		ChangeNotifier.RaisePropertyChanged(this, PropertyChanged, Module.p<string>(689666761));
	}

	private void OnReplacementsChanged(object sender, NotifyCollectionChangedEventArgs e)
	{
		ChangeNotifier.RaisePropertyChanged(this, PropertyChanged, Module.p<string>(664770220));
	}

	private void OnIgnoredVoicesProfilesChanged(object sender, NotifyCollectionChangedEventArgs e)
	{
		ChangeNotifier.RaisePropertyChanged(this, PropertyChanged, Module.t<string>(-54900556));
	}

	/// <summary>
	/// Writes the current state to disk without replacing the data file until the new content is
	/// fully written.
	/// </summary>
	public void Save()
	{
		// Before a Load has marked settings as loaded, a save would overwrite the file with
		// defaults, so it is skipped.
		if (!loaded)
		{
			return;
		}
		Stopwatch stopwatch = Stopwatch.StartNew();
		// A named mutex is visible across processes, so any process that derives the same name
		// from the same data path waits here instead of writing at the same time.
		using (Mutex mutex = new Mutex(false, DataFile.Replace(Module.q<string>(1938900805), "")))
		{
			bool acquired = false;
			try
			{
				// WaitOne has no timeout, so this blocks until the mutex is free.
				acquired = mutex.WaitOne();
				// Writes the full JSON to the working file first, truncating it, so a failure
				// during serialization leaves the data file as it was.
				using (StreamWriter streamWriter = new StreamWriter(WorkingFile, false))
				{
					JsonTypeRegistry.Serializer.Serialize(streamWriter, this);
					streamWriter.Flush();
				}
				// File.Replace needs an existing destination and moves the previous data file to
				// the backup path. On the very first save there is nothing to replace, so the
				// working file is moved into place instead.
				if (File.Exists(DataFile))
				{
					File.Replace(WorkingFile, DataFile, BackupFile);
				}
				else
				{
					File.Move(WorkingFile, DataFile);
				}
			}
			catch (Exception ex)
			{
				Log.Error(Module.q<string>(1883459286) + ex.Message);
			}
			finally
			{
				// ReleaseMutex throws if the calling thread does not own the mutex, so it is
				// released only after a successful WaitOne.
				if (acquired)
				{
					mutex.ReleaseMutex();
				}
			}
		}
		stopwatch.Stop();
		// Logs how long the whole save took in milliseconds, including time spent waiting for the
		// mutex.
		Log.Debug(string.Format(Module.p<string>(1418627674), stopwatch.Elapsed.TotalMilliseconds));
	}

	/// <summary>
	/// Returns the settings to use for this run, creating and saving defaults when no file exists.
	/// It leaves the static loaded flag set to true on both paths.
	/// </summary>
	public static AppSettings Load()
	{
		JObject json = null;
		bool changed = false;
		AppSettings settings = new AppSettings();
		// A working file left on disk means an earlier save did not finish its swap. It is only
		// reported; its content is not read.
		if (File.Exists(WorkingFile))
		{
			Log.Error(Module.p<string>(1693649829));
		}
		if (File.Exists(DataFile))
		{
			// Malformed JSON makes Parse throw, and the exception propagates out of Load.
			json = JObject.Parse(File.ReadAllText(DataFile));
			// Migrate rewrites the raw JSON before typed deserialization, so older layouts map
			// onto the current members.
			changed = Migrate(ref json);
			settings = json.ToObject<AppSettings>(Serializer);
			// An empty id is replaced with a new one and a save is forced, so later runs keep the
			// same id.
			if (settings.InstanceId == Guid.Empty)
			{
				settings.InstanceId = Guid.NewGuid();
				changed = true;
			}
			if (settings == null)
			{
				throw new ArgumentNullException(Module.s<string>(1083176947));
			}
			// Must be set before the Save below, otherwise that Save would return without writing.
			loaded = true;
			if (changed)
			{
				settings.Save();
			}
		}
		else
		{
			// Fresh defaults get a new instance id and name. This Save then creates the file
			// through the Move branch.
			settings.InstanceId = Guid.NewGuid();
			settings.InstanceName = Module.r<string>(-747269407);
			loaded = true;
			settings.Save();
		}
		settings.SubscribeToChildEvents();
		return settings;
	}

	/// <summary>
	/// Upgrades the JObject in place through consecutive version steps. Each block checks for one
	/// version, rewrites the layout, writes the next step number and re-reads version, so later
	/// blocks run in turn. For example, a file at version 3 passes through the 3, 4 and 5 blocks in
	/// one call. Returns true if any step ran.
	/// </summary>
	private static bool Migrate(ref JObject json)
	{
		bool changed = false;
		// Stays null until the version 2 step creates and loads it. CreateVoiceProfile is called
		// only inside that step.
		ProfileStore profileStore = null;

		// Returns null for a missing voice, so the target key is set to null. Otherwise it creates
		// a named profile in profileStore, adds the voice to it and returns the profile's id.
		Guid? CreateVoiceProfile(string name, PlaybackSettings voice)
		{
			if (voice == null)
			{
				return null;
			}
			SpeechProfile profile = profileStore.CreateProfile(name);
			profileStore.AddVoiceToProfile(profile, voice);
			return profile.Id;
		}

		JToken version;
		json.TryGetValue(Module.s<string>(-238503203), out version);
		if (version != null && version.Value<int>() == 0)
		{
			json[Module.r<string>(-2048824400)] = 7;
			json.TryGetValue(Module.t<string>(1904602394), out version);
		}
		while (version != null && version.Type != JTokenType.Integer)
		{
			json[Module.r<string>(-2048824400)] = 7;
			json.TryGetValue(Module.t<string>(1904602394), out version);
		}

		// No version means the oldest layout. If either of two keys is present, the arrays of
		// voice names and ids are copied into one new VoiceProfile. That profile is stored as a
		// single-element array, its id is stored under another key, and the old keys are removed
		// before the step is stamped 2.
		if (version == null)
		{
			if (json.ContainsKey(Module.s<string>(980439937)) || json.ContainsKey(Module.p<string>(546088535)))
			{
				VoiceProfile profile = new VoiceProfile();
				profile.Id = Guid.NewGuid();
				profile.Name = Module.t<string>(-1915096837);
				foreach (JToken voiceName in json[Module.r<string>(-397522068)])
				{
					profile.VoiceNames.Add(voiceName.ToString());
				}
				foreach (JToken voiceId in json[Module.t<string>(1805820981)])
				{
					profile.VoiceIds.Add(voiceId.ToString());
				}
				json[Module.q<string>(-818747243)] = new JArray
				{
					JObject.FromObject(profile)
				};
				json[Module.t<string>(601381100)] = profile.Id;
				json.Remove(Module.s<string>(980439937));
				json.Remove(Module.s<string>(-1737457168));
			}
			json[Module.r<string>(-2048824400)] = 2;
			json.TryGetValue(Module.p<string>(-159763988), out version);
			changed = true;
		}

		// Voice settings stored inline are turned into profiles in ProfileStore and replaced by
		// profile ids, or by null where a voice was missing. The store is loaded first so new
		// profiles are added to the existing ones. It is saved once after all conversions.
		if (version.Value<int>() == 2)
		{
			profileStore = new ProfileStore();
			profileStore.Load();
			PlaybackSettings firstVoice = json[Module.q<string>(-1574278044)].ToObject<PlaybackSettings>();
			json[Module.r<string>(574552159)] = CreateVoiceProfile(Module.t<string>(-934579996), firstVoice);
			PlaybackSettings secondVoice = json[Module.p<string>(2144107975)].ToObject<PlaybackSettings>();
			json[Module.p<string>(2144107975)] = CreateVoiceProfile(Module.t<string>(2017854536), secondVoice);
			foreach (JToken item in json[Module.t<string>(42841604)][Module.r<string>(1139362946)])
			{
				PlaybackSettings itemVoice = item[Module.p<string>(-1683093805)].ToObject<PlaybackSettings>();
				// Each item's profile name is built with string.Format from a fixed pattern and a
				// field of the same item, so profiles created from list entries get distinct
				// names.
				item[Module.t<string>(-640314263)] = CreateVoiceProfile(string.Format(Module.s<string>(870804226), item[Module.t<string>(-848727321)]), itemVoice);
			}
			JToken section = json[Module.r<string>(1024330744)];
			PlaybackSettings sectionVoice = section[Module.s<string>(193140940)].ToObject<PlaybackSettings>();
			section[Module.r<string>(-1543489881)] = CreateVoiceProfile(Module.r<string>(341182305), sectionVoice);
			foreach (JToken entry in json[Module.r<string>(-340599019)][Module.s<string>(-2010396662)])
			{
				PlaybackSettings entryVoice = entry[Module.q<string>(-1750288804)].ToObject<PlaybackSettings>();
				entry[Module.s<string>(193140940)] = CreateVoiceProfile(string.Format(Module.r<string>(1953296774), entry[Module.r<string>(1050159460)]), entryVoice);
			}
			profileStore.Save();
			json[Module.r<string>(-2048824400)] = 3;
			json.TryGetValue(Module.p<string>(-159763988), out version);
			changed = true;
		}

		// Account token objects move out of the JSON into the TokenStore, keyed by well-known ids.
		// An entry is copied only when it is present and is a JSON object. A service access token
		// is handled the same way, and the store is disposed before the old key is removed.
		if (version.Value<int>() == 3)
		{
			TokenStore tokenStore = TokenStore.OpenStore();
			Dictionary<Guid, string> accounts = new Dictionary<Guid, string>
			{
				[WellKnownIds.ClientId] = Module.s<string>(1360715575),
				[WellKnownIds.UserId] = Module.p<string>(146583675),
				[WellKnownIds.ProfileId] = Module.q<string>(1059874536)
			};
			foreach (KeyValuePair<Guid, string> account in accounts)
			{
				JToken accountToken;
				if (json.TryGetValue(account.Value, out accountToken) && accountToken.Type == JTokenType.Object)
				{
					JObject accountObject = (JObject)accountToken;
					string first = accountObject.Value<string>(Module.r<string>(-618878058));
					string second = accountObject.Value<string>(Module.s<string>(1468051719));
					long expires = accountObject.Value<long>(Module.q<string>(-1016143859));
					tokenStore.Save(account.Key, first, second, expires);
				}
			}
			JToken service;
			if (json.TryGetValue(Module.q<string>(-723460239), out service) && service.Type == JTokenType.Object)
			{
				string accessToken = ((JObject)service).Value<string>(Module.t<string>(-445869196));
				tokenStore.UpdateAccessToken(WellKnownIds.ServiceId, accessToken);
			}
			tokenStore.Dispose();
			json.Remove(Module.s<string>(1904294996));
			json[Module.p<string>(-159763988)] = 4;
			json.TryGetValue(Module.q<string>(-354924653), out version);
			changed = true;
		}

		// Makes sure an instance id key exists and is not null or empty, generating a new Guid if
		// it is, then stamps 5.
		if (version.Value<int>() == 4)
		{
			JToken instance;
			if (!json.TryGetValue(Module.s<string>(617239), out instance))
			{
				json[Module.t<string>(-1397433320)] = Guid.NewGuid();
			}
			else if (ChatFilters.IsNullOrEmpty(instance))
			{
				json[Module.p<string>(1918878902)] = Guid.NewGuid();
			}
			json[Module.p<string>(-159763988)] = 5;
			json.TryGetValue(Module.p<string>(-159763988), out version);
			changed = true;
		}

		// If a container key exists, its list is rebuilt, keeping only items whose numeric field
		// is not 7. The casts expect an object and an array of objects and throw on any other
		// shape. Without the container, an id key is set to a new Guid instead. The step is then
		// stamped 6.
		if (version.Value<int>() == 5)
		{
			JToken container;
			if (json.TryGetValue(Module.p<string>(1829638884), out container))
			{
				JObject containerObject = (JObject)container;
				JToken list;
				if (containerObject.TryGetValue(Module.r<string>(1091900542), out list))
				{
					JArray kept = new JArray();
					foreach (JToken item in (JArray)list)
					{
						JObject itemObject = (JObject)item;
						if (itemObject.Value<int>(Module.t<string>(949417773)) != 7)
						{
							kept.Add(itemObject);
						}
					}
					containerObject[Module.p<string>(-1976583534)] = kept;
				}
			}
			else
			{
				json[Module.t<string>(-1397433320)] = Guid.NewGuid();
			}
			json[Module.q<string>(-354924653)] = 6;
			json.TryGetValue(Module.s<string>(-238503203), out version);
			changed = true;
		}

		// True when any step rewrote the JSON, which makes Load save the migrated result back to
		// disk.
		return changed;
	}
}
