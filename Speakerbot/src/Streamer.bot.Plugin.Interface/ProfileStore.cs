/*
 * Keeps an in-memory list of speech profiles and persists it as JSON in an aliases file resolved
 * through ArchiveBuilder. Load has to run before anything can be written: it reads the file, wraps
 * an old bare-array layout into a versioned object and replaces the list. Save writes a StoreData
 * snapshot to a temp file and swaps it in under a named mutex, keeping the previous file as a
 * backup. Profile lookups and edits share one static lock. Among the editing methods only
 * CreateProfile calls Save, so other edits stay in memory until Save runs.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

public class ProfileStore
{
    #region Members

    /// <summary>
    /// Schema version copied from the loaded file and written back on every save; it stays 0 until
    /// Load has read a file.
    /// </summary>
    private int _version;

    /// <summary>
    /// Static, so every ProfileStore instance serialises on the same lock, although each instance
    /// has its own _profiles list.
    /// </summary>
    private static readonly object _padLock;

    /// <summary>
    /// Static gate checked by Save, so no instance writes the file until some instance has finished
    /// Load.
    /// </summary>
    [JsonIgnore]
    private static bool _isLoaded;

    [JsonIgnore]
    private static readonly JsonSerializerSettings _settings;
    /// <summary>
    /// Both static serializer configurations use camelCase names and
    /// ObjectCreationHandling.Replace, which makes deserialised collections replace default values
    /// instead of being appended to them.
    /// </summary>
    [JsonIgnore]
    private static readonly JsonSerializer Serializer;

    /// <summary>
    /// The list the store owns; every lookup and edit goes through it under _padLock.
    /// </summary>
    private readonly List<SpeechProfile> _profiles = new List<SpeechProfile>();

    private static string AliasesPath => ArchiveBuilder.ResolveSourcePath(".\\aliases.json");

    /// <summary>
    /// Save writes here first, so a leftover file at this path means a save stopped before the
    /// swap.
    /// </summary>
    private static string TempPath => ArchiveBuilder.ResolveSourcePath(".\\aliases.json.tmp");

    /// <summary>
    /// Backup that File.Replace fills with the previous aliases file on each save that overwrites
    /// an existing one.
    /// </summary>
    private static string OldAliasesPath => ArchiveBuilder.ResolveSourcePath(".\\aliases.json.old");

    #endregion

    #region Properties and Events

    /// <summary>
    /// Returns a new list on every access, so callers cannot add or remove store entries, but the
    /// elements are the same profile objects the store holds.
    /// </summary>
    public List<SpeechProfile> Profiles => _profiles.ToList();

    public event EventHandler<SpeechProfile> ProfileAdded;

    public event EventHandler<SpeechProfile> ProfileRemoved;

    #endregion

    #region Public Methods

    static ProfileStore()
    {
        _padLock = new object();

        _isLoaded = false;

        var settings = new JsonSerializerSettings();
        settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
        settings.ObjectCreationHandling = ObjectCreationHandling.Replace;
        _settings = settings;

        var serializer = new JsonSerializer();
        serializer.ContractResolver = new CamelCasePropertyNamesContractResolver();
        serializer.ObjectCreationHandling = ObjectCreationHandling.Replace;
        Serializer = serializer;
    }

    public ProfileStore()
    {
    }

    /// <summary>
    /// Names the profile, gives it a fresh Guid, fills its defaults, stores it and saves, all while
    /// holding the lock. ProfileAdded handlers therefore run inside the lock; the lock is
    /// re-entrant, so a handler on the same thread can call back into the store.
    /// </summary>
    public SpeechProfile CreateProfile(string name)
    {
        lock (_padLock)
        {
            var uniqueName = MakeUniqueName(name);

            var profile = new SpeechProfile { Id = Guid.NewGuid(), Name = uniqueName };
            profile.EnsureDefaults();

            _profiles.Add(profile);

            Save();

            ProfileAdded?.Invoke(this, profile);

            return profile;
        }
    }

    public bool HasProfileNamed(string name)
    {
        return Profiles.Any(profile => string.Equals(name, profile.Name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Appends an increasing counter to the original name until no profile matches it, ignoring
    /// case. For example, "Bob" with "bob" and "Bob 1" already present checks "Bob", then "Bob 1",
    /// and returns "Bob 2".
    /// </summary>
    public string MakeUniqueName(string name)
    {
        var uniqueName = name ?? "";
        var counter = 1;

        while (HasProfileNamed(uniqueName))
        {
            uniqueName = string.Format("{0} {1}", name, counter);
            counter++;
        }

        return uniqueName;
    }

    /// <summary>
    /// Skips a null profile and an empty name. The rename itself neither checks uniqueness nor
    /// saves.
    /// </summary>
    public void RenameProfile(SpeechProfile profile, string name)
    {
        if (profile == null || string.IsNullOrEmpty(name))
        {
            return;
        }

        SetProfileNameById(profile.Id, name);
    }

    public void SetProfileNameById(Guid? profileId, string name)
    {
        if (!profileId.HasValue || profileId == Guid.Empty)
        {
            return;
        }

        lock (_padLock)
        {
            var profile = _profiles.FirstOrDefault(p => p.Id == profileId);
            if (profile != null)
            {
                profile.Name = name;
            }
        }
    }

    /// <summary>
    /// Removes the profile from memory only; the file changes on the next Save.
    /// </summary>
    public void RemoveProfile(SpeechProfile profile)
    {
        RemoveProfileById(profile.Id);
    }

    public void RemoveProfileById(Guid? profileId)
    {
        if (!profileId.HasValue || profileId == Guid.Empty)
        {
            return;
        }

        lock (_padLock)
        {
            var profile = _profiles.FirstOrDefault(p => p.Id == profileId);
            if (profile == null)
            {
                return;
            }

            // ProfileRemoved is raised while the lock is still held, after the profile has left
            // the list.
            _profiles.Remove(profile);

            ProfileRemoved?.Invoke(this, profile);
        }
    }

    /// <summary>
    /// Returns null for a null or empty name; otherwise returns the first profile whose name
    /// matches, ignoring case.
    /// </summary>
    public SpeechProfile FindProfileByName(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        lock (_padLock)
        {
            return _profiles.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// Tries the primary id, then each fallback in the order given, and returns the first profile
    /// found. For example, with ids (a, b, c) where a is absent and b is present, the result is b's
    /// profile. It returns null early only when the primary is missing and no fallbacks were
    /// passed.
    /// </summary>
    public SpeechProfile FindProfileByIds(Guid? profileId, params Guid?[] fallbackIds)
    {
        if ((!profileId.HasValue || profileId == Guid.Empty) && fallbackIds.Length == 0)
        {
            return null;
        }

        lock (_padLock)
        {
            var profile = _profiles.FirstOrDefault(p => p.Id == profileId);
            if (profile != null)
            {
                return profile;
            }

            foreach (var fallbackId in fallbackIds)
            {
                var fallback = _profiles.FirstOrDefault(p => p.Id == fallbackId);
                if (fallback != null)
                {
                    return fallback;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Unlike RenameProfile, this path accepts a null or empty name and stores it as given.
    /// </summary>
    public void RenameProfileIfPresent(SpeechProfile profile, string name)
    {
        if (profile == null)
        {
            return;
        }

        RenameProfileById(profile.Id, name);
    }

    public void RenameProfileById(Guid? profileId, string name)
    {
        if (!profileId.HasValue || profileId == Guid.Empty)
        {
            return;
        }

        lock (_padLock)
        {
            var profile = _profiles.FirstOrDefault(p => p.Id == profileId);
            if (profile != null)
            {
                profile.Name = name;
            }
        }
    }

    public void AddVoiceToProfile(SpeechProfile profile, PlaybackSettings voice)
    {
        AddVoiceToProfileById(profile.Id, voice);
    }

    /// <summary>
    /// Appends the voice without checking for duplicates and does not save.
    /// </summary>
    public void AddVoiceToProfileById(Guid? profileId, PlaybackSettings voice)
    {
        if (!profileId.HasValue || profileId == Guid.Empty)
        {
            return;
        }

        lock (_padLock)
        {
            var profile = _profiles.FirstOrDefault(p => p.Id == profileId);
            if (profile == null)
            {
                return;
            }

            profile.Voices.Add(voice);
        }
    }

    public void SetAudioDevice(SpeechProfile profile, Guid? audioDeviceId)
    {
        if (profile == null)
        {
            return;
        }

        SetAudioDeviceById(profile.Id, audioDeviceId);
    }

    public void SetAudioDeviceById(Guid? profileId, Guid? audioDeviceId)
    {
        if (!profileId.HasValue || profileId == Guid.Empty)
        {
            return;
        }

        lock (_padLock)
        {
            var profile = _profiles.FirstOrDefault(p => p.Id == profileId);
            if (profile != null)
            {
                profile.AudioDevice = audioDeviceId;
            }
        }
    }

    public void RemoveVoiceFromProfile(SpeechProfile profile, PlaybackSettings voice)
    {
        if (profile == null || voice == null)
        {
            return;
        }

        RemoveVoiceFromProfileById(profile.Id, voice);
    }

    public void RemoveVoiceFromProfileById(Guid? profileId, PlaybackSettings voice)
    {
        if (!profileId.HasValue || profileId == Guid.Empty)
        {
            return;
        }

        lock (_padLock)
        {
            var profile = _profiles.FirstOrDefault(p => p.Id == profileId);
            if (profile == null)
            {
                return;
            }

            profile.Voices.Remove(voice);
        }
    }

    public void ClearVoices(SpeechProfile profile)
    {
        if (profile == null)
        {
            return;
        }

        ClearVoicesById(profile.Id);
    }

    public void ClearVoicesById(Guid? profileId)
    {
        if (!profileId.HasValue || profileId == Guid.Empty)
        {
            return;
        }

        lock (_padLock)
        {
            var profile = _profiles.FirstOrDefault(p => p.Id == profileId);
            if (profile == null)
            {
                return;
            }

            profile.Voices.Clear();
        }
    }

    /// <summary>
    /// Unlike FindProfileByIds, this returns null at once when the primary id is missing, even if
    /// fallbacks were passed. A found primary profile ends the search with whatever GetRandomVoice
    /// returns, so fallbacks are consulted only when no profile has the primary id.
    /// </summary>
    public PlaybackSettings FindVoiceByIds(Guid? profileId, params Guid?[] fallbackIds)
    {
        if (!profileId.HasValue || profileId == Guid.Empty)
        {
            return null;
        }

        lock (_padLock)
        {
            var profile = _profiles.FirstOrDefault(p => p.Id == profileId);
            if (profile != null)
            {
                return profile.GetRandomVoice();
            }

            foreach (var fallbackId in fallbackIds)
            {
                var fallback = _profiles.FirstOrDefault(p => p.Id == fallbackId);
                if (fallback != null)
                {
                    return fallback.GetRandomVoice();
                }
            }
        }

        return null;
    }

    public void Load()
    {
        if (File.Exists(TempPath))
        {
            // Only logs; loading continues from the main file, which still holds the last
            // completed save.
            Log.Error("A temporary aliases file was found, the last save may not have completed");
        }

        // With no file yet, the store marks itself loaded so that Save is allowed, then writes an
        // empty store to create the file.
        if (!File.Exists(AliasesPath))
        {
            _isLoaded = true;

            Save();

            return;
        }

        var needsSave = false;
        JObject jObject;

        using (var streamReader = new StreamReader(AliasesPath))
        {
            var obj = JToken.ReadFrom(new JsonTextReader(streamReader));

            // Older files hold a bare array of aliases. It is wrapped as {version: 2, aliases:
            // [...]} and flagged so the upgraded layout is written back.
            if (obj.Type == JTokenType.Array)
            {
                var jArray = (JArray)obj;

                jObject = new JObject();

                jObject["version"] = 2;
                jObject["aliases"] = jArray;

                needsSave = true;
            }
            else
            {
                jObject = (JObject)obj;
            }
        }

        // A null result, for instance from a JSON null, falls back to an empty StoreData and
        // forces a save.
        var container = jObject.ToObject<StoreData>(JsonTypeRegistry.ReadSerializer);
        if (container is null)
        {
            container = new StoreData();
            needsSave = true;
        }

        lock (_padLock)
        {
            _version = container.Version;

            _profiles.Clear();
            foreach (var profile in container.Profiles)
            {
                _profiles.Add(profile);
            }
        }

        // Set only after the list has been replaced, so the Save below writes the loaded data and
        // not an empty list.
        _isLoaded = true;

        if (needsSave)
        {
            Save();
        }
    }

    public void Save()
    {
        if (!_isLoaded)
        {
            return;
        }

        var timer = Stopwatch.StartNew();

        // A named mutex serialises saves across processes as well as threads. Backslashes are
        // stripped because Windows reserves them in mutex names for namespace prefixes.
        using (var @lock = new Mutex(false, AliasesPath.Replace("\\", "")))
        {
            var hasLock = false;
            try
            {
                hasLock = @lock.WaitOne();

                var container = new StoreData();
                container.Version = _version;
                // Snapshot copy, so serialisation works on its own list instance.
                container.Profiles = new List<SpeechProfile>(_profiles);

                using (var stream = new StreamWriter(TempPath, false))
                {
                    JsonTypeRegistry.WriteSerializer.Serialize(stream, container);
                    stream.Flush();
                }

                if (File.Exists(AliasesPath))
                {
                    // Writing the temp file fully before File.Replace means the main file is only
                    // ever swapped whole, and the displaced file is kept at OldAliasesPath.
                    File.Replace(TempPath, AliasesPath, OldAliasesPath);
                }
                else
                {
                    File.Move(TempPath, AliasesPath);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so callers such as CreateProfile carry on
                // with the in-memory state.
                Log.Error("Aliases failed to save!" + ex.Message);
            }
            finally
            {
                // The mutex is released only when WaitOne reported ownership; releasing a mutex
                // this thread does not own would throw.
                if (hasLock) @lock.ReleaseMutex();
            }
        }

        timer.Stop();

        Log.Debug($"Took {timer.Elapsed.TotalMilliseconds}ms to save aliases");
    }

    #endregion

    #region Nested Types

    /// <summary>
    /// File layout: JSON keys "version", "t" and "aliases". SavedAt takes the local time at
    /// construction, so each save stamps the moment it ran, and Save overwrites the default Version
    /// with _version.
    /// </summary>
    internal class StoreData
    {
        [JsonProperty("version")]
        public int Version { get; set; } = 2;

        [JsonProperty("t")]
        public DateTime SavedAt { get; set; } = DateTime.Now;

        [JsonProperty("aliases")]
        public List<SpeechProfile> Profiles { get; set; } = new List<SpeechProfile>();
    }

    #endregion
}
