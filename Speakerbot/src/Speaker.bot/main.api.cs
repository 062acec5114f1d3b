/*
 * Keeps an in-memory list of named audio profiles, each holding speech presets and an optional
 * audio device, and stores them on disk as a JSON catalog. Callers must run Load first, because
 * Save does nothing until Load has finished. Edits look profiles up by id under one static lock,
 * and of these methods only AddProfile saves afterwards, so other edits reach disk at the next
 * Save. Save writes a temporary file and then swaps it into place under a named mutex, keeping the
 * previous file as a backup.
 */
#pragma warning disable CS0169

#pragma warning disable CS0108

#pragma warning disable CS1591

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Serilog;

public class VoiceCatalog
{
	/// <summary>
	/// Catalog version read by Load and written back by Save.
	/// </summary>
	private int _version;

	public event EventHandler<AudioSource> AliasAdded;

	public event EventHandler<AudioSource> AliasRemoved;

	/// <summary>
	/// Static, so every instance locks on the same object.
	/// </summary>
	private static readonly object _lock = new object();

	/// <summary>
	/// Static gate set by Load; until then Save returns early, so an unloaded, empty list cannot
	/// overwrite the file.
	/// </summary>
	[JsonIgnore]
	private static bool _loaded = false;

	[JsonIgnore]
	private static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings
	{
		ContractResolver = new CamelCasePropertyNamesContractResolver(),
		ObjectCreationHandling = ObjectCreationHandling.Replace
	};

	[JsonIgnore]
	private static readonly JsonSerializer Serializer = new JsonSerializer
	{
		ContractResolver = new CamelCasePropertyNamesContractResolver(),
		ObjectCreationHandling = ObjectCreationHandling.Replace
	};

	private readonly List<AudioSource> VoiceAliasDatas = new List<AudioSource>();

	/// <summary>
	/// Returns a copy of the list, so callers can enumerate it while others edit; the profile
	/// objects themselves are shared.
	/// </summary>
	public List<AudioSource> AllAliases => VoiceAliasDatas.ToList();

	#region API

	/// <summary>
	///     Creates a new profile. The name is made unique before the profile is added.
	/// </summary>
	public AudioSource AddProfile(string name)
	{
		AudioSource result = null;
		// The name is made unique and the profile inserted under one lock, so two concurrent adds
		// cannot both claim the same name.
		lock (_lock)
		{
			string normalizedName = NormalizeName(name);
			var profile = new AudioSource
			{
				Id = Guid.NewGuid(),
				Name = normalizedName,
			};
			profile.SaveVoices();
			VoiceAliasDatas.Add(profile);
			Save();
			// Handlers run while the lock is still held.
			AliasAdded?.Invoke(this, profile);
			result = profile;
		}
		return result;
	}

	/// <summary>
	///     Returns true when a profile with the given name exists (case-insensitive).
	/// </summary>
	public bool HasProfileNamed(string name)
	{
		// Ordinal case-insensitive, so "bob" collides with "Bob".
		return AllAliases.Any((AudioSource x) => string.Equals(name, x.Name, StringComparison.OrdinalIgnoreCase));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public string NormalizeName(string name)
	{
		// The suffix is always appended to the original name: if "Bob" and "Bob-1" exist, the loop
		// tries "Bob-1" and returns "Bob-2". A null name starts as "" and becomes "-1" if "" is
		// taken.
		string normalizedName = name ?? "";
		int n = 1;
		while (HasProfileNamed(normalizedName))
		{
			normalizedName = string.Format("{0}-{1}", name, n);
			n++;
		}
		return normalizedName;
	}

	public void RenameProfile(AudioSource profile, string name)
	{
		// Unlike AddProfile, the name is stored as given and nothing is saved here.
		if (profile == null || string.IsNullOrEmpty(name))
		{
			return;
		}
		RenameProfileById(profile.Id, name);
	}

	public void RenameProfileById(Guid? id, string name)
	{
		// A null or empty id means no target; every ById method below starts with this guard.
		if (!id.HasValue || id == Guid.Empty)
		{
			return;
		}
		lock (_lock)
		{
			AudioSource profile = VoiceAliasDatas.FirstOrDefault((AudioSource b) => b.Id == id);
			if (profile != null)
			{
				profile.Name = name;
			}
		}
	}

	public void RemoveProfile(AudioSource profile)
	{
		RemoveProfileById(profile.Id);
	}

	public void RemoveProfileById(Guid? id)
	{
		if (!id.HasValue || id == Guid.Empty)
		{
			return;
		}
		lock (_lock)
		{
			AudioSource profile = VoiceAliasDatas.FirstOrDefault((AudioSource b) => b.Id == id);
			if (profile != null)
			{
				VoiceAliasDatas.Remove(profile);
				// Raised only when a profile was actually removed, and while the lock is held.
				AliasRemoved?.Invoke(this, profile);
			}
		}
	}

	public AudioSource FindProfileByName(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}
		lock (_lock)
		{
			return VoiceAliasDatas.FirstOrDefault((AudioSource b) => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase));
		}
	}

	public AudioSource FindProfile(Guid? id, params Guid?[] fallbackIds)
	{
		// Returns null early only when there is no usable primary id and no fallbacks; otherwise
		// fallbacks are tried in order, so FindProfile(missing, a, b) returns a's profile if
		// present, else b's.
		if ((!id.HasValue || id == Guid.Empty) && fallbackIds.Length == 0)
		{
			return null;
		}
		lock (_lock)
		{
			AudioSource profile = VoiceAliasDatas.FirstOrDefault((AudioSource b) => b.Id == id);
			if (profile != null)
			{
				return profile;
			}
			foreach (Guid? fallbackId in fallbackIds)
			{
				AudioSource fallback = VoiceAliasDatas.FirstOrDefault((AudioSource b) => b.Id == fallbackId);
				if (fallback != null)
				{
					return fallback;
				}
			}
		}
		return null;
	}

	public void SetProfileName(AudioSource profile, string name)
	{
		if (profile == null)
		{
			return;
		}
		SetProfileNameById(profile.Id, name);
	}

	public void SetProfileNameById(Guid? id, string name)
	{
		if (!id.HasValue || id == Guid.Empty)
		{
			return;
		}
		lock (_lock)
		{
			AudioSource profile = VoiceAliasDatas.FirstOrDefault((AudioSource b) => b.Id == id);
			if (profile != null)
			{
				profile.Name = name;
			}
		}
	}

	public void AddVoice(AudioSource profile, SpeechPreset voice)
	{
		AddVoiceToProfile(profile.Id, voice);
	}

	public void AddVoiceToProfile(Guid? id, SpeechPreset voice)
	{
		if (!id.HasValue || id == Guid.Empty)
		{
			return;
		}
		lock (_lock)
		{
			AudioSource profile = VoiceAliasDatas.FirstOrDefault((AudioSource b) => b.Id == id);
			// Does nothing when no profile has this id.
			profile?.Voices.Add(voice);
		}
	}

	public void SetProfileAudioDevice(AudioSource profile, Guid? deviceId)
	{
		if (profile == null)
		{
			return;
		}
		SetProfileAudioDeviceById(profile.Id, deviceId);
	}

	public void SetProfileAudioDeviceById(Guid? id, Guid? deviceId)
	{
		if (!id.HasValue || id == Guid.Empty)
		{
			return;
		}
		lock (_lock)
		{
			AudioSource profile = VoiceAliasDatas.FirstOrDefault((AudioSource b) => b.Id == id);
			if (profile != null)
			{
				profile.AudioDevice = deviceId;
			}
		}
	}

	public void RemoveVoice(AudioSource profile, SpeechPreset voice)
	{
		if (profile == null || SpeechPreset.IsEqualTo(voice, null))
		{
			return;
		}
		RemoveVoiceFromProfile(profile.Id, voice);
	}

	public void RemoveVoiceFromProfile(Guid? id, SpeechPreset voice)
	{
		if (!id.HasValue || id == Guid.Empty)
		{
			return;
		}
		lock (_lock)
		{
			AudioSource profile = VoiceAliasDatas.FirstOrDefault((AudioSource b) => b.Id == id);
			profile?.Voices.Remove(voice);
		}
	}

	public void ClearVoices(AudioSource profile)
	{
		if (profile == null)
		{
			return;
		}
		ClearVoicesById(profile.Id);
	}

	public void ClearVoicesById(Guid? id)
	{
		if (!id.HasValue || id == Guid.Empty)
		{
			return;
		}
		lock (_lock)
		{
			AudioSource profile = VoiceAliasDatas.FirstOrDefault((AudioSource b) => b.Id == id);
			profile?.Voices.Clear();
		}
	}

	public SpeechPreset FindVoice(Guid? id, params Guid?[] fallbackIds)
	{
		// Unlike FindProfile, a missing primary id returns null without trying the fallbacks.
		if (!id.HasValue || id == Guid.Empty)
		{
			return null;
		}
		lock (_lock)
		{
			AudioSource profile = VoiceAliasDatas.FirstOrDefault((AudioSource b) => b.Id == id);
			if (profile != null)
			{
				// The profile itself chooses which of its presets to return.
				return profile.PickVoice();
			}
			foreach (Guid? fallbackId in fallbackIds)
			{
				AudioSource fallback = VoiceAliasDatas.FirstOrDefault((AudioSource b) => b.Id == fallbackId);
				if (fallback != null)
				{
					return fallback.PickVoice();
				}
			}
		}
		return null;
	}
	#endregion

	#region Load and Save data

	private static string FilePath {
		[MethodImpl(MethodImplOptions.NoInlining)]
		get => FileArchiver.ToBackupPath("aliases.json");
	}

	/// <summary>
	/// Save writes here before the swap, so a leftover file on Load means a save stopped before the
	/// swap.
	/// </summary>
	private static string TempFilePath {
		[MethodImpl(MethodImplOptions.NoInlining)]
		get => FileArchiver.ToBackupPath("friends.json");
	}

	private static string BackupFilePath {
		[MethodImpl(MethodImplOptions.NoInlining)]
		get => FileArchiver.ToBackupPath("aliases.json.bak");
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Load()
	{
		if (File.Exists(TempFilePath))
		{
			Log.Error("A temporary aliases file was found on load.");
		}
		// With no catalog yet, Save writes an empty one so the file exists from then on.
		if (!File.Exists(FilePath))
		{
			_loaded = true;
			Save();
			return;
		}
		TextReader reader = null;
		bool needsSave = false;
		JObject content;
		try
		{
			reader = new StreamReader(FilePath);
			JToken token = JToken.ReadFrom(new JsonTextReader(reader));
			// A bare array is wrapped into a version 2 object and marked for rewriting in the
			// object format.
			if (token.Type == JTokenType.Array)
			{
				// Older files hold only the list of aliases
				JArray aliases = (JArray)token;
				content = new JObject();
				content["version"] = 2;
				content["aliases"] = aliases;
				needsSave = true;
			}
			else
			{
				content = (JObject)token;
			}
		}
		finally
		{
			// The reader is closed before any Save, so the file is not held open while it is
			// replaced.
			reader?.Close();
		}
		CatalogFile catalogFile = ((JToken)content).ToObject<CatalogFile>(JsonConfig.LoadSerializer);
		// A null result becomes an empty catalog, which is then saved.
		if (catalogFile == null)
		{
			catalogFile = new CatalogFile();
			needsSave = true;
		}
		lock (_lock)
		{
			_version = catalogFile.Version;
			// Clearing first makes Load replace, not append to, the current profiles.
			VoiceAliasDatas.Clear();
			foreach (AudioSource item in catalogFile.Profiles)
			{
				VoiceAliasDatas.Add(item);
			}
		}
		// Set only after the list is filled, so a Save can no longer write an unloaded catalog.
		_loaded = true;
		if (needsSave)
		{
			Save();
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Save()
	{
		if (!_loaded)
		{
			return;
		}
		Stopwatch stopwatch = Stopwatch.StartNew();
		// Backslashes are removed because Windows treats them in mutex names as namespace
		// separators; the name links every process that saves this path.
		using (Mutex mutex = new Mutex(false, FilePath.Replace("\\", "")))
		{
			bool acquired = false;
			try
			{
				acquired = mutex.WaitOne();
				// The list is copied, so the catalog serializes a snapshot of the profiles.
				CatalogFile catalogFile = new CatalogFile
				{
					Version = _version,
					Profiles = new List<AudioSource>(VoiceAliasDatas)
				};
				using (StreamWriter writer = new StreamWriter(TempFilePath, false))
				{
					JsonConfig.SaveSerializer.Serialize(writer, catalogFile);
					writer.Flush();
				}
				if (File.Exists(FilePath))
				{
					// File.Replace needs an existing destination and moves the old file to the
					// backup path; on first save a plain move is used.
					File.Replace(TempFilePath, FilePath, BackupFilePath);
				}
				else
				{
					File.Move(TempFilePath, FilePath);
				}
			}
			catch (Exception ex)
			{
				// Failures are logged and swallowed, so callers are not told that the save failed.
				Log.Error("Saving aliases.json raised exception: " + ex.Message);
			}
			finally
			{
				// Releasing a mutex that was never acquired would throw, so release only after a
				// successful wait.
				if (acquired)
				{
					mutex.ReleaseMutex();
				}
			}
		}
		stopwatch.Stop();
		Log.Debug(string.Format("Saved {0}ms", stopwatch.Elapsed.TotalMilliseconds));
	}
	#endregion

	/// <summary>
	/// On-disk shape: "version", the save time under "t", and the profiles under "aliases".
	/// </summary>
	internal class CatalogFile
	{
		[JsonProperty("version")]
		public int Version
		{
			get => _version;
			set => _version = value;
		}

		[JsonProperty("t")]
		public DateTime SavedAt
		{
			get => _savedAt;
			set => _savedAt = value;
		}

		[JsonProperty("aliases")]
		public List<AudioSource> Profiles
		{
			get => _profiles;
			set => _profiles = value;
		}

		private int _version = 2;

		/// <summary>
		/// Defaults to the construction time, so each Save stamps the file with the current time.
		/// </summary>
		private DateTime _savedAt = DateTime.Now;

		private List<AudioSource> _profiles = new List<AudioSource>();
	}
}
