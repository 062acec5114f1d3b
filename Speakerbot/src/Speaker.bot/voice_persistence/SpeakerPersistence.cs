/*
 * Keeps an in-memory list of speaker device models, each with voices and an optional audio device,
 * and stores it as a JSON file. All reads and changes of the list go through one static lock, and
 * most mutators look a speaker up by Id, ignoring null, empty or unknown Ids. Load must run first:
 * it reads the file, converts an old bare-array layout to the versioned object layout, and
 * replaces the list. Save does nothing until then; it writes a temp file under a named mutex and
 * swaps it in, keeping a backup. AddSpeaker saves immediately and raises SpeakerAdded.
 */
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

// ReSharper disable All

public class SpeakerPersistence
{
    /// <summary>
    ///     V1 didn't have versions so we just start at 2. 
    /// </summary>
    internal class SpeakerFileData
    {
        [JsonProperty("version")]
        public int Version { get; set; } = 2;
        [JsonProperty("t")]
        public DateTime Timestamp { get; set; } = DateTime.Now;
        /// <summary>
        /// The speaker list lives under the "aliases" key, which is where Load puts a version-1
        /// top-level array.
        /// </summary>
        [JsonProperty("aliases")]
        public List<DeviceModel> Speakers { get; set; } = new List<DeviceModel>();
    }

    #region Event handlers and internal properties

    /// <summary>
    /// Each get returns a new list, so adding to or removing from the result leaves the stored
    /// speakers unchanged.
    /// </summary>
    public List<DeviceModel> Speakers
    {
        get
        {
            return _speakers.ToList();
        }
    }

    /// <summary>
    /// Both events are raised while SyncRoot is held, so handlers run inside the lock.
    /// </summary>
    public event EventHandler<DeviceModel> SpeakerAdded;
    public event EventHandler<DeviceModel> SpeakerRemoved;

    #endregion

    #region Private properties

    /// <summary>
    /// Taken from the loaded file and written back by Save; it stays 0 until Load has run.
    /// </summary>
    private int _version;
    private readonly List<DeviceModel> _speakers = new List<DeviceModel>();

    /// <summary>
    /// Static, so every instance shares this one lock.
    /// </summary>
    private static readonly object SyncRoot = new object();

    /// <summary>
    /// Static gate for Save: nothing is written in this process until Load has finished once, so an
    /// empty list can't overwrite the file.
    /// </summary>
    [JsonIgnore]
    private static bool _loaded = false;

    [JsonIgnore]
    private static readonly JsonSerializerSettings JsonSettings =
        new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

    [JsonIgnore]
    private static readonly JsonSerializer StaticSerializer = new JsonSerializer
    {
        ContractResolver = new CamelCasePropertyNamesContractResolver(),
        ObjectCreationHandling = ObjectCreationHandling.Replace
    };

    /// <summary>
    /// Resolved through FileArchiver.CombineWithOutput on every access rather than cached.
    /// </summary>
    private static string SpeakersFilePath
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return FileArchiver.CombineWithOutput(Module.s<string>(587031694));
        }
    }

    private static string TempFilePath
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return FileArchiver.CombineWithOutput(Module.t<string>(122621421));
        }
    }

    private static string BackupFilePath
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return FileArchiver.CombineWithOutput(Module.s<string>(-338023445));
        }
    }

    #endregion

    public DeviceModel AddSpeaker(string name)
    {
        DeviceModel speaker = null;
        lock (SyncRoot)
        {
            // Checking the name and inserting under the same lock keeps two concurrent adds from
            // ending up with the same name.
            name = MakeUniqueName(name);
            speaker = new DeviceModel
            {
                Id = Guid.NewGuid(),
                Name = name
            };
            speaker.Initialize();
            _speakers.Add(speaker);
            // The file is written before SpeakerAdded fires; Save logs failures instead of
            // throwing, so the event fires even if the write failed.
            Save();
            SpeakerAdded?.Invoke(this, speaker);
        }
        return speaker;
    }

    /// <summary>
    /// Ordinal, case-insensitive, so "Bob" and "BOB" count as the same name.
    /// </summary>
    public bool ContainsSpeakerName(string name)
    {
        return Speakers.Any(x => string.Equals(name, x.Name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// The counter is appended to the original name, not chained: with "Bob" and "Bob.1" taken, the
    /// loop tries "Bob.1" then returns "Bob.2". A null name starts as "" and becomes ".1" and so on
    /// if "" is taken.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string MakeUniqueName(string name)
    {
        int i = 1;
        var uniqueName = name ?? "";
        while (ContainsSpeakerName(uniqueName))
        {
            uniqueName = $"{name}.{i}";

            i++;
        }
        return uniqueName;
    }

    public void RenameSpeaker(DeviceModel speaker, string name)
    {
        if (speaker == null) return;
        // Null or empty names are dropped here; RenameSpeakerById itself accepts any name.
        if (string.IsNullOrEmpty(name)) return;
        RenameSpeakerById(new Guid?(speaker.Id), name);
    }

    public void RenameSpeakerById(Guid? speakerId, string name)
    {
        Guid? Id = speakerId;
        if (Id == null || Id == Guid.Empty) return;
        lock (SyncRoot)
        {
            var speaker = _speakers.FirstOrDefault(x => x.Id == Id);
            if (speaker == null) return;
            speaker.Name = name;
        }
    }

    /// <summary>
    /// Delegates to RemoveSpeakerById using the speaker's Id.
    /// </summary>
    public void RemoveSpeaker(DeviceModel speaker)
    {
        RemoveSpeakerById(new Guid?(speaker.Id));
    }

    public void RemoveSpeakerById(Guid? speakerId)
    {
        Guid? ID = speakerId;
        if (!ID.HasValue || ID.Value == Guid.Empty) return;

        lock (SyncRoot)
        {
            var speaker = _speakers.FirstOrDefault(x => x.Id == ID);
            if (speaker == null) return;
            _speakers.Remove(speaker);
            // The removed speaker is passed to handlers after it has left the list.
            SpeakerRemoved?.Invoke(this, speaker);
        }
    }

    public DeviceModel FindSpeakerByName(string speakerName)
    {
        if (string.IsNullOrEmpty(speakerName)) return null;
        lock (SyncRoot)
        {
            return _speakers.FirstOrDefault(x => string.Equals(x.Name, speakerName, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// Tries speakerId first, then each of others in order, and returns the first match. Example:
    /// speakerId unknown, others holding two known Ids a and b, returns a. With others given, a
    /// null or empty speakerId just fails to match instead of returning early.
    /// </summary>
    public DeviceModel FindSpeakerInIds(Guid? speakerId, params Guid?[] others)
    {
        if (speakerId == null && others.Length == 0) return null;
        if (speakerId == Guid.Empty && others.Length == 0) return null;
        lock (SyncRoot)
        {
            var speaker = _speakers.FirstOrDefault(x => x.Id == speakerId);
            if (speaker != null) return speaker;
            for (int i = 0; i < others.Length; i++)
            {
                var otherId = others[i];
                speaker = _speakers.FirstOrDefault(x => x.Id == otherId);
                if (speaker != null) return speaker;
            }
            return null;
        }
    }

    /// <summary>
    /// Unlike RenameSpeaker, null or empty names are passed through and stored.
    /// </summary>
    public void SetSpeakerName(DeviceModel speaker, string name)
    {
        if (speaker == null) return;
        SetSpeakerNameById(new Guid?(speaker.Id), name);
    }

    public void SetSpeakerNameById(Guid? speakerId, string name)
    {
        Guid? Id = speakerId;
        if (Id == null || Id == Guid.Empty) return;
        lock (SyncRoot)
        {
            var speaker = _speakers.FirstOrDefault(x => x.Id == Id);
            if (speaker == null) return;
            speaker.Name = name;
        }
    }

    public void AddVoice(DeviceModel speaker, VoicePreset voice)
    {
        AddVoiceById(new Guid?(speaker.Id), voice);
    }

    public void AddVoiceById(Guid? speakerId, VoicePreset voice)
    {
        Guid? Id = speakerId;
        if (Id == null || Id == Guid.Empty) return;
        lock (SyncRoot)
        {
            var speaker = _speakers.FirstOrDefault(x => x.Id == Id);
            if (speaker == null) return;
            speaker.Voices.Add(voice);
        }
    }

    public void SetSpeakerAudioDevice(DeviceModel speaker, Guid? deviceId)
    {
        if (speaker == null) return;
        SetSpeakerAudioDeviceById(new Guid?(speaker.Id), deviceId);
    }

    public void SetSpeakerAudioDeviceById(Guid? speakerId, Guid? deviceId)
    {
        Guid? Id = speakerId;
        if (Id == null || Id == Guid.Empty) return;
        lock (SyncRoot)
        {
            var speaker = _speakers.FirstOrDefault(x => x.Id == Id);
            if (speaker == null) return;
            // A null deviceId is stored as is.
            speaker.AudioDevice = deviceId;
        }
    }

    public void RemoveVoice(DeviceModel speaker, VoicePreset voice)
    {
        if (speaker == null) return;
        if (voice == null) return;
        RemoveVoiceById(new Guid?(speaker.Id), voice);
    }

    public void RemoveVoiceById(Guid? speakerId, VoicePreset voice)
    {
        Guid? Id = speakerId;
        if (Id == null || Id == Guid.Empty) return;
        lock (SyncRoot)
        {
            var speaker = _speakers.FirstOrDefault(x => x.Id == Id);
            if (speaker == null) return;
            speaker.Voices.Remove(voice);
        }
    }

    public void ClearVoices(DeviceModel speaker)
    {
        if (speaker == null) return;
        ClearVoicesById(new Guid?(speaker.Id));
    }

    public void ClearVoicesById(Guid? speakerId)
    {
        Guid? Id = speakerId;
        if (Id == null || Id == Guid.Empty) return;
        lock (SyncRoot)
        {
            var speaker = _speakers.FirstOrDefault(x => x.Id == Id);
            if (speaker == null) return;
            speaker.Voices.Clear();
        }
    }

    /// <summary>
    /// Unlike FindSpeakerInIds, a null or empty speakerId returns null even when others are given.
    /// The first matching speaker ends the search, and its GetRandomVoice result is returned as is.
    /// </summary>
    public VoicePreset FindVoiceInIds(Guid? speakerId, params Guid?[] others)
    {
        if (speakerId == null) return null;
        if (speakerId == Guid.Empty) return null;
        lock (SyncRoot)
        {
            var speaker = _speakers.FirstOrDefault(x => x.Id == speakerId);
            if (speaker != null) return speaker.GetRandomVoice();
            for (int i = 0; i < others.Length; i++)
            {
                var otherId = others[i];
                var other = _speakers.FirstOrDefault(x => x.Id == otherId);
                if (other != null) return other.GetRandomVoice();
            }
            return null;
        }
    }

    #region Internal methods

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Load()
    {
        // A leftover temp file means an earlier Save stopped between writing and swapping; it is
        // only logged, and the next Save overwrites it.
        if (File.Exists(TempFilePath))
        {
            Log.Error(Module.q<string>(-1450559277));
        }
        // With no file yet, loading is marked done and the empty list is written so the file
        // exists from then on.
        if (!File.Exists(SpeakersFilePath))
        {
            _loaded = true;
            Save();
            return;
        }

        bool needsSave = false;
        JObject jobject;
        using (StreamReader streamReader = new StreamReader(SpeakersFilePath))
        {
            using (JsonReader jsonReader = new JsonTextReader(streamReader))
            {
                JToken token = JToken.ReadFrom(jsonReader);
                if (token.Type == JTokenType.Array)
                {
                    JArray array = (JArray)token;
                    //Array implies that the JSON is the old version (version 1)
                    // convert the old format to the new format
                    JObject objectMoved = new JObject();
                    objectMoved["version"] = 2;
                    objectMoved["aliases"] = array;
                    jobject = objectMoved;
                    // Set so the converted layout is written back to disk at the end of Load.
                    needsSave = true;
                }
                else
                {
                    // Any token that is neither an array nor an object makes this cast throw, and
                    // Load has no catch.
                    jobject = (JObject)token;
                }
            }
        }

        var data = jobject.ToObject<SpeakerFileData>(JsonConfig.LoadSerializer);
        // A null result falls back to an empty version-2 file data, which is then saved.
        if (data == null)
        {
            data = new SpeakerFileData();
            needsSave = true;
        }

        // Contents are replaced in place because _speakers is readonly and guarded by SyncRoot.
        lock (SyncRoot)
        {
            _version = data.Version;
            _speakers.Clear();
            foreach (var speaker in data.Speakers)
            {
                _speakers.Add(speaker);
            }
        }

        // Set only after the list is filled, so the Save below writes the loaded data.
        _loaded = true;
        if (needsSave)
        {
            Save();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Save()
    {
        if (!_loaded) return;

        var stopWatch = Stopwatch.StartNew();
        // A named mutex built from the file path makes saves from other threads or processes using
        // the same path wait for each other.
        using (var mutex = new Mutex(false, SpeakersFilePath.Replace(Module.s<string>(-520961638), "")))
        {
            bool acquired = false;
            try
            {
                // WaitOne has no timeout; acquired records whether the finally block must release.
                acquired = mutex.WaitOne();
                var value = new SpeakerFileData();
                value.Version = _version;
                value.Speakers = new List<DeviceModel>(_speakers);
                // Writing to a temp file first means an interrupted write leaves the existing
                // speakers file intact.
                using (TextWriter tex = new StreamWriter(TempFilePath, false))
                {
                    JsonConfig.SaveSerializer.Serialize(tex, value);
                    tex.Flush();
                }
                if (File.Exists(SpeakersFilePath))
                {
                    // File.Replace needs an existing destination and keeps the previous file as
                    // the backup; the first save moves the temp file instead.
                    File.Replace(TempFilePath, SpeakersFilePath, BackupFilePath);
                }
                else
                {
                    File.Move(TempFilePath, SpeakersFilePath);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged with its message and swallowed, so callers are not told
                // the save failed.
                Log.Error(Module.s<string>(101778836) + ex.Message);
            }
            finally
            {
                if (acquired)
                {
                    mutex.ReleaseMutex();
                }
            }
        }
        // The elapsed time in milliseconds is formatted into the debug message whether or not the
        // save succeeded.
        stopWatch.Stop();
        var msg = Module.t<string>(-340984128);
        TimeSpan elapsed = stopWatch.Elapsed;
        Log.Debug(string.Format(msg, elapsed.TotalMilliseconds));
    }

    #endregion
}
