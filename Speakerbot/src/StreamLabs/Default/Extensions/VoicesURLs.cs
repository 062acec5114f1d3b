/*
 * Keeps a list of voice presets in memory, each with its own voices, and stores the list in a JSON
 * file. Most lookups and edits find a preset by its Guid and take the shared static lock while
 * they work on the list. Load reads the file, turns the older plain-array format into a versioned
 * object, and replaces the list contents. It must run before saving does anything, because it is
 * what enables saving. Save writes a temporary file and then swaps it in under a machine-wide
 * named mutex. In the shown code only AddItem and Load call Save, so renames, removals and voice
 * edits stay in memory until the next save.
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

public class PresetStore
{
    /// <summary>
    /// Version taken from the file by Load and written back unchanged by Save.
    /// </summary>
    private int rawVersion;

       /// <summary>
       /// Static, so all instances share it. Save returns at once until Load sets it, which means a
       /// store that was never loaded never writes to disk.
       /// </summary>
       [JsonIgnore] private static bool savePending;

       [JsonIgnore] private static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings
       {
              ContractResolver = new CamelCasePropertyNamesContractResolver(),
              ObjectCreationHandling = ObjectCreationHandling.Replace
       };

       [JsonIgnore] private static readonly JsonSerializer jsonSerializer = new JsonSerializer
       {
              ContractResolver = new CamelCasePropertyNamesContractResolver(),
              ObjectCreationHandling = ObjectCreationHandling.Replace
       };

       /// <summary>
       /// Static lock shared by every instance, guarding the preset list. Events raised inside it
       /// run their handlers while the lock is held.
       /// </summary>
       private static readonly object saveLock = new object();

       private readonly List<VoiceProfile2> items = new List<VoiceProfile2>();

       /// <summary>
       /// Returns a new list on each read, so callers can change that list without touching the
       /// store. The presets in it are the same objects the store holds.
       /// </summary>
       public List<VoiceProfile2> Items => items.ToList();

       public event EventHandler<VoiceProfile2> ItemAdded;

       public event EventHandler<VoiceProfile2> ItemRemoved;

       private static string CustomVoicesFilename => ArchiveTasks.ResolveInputPath("voiceURLs.json");

       /// <summary>
       /// Temporary target of each save. If it still exists at Load, an earlier save did not
       /// finish.
       /// </summary>
       private static string NewVoicesFilename => ArchiveTasks.ResolveInputPath("voiceURLs.new.json");

       /// <summary>
       /// Backup path handed to File.Replace, which keeps the previous contents of the main file
       /// there.
       /// </summary>
       private static string BackupVoicesFilename => ArchiveTasks.ResolveInputPath("AHK.bin");

       /// <summary>
       /// Under the lock it makes the name unique, gives the preset a fresh Guid, subscribes it to
       /// voice changes, saves and then raises ItemAdded. The save writes nothing unless Load has
       /// run.
       /// </summary>
       public VoiceProfile2 AddItem(string name)
       {
              lock (saveLock)
              {
                     var uniqueName = MakeUniqueName(name);
                     var item = new VoiceProfile2 { Id = Guid.NewGuid(), Name = uniqueName };
                     items.Add(item);
                     item.SubscribeVoiceChanges();
                     Save();
                     ItemAdded?.Invoke(this, item);
                     return item;
              }
       }

       public bool ContainsName(string name)
       {
              // Case-insensitive match, checked against a snapshot copy of the list.
              return Items.Any(x => string.Equals(name, x.Name, StringComparison.OrdinalIgnoreCase));
       }

       /// <summary>
       /// Tries the name as given, then appends a rising counter. With presets "Bob" and "bob (1)",
       /// "Bob" is taken, "Bob (1)" is taken case-insensitively, so the result is "Bob (2)". A null
       /// name is tried as an empty string first.
       /// </summary>
       [MethodImpl(MethodImplOptions.NoInlining)]
       public string MakeUniqueName(string name)
       {
              var candidate = name ?? "";
              var counter = 1;
              while (ContainsName(candidate))
              {
                     candidate = string.Format("{0} ({1})", name, counter);
                     counter++;
              }

              return candidate;
       }

       /// <summary>
       /// Ignores a null preset or an empty name. Uniqueness is not checked, so two presets can end
       /// up with the same name.
       /// </summary>
       public void RenameItem(VoiceProfile2 item, string name)
       {
              if (item == null || string.IsNullOrEmpty(name))
              {
                     return;
              }

              RenameItemById(item.Id, name);
       }

       /// <summary>
       /// Unlike RenameItem it does not check the name, so an empty or null name is stored as
       /// given. An unknown id does nothing.
       /// </summary>
       public void RenameItemById(Guid? id, string name)
       {
              if (!id.HasValue || id == Guid.Empty)
              {
                     return;
              }

              lock (saveLock)
              {
                     var item = items.FirstOrDefault(x => x.Id == id);
                     if (item != null)
                     {
                            item.Name = name;
                     }
              }
       }

       public void RemoveItem(VoiceProfile2 item)
       {
              RemoveItemById(item.Id);
       }

       /// <summary>
       /// ItemRemoved is raised after the preset has left the list. Nothing is saved here.
       /// </summary>
       public void RemoveItemById(Guid? id)
       {
              if (!id.HasValue || id == Guid.Empty)
              {
                     return;
              }

              lock (saveLock)
              {
                     var item = items.FirstOrDefault(x => x.Id == id);
                     if (item == null)
                     {
                            return;
                     }

                     items.Remove(item);
                     ItemRemoved?.Invoke(this, item);
              }
       }

       /// <summary>
       /// If several presets match case-insensitively, the first one in list order is returned.
       /// </summary>
       public VoiceProfile2 FindItemByName(string name)
       {
              if (string.IsNullOrEmpty(name))
              {
                     return null;
              }

              VoiceProfile2 found;
              lock (saveLock)
              {
                     found = items.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
              }

              return found;
       }

       /// <summary>
       /// Returns the preset with the given id, or else the first fallback id that matches, tried
       /// in the order given. An empty primary id still searches the fallbacks as long as any are
       /// passed.
       /// </summary>
       public VoiceProfile2 FindItemWithVoices(Guid? id, params Guid?[] fallbackIds)
       {
              if ((!id.HasValue || id == Guid.Empty) && fallbackIds.Length == 0)
              {
                     return null;
              }

              lock (saveLock)
              {
                     var item = items.FirstOrDefault(x => x.Id == id);
                     if (item != null)
                     {
                            return item;
                     }

                     foreach (var fallbackId in fallbackIds)
                     {
                            var fallback = items.FirstOrDefault(x => x.Id == fallbackId);
                            if (fallback != null)
                            {
                                   return fallback;
                            }
                     }
              }

              return null;
       }

       /// <summary>
       /// Passes the name through without any check, so a null or empty name is stored.
       /// </summary>
       public void SetItemName(VoiceProfile2 item, string name)
       {
              if (item == null)
              {
                     return;
              }

              RenameItemByGuid(item.Id, name);
       }

       public void RenameItemByGuid(Guid? id, string name)
       {
              if (!id.HasValue || id == Guid.Empty)
              {
                     return;
              }

              lock (saveLock)
              {
                     var item = items.FirstOrDefault(x => x.Id == id);
                     if (item != null)
                     {
                            item.Name = name;
                     }
              }
       }

       public void AddVoice(VoiceProfile2 item, VoiceProfile3 voice)
       {
              AddVoiceById(item.Id, voice);
       }

       /// <summary>
       /// An unknown or empty id does nothing. The voice is appended without checking whether it is
       /// already present.
       /// </summary>
       public void AddVoiceById(Guid? id, VoiceProfile3 voice)
       {
              if (!id.HasValue || id == Guid.Empty)
              {
                     return;
              }

              lock (saveLock)
              {
                     var item = items.FirstOrDefault(x => x.Id == id);
                     if (item == null)
                     {
                            return;
                     }

                     item.Voices.Add(voice);
              }
       }

       public void SetAudioDevice(VoiceProfile2 item, Guid? audioDevice)
       {
              if (item == null)
              {
                     return;
              }

              SetAudioDeviceById(item.Id, audioDevice);
       }

       /// <summary>
       /// A null device is stored as given.
       /// </summary>
       public void SetAudioDeviceById(Guid? id, Guid? audioDevice)
       {
              if (!id.HasValue || id == Guid.Empty)
              {
                     return;
              }

              lock (saveLock)
              {
                     var item = items.FirstOrDefault(x => x.Id == id);
                     if (item != null)
                     {
                            item.AudioDevice = audioDevice;
                     }
              }
       }

       /// <summary>
       /// Skips the removal when VoiceProfile3.AreRoutesEqual reports the voice equal to null.
       /// </summary>
       public void RemoveVoice(VoiceProfile2 item, VoiceProfile3 voice)
       {
              if (item == null || VoiceProfile3.AreRoutesEqual(voice, null))
              {
                     return;
              }

              RemoveVoiceById(item.Id, voice);
       }

       public void RemoveVoiceById(Guid? id, VoiceProfile3 voice)
       {
              if (!id.HasValue || id == Guid.Empty)
              {
                     return;
              }

              lock (saveLock)
              {
                     var item = items.FirstOrDefault(x => x.Id == id);
                     if (item == null)
                     {
                            return;
                     }

                     item.Voices.Remove(voice);
              }
       }

       public void ClearVoices(VoiceProfile2 item)
       {
              if (item == null)
              {
                     return;
              }

              ClearVoicesById(item.Id);
       }

       public void ClearVoicesById(Guid? id)
       {
              if (!id.HasValue || id == Guid.Empty)
              {
                     return;
              }

              lock (saveLock)
              {
                     var item = items.FirstOrDefault(x => x.Id == id);
                     if (item == null)
                     {
                            return;
                     }

                     item.Voices.Clear();
              }
       }

       /// <summary>
       /// Unlike FindItemWithVoices, an empty primary id returns null without trying the fallbacks.
       /// The first preset found decides the result. If its PickRandomVoice returns null, later
       /// fallbacks are not tried.
       /// </summary>
       public VoiceProfile3 FindVoice(Guid? id, params Guid?[] fallbackIds)
       {
              if (!id.HasValue || id == Guid.Empty)
              {
                     return null;
              }

              lock (saveLock)
              {
                     var item = items.FirstOrDefault(x => x.Id == id);
                     if (item != null)
                     {
                            return item.PickRandomVoice();
                     }

                     foreach (var fallbackId in fallbackIds)
                     {
                            var fallback = items.FirstOrDefault(x => x.Id == fallbackId);
                            if (fallback != null)
                            {
                                   return fallback.PickRandomVoice();
                            }
                     }
              }

              return null;
       }

       [MethodImpl(MethodImplOptions.NoInlining)]
       public void Load()
       {
              // The leftover file is only reported here, not recovered. The next save overwrites
              // it.
              if (File.Exists(NewVoicesFilename))
              {
                     Log.Error("An unfinished voice presets save was found");
              }

              // With no file yet, saving is enabled and the current, usually empty, list is
              // written to create one.
              if (!File.Exists(CustomVoicesFilename))
              {
                     savePending = true;
                     Save();
                     return;
              }

              TextReader tr = null;
              var needsSave = false;
              JObject jObject;

              try
              {
                     tr = new StreamReader(CustomVoicesFilename);
                     var jToken = JToken.ReadFrom(new JsonTextReader(tr));

                     // The older format is a bare array of presets. It is wrapped as a version 2
                     // object with "aliases", and the file is rewritten in the new shape
                     // afterwards.
                     if (jToken.Type == JTokenType.Array)
                     {
                            var aliases = (JArray) jToken;
                            jObject = new JObject();
                            jObject["version"] = 2;
                            jObject["aliases"] = aliases;
                            needsSave = true;
                     }
                     else
                     {
                            // Any other token type, such as a number, makes this cast throw. The
                            // finally block still closes the reader, and the exception leaves
                            // Load.
                            jObject = (JObject) jToken;
                     }
              }
              finally
              {
                     if (tr != null)
                     {
                            tr.Close();
                     }
              }

              var data = jObject.ToObject<PersistedData>(SerializationHelper.Deserializer);

              // If nothing could be read, an empty data set is used and written back.
              if (data == null)
              {
                     data = new PersistedData();
                     needsSave = true;
              }

              lock (saveLock)
              {
                     // The list is cleared and refilled inside the lock, so other locked methods
                     // never see it half loaded.
                     rawVersion = data.Version;

                     items.Clear();

                     foreach (var alias in data.Aliases)
                     {
                            items.Add(alias);
                     }
              }

              // From here on Save writes. It is set even when nothing needed rewriting, so later
              // AddItem calls persist.
              savePending = true;

              if (needsSave)
              {
                     Save();
              }
       }

       [MethodImpl(MethodImplOptions.NoInlining)]
       public void Save()
       {
              if (!savePending)
              {
                     return;
              }

              var sw = Stopwatch.StartNew();

              // The mutex name is the file path with ".json" removed. Every process using the same
              // path waits on it, so their saves cannot interleave.
              using (var mut = new Mutex(false, CustomVoicesFilename.Replace(".json", "")))
              {
                     var isGranted = false;
                     try
                     {
                            // Waits with no timeout. isGranted records whether the mutex is held,
                            // so it is released only in that case.
                            isGranted = mut.WaitOne();

                            var data = new PersistedData();
                            data.Version = rawVersion;
                            data.Aliases = new List<VoiceProfile2>(items); // copy for correct serialization

                            using (var sr = new StreamWriter(NewVoicesFilename, false))
                            {
                                   SerializationHelper.Serializer.Serialize(sr, data);
                                   sr.Flush();
                            }

                            // File.Replace swaps the new file in and moves the old contents to the
                            // backup path. On the very first save there is nothing to replace, so
                            // the file is moved instead.
                            if (File.Exists(CustomVoicesFilename))
                            {
                                   File.Replace(NewVoicesFilename, CustomVoicesFilename, BackupVoicesFilename);
                            }
                            else
                            {
                                   File.Move(NewVoicesFilename, CustomVoicesFilename);
                            }
                     }
                     catch (Exception e)
                     {
                            Log.Error("Saving voice presets failed: " + e.Message);
                     }
                     finally
                     {
                            if (isGranted)
                            {
                                   mut.ReleaseMutex();
                            }
                     }
              }

              // The time is logged even when the save failed.
              sw.Stop();

              var saveMessage = "Voice presets saved in {0}ms";

              Log.Debug(string.Format(saveMessage, sw.Elapsed.TotalMilliseconds));
       }

       internal class PersistedData
       {
              [JsonProperty("version")] public int Version { get; set; } = 2;

              /// <summary>
              /// Set to the current time each time the object is created, so every save stamps its
              /// own write time under the key "t".
              /// </summary>
              [JsonProperty("t")] public DateTime Timestamp { get; set; } = DateTime.Now;

              [JsonProperty("aliases")] public List<VoiceProfile2> Aliases { get; set; } = new List<VoiceProfile2>();
       }
}
