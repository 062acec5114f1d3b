/*
 * Keeps an in-memory map of viewers keyed by id, merges incoming chat lists into it, and persists
 * it to a JSON file. Incoming Viewer2 records are converted with ViewerExtensions.ToViewer and
 * compared with stored entries through a shared comparer that matches by id, or by
 * case-insensitive name when either id is empty. Matches are updated in place, new viewers are
 * added, and stored viewers missing from a full snapshot are marked not present. The event helpers
 * report additions as Changed and in-place edits as Updated, and they stay silent in low-memory
 * mode. Load must run before SaveCache writes anything; it migrates older file layouts step by
 * step up to version 4 and rewrites the file whenever it migrated.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

using Serilog;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

using Twitch.Common.Enums;

public class ViewerCache
{
    /// <summary>
    /// Raised for a single viewer newly inserted by AddOrUpdate; not raised in low-memory mode.
    /// </summary>
    public event EventHandler<Viewer> ViewerChanged;

    /// <summary>
    /// Raised with batches of newly inserted viewers from MergeViewers and UpdateViewers, and with
    /// the whole loaded set by Load, which invokes it directly and so ignores low-memory mode.
    /// </summary>
    public event EventHandler<IList<Viewer>> ViewersChanged;

    /// <summary>
    /// Raised for one existing viewer edited in place, from AddOrUpdate, SetRole and MarkViewer
    /// when push is set.
    /// </summary>
    public event EventHandler<Viewer> ViewerUpdated;

    /// <summary>
    /// Raised with the batch of existing viewers edited in place by MergeViewers and UpdateViewers.
    /// </summary>
    public event EventHandler<IList<Viewer>> ViewersUpdated;

    /// <summary>
    /// Taken from the file model in Load and written back as-is by SaveCache.
    /// </summary>
    private int instanceVersion;

    /// <summary>
    /// Keyed by viewer id; every lookup returns the cached instance itself, so a caller that
    /// mutates a returned viewer changes cached state directly.
    /// </summary>
    private readonly ConcurrentDictionary<string, Viewer> cache = new ConcurrentDictionary<string, Viewer>();

    private readonly BotSettings2 appSettings;

    private readonly PresetStore presetStore;

    /// <summary>
    /// Static, so one lock is shared by every instance; it covers AddOrUpdate, the voice and flag
    /// setters, and the clear-and-refill in Load.
    /// </summary>
    private static readonly object _lockObject;

    /// <summary>
    /// Equality comes from AreSameViewer and the hash from Name, with 0 for a null name; LINQ
    /// Intersect and Except call the hash before equality.
    /// </summary>
    private static readonly FuncEqualityComparer<Viewer> viewerComparer;

    /// <summary>
    /// Static; Load sets it and SaveCache checks it, so an empty cache is not written over a file
    /// that has not yet been read.
    /// </summary>
    [JsonIgnore]
    private static bool isLoaded;

    [JsonIgnore]
    private static readonly JsonSerializerSettings serializerSettings;

    [JsonIgnore]
    private static readonly JsonSerializer serializer;

    static ViewerCache()
    {
        _lockObject = new object();
        viewerComparer = new FuncEqualityComparer<Viewer>(AreSameViewer, p => p.Name?.GetHashCode() ?? 0);
        isLoaded = false;

        // Replace makes deserialization overwrite collections that were initialised by default
        // instead of adding to them.
        serializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        serializer = new JsonSerializer
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };
    }

    public ViewerCache(BotSettings2 settings, PresetStore presets)
    {
        appSettings = settings;
        presetStore = presets;
    }

    /// <summary>
    /// SaveCache writes the temp path first, then swaps it into place and keeps the previous file
    /// at the backup path.
    /// </summary>
    private static string ViewersFilePath => ArchiveTasks.ResolveInputPath("viewers.json");

    private static string TempFilePath => ArchiveTasks.ResolveInputPath("viewers.json.tmp");

    private static string BackupFilePath => ArchiveTasks.ResolveInputPath("viewers.json.bak");

    #region Event Handlers

    /// <summary>
    /// Each caller helper returns early in low-memory mode, so no listener sees any update while
    /// that setting is on.
    /// </summary>
    private void OnViewerUpdatedCaller(Viewer viewer)
    {
        if (appSettings.Window.LowMemoryMode)
            return;

        ViewerUpdated?.Invoke(this, viewer);
    }

    /// <summary>
    /// An empty batch is dropped, so listeners never receive an empty list.
    /// </summary>
    private void OnViewersUpdatedCaller(List<Viewer> viewers)
    {
        if (appSettings.Window.LowMemoryMode || viewers.Count == 0)
            return;

        ViewersUpdated?.Invoke(this, viewers);
    }

    private void OnViewerChangedCaller(Viewer viewer)
    {
        if (appSettings.Window.LowMemoryMode)
            return;

        ViewerChanged?.Invoke(this, viewer);
    }

    private void OnViewersChangedCaller(List<Viewer> viewers)
    {
        if (appSettings.Window.LowMemoryMode || viewers.Count == 0)
            return;

        ViewersChanged?.Invoke(this, viewers);
    }

    #endregion Event Handlers

    #region Public

    /// <summary>
    /// Converts the record first, so the merge rules are the same as for the Viewer overload.
    /// </summary>
    public Viewer AddOrUpdate(Viewer2 viewer, bool markActive = true)
    {
        return AddOrUpdate(ViewerExtensions.ToViewer(viewer), markActive);
    }

    /// <summary>
    /// Runs under the static lock. A viewer already cached by id is updated in place and returned,
    /// and the passed object is discarded; otherwise the passed object itself becomes the cached
    /// entry and is returned. A null id throws from the ConcurrentDictionary lookup.
    /// </summary>
    public Viewer AddOrUpdate(Viewer viewer, bool markActive = true)
    {
        Viewer output = null;
        lock (_lockObject)
        {
            if (cache.TryGetValue(viewer.Id, out var tempViewer))
            {
                tempViewer.Name = viewer.Name;
                tempViewer.Display = viewer.Display;

                // A role of zero never overwrites the stored role, so sources without role data
                // cannot demote anyone.
                if (tempViewer.Role != viewer.Role && viewer.Role > 0)
                    tempViewer.Role = viewer.Role;

                // With markActive false, the name and display are refreshed without touching
                // presence or the last-active time.
                if (markActive)
                {
                    tempViewer.LastActive = DateTime.Now;
                    tempViewer.Present = true;
                }

                // The subscriber flag can only be raised here: once true it stays true, because
                // only a false stored value gets replaced.
                if (tempViewer.IsSubscriber == false)
                    tempViewer.IsSubscriber = viewer.IsSubscriber;

                tempViewer.Platform = tempViewer.Platform;

                OnViewerUpdatedCaller(tempViewer);
                output = tempViewer;
            }
            else
            {
                cache.TryAdd(viewer.Id, viewer);
                OnViewerChangedCaller(viewer);
                output = viewer;
            }
        }

        return output;
    }

    /// <summary>
    /// Unknown ids and a zero role are ignored, and no update is raised when the role is already
    /// equal.
    /// </summary>
    public void SetRole(string id, ViewerRole role)
    {
        if (cache.TryGetValue(id, out var viewer))
        {
            if (viewer.Role == role || role == 0)
                return;

            viewer.Role = role;
            OnViewerUpdatedCaller(viewer);
        }
    }

    /// <summary>
    /// Nulls never compare equal, even to each other. When both ids are set they decide, using
    /// ordinal case-sensitive comparison. When either id is empty, names are compared ignoring
    /// case; for example Id "" with Name "Bob" matches Id "42" with Name "bob".
    /// </summary>
    private static bool AreSameViewer(Viewer x, Viewer y)
    {
        if (x == null || y == null)
            return false;

        if (ReferenceEquals(x, y))
            return true;

        if (x.GetType() != y.GetType())
            return false;

        if (string.IsNullOrEmpty(x.Id) || string.IsNullOrEmpty(y.Id))
            return string.Equals(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);

        return x.Id == y.Id;
    }

    /// <summary>
    /// Entries with no login are dropped. Known holds the cached matches, and Unknown holds fresh
    /// conversions that this method does not add to the cache. Cached viewers absent from the list
    /// are marked not present. For example, cache {A, B} and input {B, C} give Known [B], Unknown
    /// [C], and A.Present false.
    /// </summary>
    public (List<Viewer> Known, List<Viewer> Unknown) SplitKnownViewers(List<Viewer2> viewers)
    {
        var stopwatch = Stopwatch.StartNew();

        var chatters = viewers
            .Where(p => !string.IsNullOrEmpty(p.GetLogin()))
            .Select(ViewerExtensions.ToViewer)
            .ToList();

        var storedChatters = cache.Select(p => p.Value).ToList();

        // Intersect yields elements of its first sequence, so Known holds cached instances and the
        // updates below change the cache.
        var intersect = storedChatters.Intersect(chatters, viewerComparer).ToList();
        var activeChatters = chatters.Except(intersect, viewerComparer).ToList();
        var inactiveChatters = storedChatters.Except(chatters, viewerComparer).ToList();

        foreach (var bot in intersect)
        {
            bot.LastActive = DateTime.Now;
            bot.Present = true;
        }

        foreach (var bot in activeChatters)
        {
            bot.LastActive = DateTime.Now;
            bot.Present = true;
        }

        foreach (var bot in inactiveChatters)
        {
            bot.Present = false;
        }

        stopwatch.Stop();
        Console.WriteLine(string.Format("Viewer list processed in {0}ms", stopwatch.Elapsed.TotalMilliseconds));

        return (intersect, activeChatters);
    }

    /// <summary>
    /// Calling with only a list binds to the overload above, because C# prefers the candidate that
    /// needs no default arguments. This version sets presence to the given value for matches and
    /// new entries alike, and leaves cached viewers absent from the list untouched.
    /// </summary>
    public (List<Viewer> Known, List<Viewer> Unknown) SplitKnownViewers(List<Viewer2> viewers, bool present = true)
    {
        var stopwatch = Stopwatch.StartNew();

        var updatedChatters = viewers
            .Where(p => !string.IsNullOrEmpty(p.GetLogin()))
            .Select(ViewerExtensions.ToViewer)
            .ToList();

        var intersect = cache
            .Select(p => p.Value)
            .ToList()
            .Intersect(updatedChatters, viewerComparer)
            .ToList();

        var diff = updatedChatters.Except(intersect, viewerComparer).ToList();

        foreach (var chatter in intersect)
        {
            chatter.LastActive = DateTime.Now;
            chatter.Present = present;
        }

        foreach (var chatter in diff)
        {
            chatter.LastActive = DateTime.Now;
            chatter.Present = present;
        }

        stopwatch.Stop();
        Console.WriteLine(string.Format("Viewer presence processed in {0}ms", stopwatch.Elapsed.TotalMilliseconds));

        return (intersect, diff);
    }

    /// <summary>
    /// Treats the input as the complete subscriber list: matched non-subscribers are flagged, and
    /// cached subscribers missing from the input are cleared. For example, cached A (sub) and B
    /// (non-sub) with input {B, C} give Subscribers [B], Unknown [C], and A cleared. Unknown
    /// entries are not cached, and no events are raised.
    /// </summary>
    public (List<Viewer> Subscribers, List<Viewer> Unknown) SyncSubscribers(List<Viewer2> viewers)
    {
        var incoming = viewers.Select(ViewerExtensions.ToViewer).ToList();
        var stored = cache.Select(p => p.Value).ToList();

        var subscribers = stored.Where(p => p.IsSubscriber).Intersect(incoming, viewerComparer).ToList();
        var newSubscribers = stored.Where(p => !p.IsSubscriber).Intersect(incoming, viewerComparer).ToList();
        var unknown = incoming.Except(stored, viewerComparer).ToList();
        var lapsed = stored.Where(p => p.IsSubscriber).Except(incoming, viewerComparer).ToList();

        foreach (var chatter in newSubscribers)
        {
            chatter.IsSubscriber = true;
        }

        // Already-flagged matches come first in the result, followed by the newly flagged ones.
        subscribers.AddRange(newSubscribers);

        foreach (var chatter in lapsed)
        {
            chatter.IsSubscriber = false;
        }

        return (subscribers, unknown);
    }

    /// <summary>
    /// Moderators are applied first and VIPs second, so a viewer on both lists ends up as Vip. A
    /// null vips list counts as empty, while moderators must not be null. Viewers not yet cached
    /// are inserted with the list's role. No events are raised.
    /// </summary>
    public void ApplyRoleLists(List<Viewer2> moderators, List<Viewer2> vips)
    {
        var stopwatch = Stopwatch.StartNew();
        var moderatorList = moderators.Select(ViewerExtensions.ToViewer).ToList();
        int moderatorsAdded = 0;
        int moderatorsKnown = 0;

        foreach (var moderator in moderatorList)
        {
            if (!cache.TryGetValue(moderator.Id, out var viewer))
            {
                moderator.Role = ViewerRole.Moderator;
                cache.TryAdd(moderator.Id, moderator);
                moderatorsAdded++;
            }
            else
            {
                moderatorsKnown++;
                if (viewer.Role != ViewerRole.Moderator)
                    viewer.Role = ViewerRole.Moderator;
            }
        }

        var vipList = vips?.Select(ViewerExtensions.ToViewer).ToList() ?? new List<Viewer>();
        int vipsAdded = 0;
        int vipsKnown = 0;

        foreach (var vip in vipList)
        {
            if (!cache.TryGetValue(vip.Id, out var viewer))
            {
                vipsAdded++;
                vip.Role = ViewerRole.Vip;
                cache.TryAdd(vip.Id, vip);
            }
            else
            {
                vipsKnown++;
                if (viewer.Role != ViewerRole.Vip)
                    viewer.Role = ViewerRole.Vip;
            }
        }

        // Any cached moderator or VIP that is on neither list drops to Viewer; other roles, such
        // as Broadcaster, are left alone. Matching uses the comparer, not references.
        var demoted = cache
            .Select(p => p.Value)
            .Where(p => p.Role == ViewerRole.Vip || p.Role == ViewerRole.Moderator)
            .Except(moderatorList, viewerComparer)
            .Except(vipList, viewerComparer)
            .ToList();

        foreach (var viewer in demoted)
        {
            viewer.Role = ViewerRole.Viewer;
        }

        stopwatch.Stop();
        // The counts are logged in the order moderators added, moderators known, VIPs added, VIPs
        // known, demoted.
        Log.Debug(string.Format("Roles applied in {0}ms ({1}/{2}/{3}/{4}/{5})",
            stopwatch.Elapsed.TotalMilliseconds, moderatorsAdded, moderatorsKnown, vipsAdded, vipsKnown, demoted.Count));
    }

    /// <summary>
    /// Returns only the viewers newly inserted by MergeViewers.
    /// </summary>
    public List<Viewer> ToViewers(List<Viewer2> viewers)
    {
        var chatters = viewers.Select(ViewerExtensions.ToViewer).ToList();
        return MergeViewers(chatters);
    }

    /// <summary>
    /// Matched viewers get their name, display, activity time, presence and any positive role
    /// refreshed, without changing the subscriber flag; unmatched ones are inserted as given.
    /// Updated listeners are notified before Changed listeners, and only the new entries are
    /// returned.
    /// </summary>
    public List<Viewer> MergeViewers(List<Viewer> viewers)
    {
        var added = new List<Viewer>();
        var updated = new List<Viewer>();

        foreach (var viewer in viewers)
        {
            if (cache.TryGetValue(viewer.Id, out var existing))
            {
                existing.Name = viewer.Name;
                existing.Display = viewer.Display;
                existing.LastActive = DateTime.Now;

                if (viewer.Role != existing.Role && viewer.Role > 0)
                    existing.Role = viewer.Role;

                existing.Platform = existing.Platform;
                existing.Present = true;
                updated.Add(existing);
            }
            else
            {
                cache.TryAdd(viewer.Id, viewer);
                added.Add(viewer);
            }
        }

        OnViewersUpdatedCaller(updated);
        OnViewersChangedCaller(added);
        return added;
    }

    /// <summary>
    /// Treats the input as a full snapshot of current chat. The lookup maps ids to settings; a
    /// viewer is ignored only when it has an entry that is not enabled, so viewers absent from the
    /// lookup are unignored. For example, cache {A, B} both present and input {B, C} update B,
    /// insert C, mark A absent, and return 1.
    /// </summary>
    public int UpdateViewers(List<Viewer2> viewers, Dictionary<string, ViewerSettings> lookup = null)
    {
        var added = new List<Viewer>();

        if (lookup == null)
            lookup = new Dictionary<string, ViewerSettings>();

        var toUpdate = new List<Viewer>();
        var chatters = viewers.Select(ViewerExtensions.ToViewer).ToList();
        var now = DateTime.Now;

        var storedChatters = cache.Select(p => p.Value).ToList();
        // Here Intersect yields the fresh conversions, so the loop below fetches the cached
        // instance by id and skips a match made only by name.
        var intersect = chatters.Intersect(storedChatters, viewerComparer).ToList();
        var newChatters = chatters.Except(intersect, viewerComparer).ToList();
        var inactiveChatters = storedChatters.Except(chatters, viewerComparer).ToList();

        foreach (var chatter in intersect)
        {
            if (!cache.TryGetValue(chatter.Id, out var viewer))
                continue;

            // The raw record is looked up again because the role and the settings key are read
            // from it rather than from the conversion.
            var source = viewers.First(p => p.GetId() == chatter.Id);

            viewer.Display = chatter.Display;
            viewer.LastActive = now;
            viewer.Present = true;
            // Unlike AddOrUpdate, the subscriber flag is copied as-is, so it can be cleared here.
            viewer.IsSubscriber = chatter.IsSubscriber;

            var role = source.GetRole();
            if (role > 0 && viewer.Role != role)
                viewer.Role = role;

            var ignored = lookup.ContainsKey(source.GetId()) && !lookup[source.GetId()].IsEnabled();
            if (viewer.IsIgnored != ignored)
                viewer.IsIgnored = ignored;

            toUpdate.Add(viewer);
        }

        foreach (var chatter in newChatters)
        {
            cache.TryAdd(chatter.Id, chatter);
            added.Add(chatter);
        }

        // Only viewers still marked present are reported, so repeated snapshots do not report the
        // same absence again.
        foreach (var bot in inactiveChatters)
        {
            if (cache.TryGetValue(bot.Id, out var viewer) && viewer.Present)
            {
                viewer.Present = false;
                toUpdate.Add(viewer);
            }
        }

        // Changed listeners are notified before Updated ones, the reverse of MergeViewers.
        OnViewersChangedCaller(added);
        OnViewersUpdatedCaller(toUpdate);

        return newChatters.Count;
    }

    public List<Viewer> GetAllViewers()
    {
        return cache
            .Select(p => p.Value)
            .ToList();
    }

    /// <summary>
    /// The key is the viewer id, the same key every insert uses.
    /// </summary>
    public bool TryGetViewer(string username, out Viewer viewer)
    {
        return cache.TryGetValue(username, out viewer);
    }

    /// <summary>
    /// Orders the entries by a fresh Guid each, which gives a random pick in O(n log n); returns
    /// null when the cache is empty.
    /// </summary>
    public Viewer GetRandomViewer(bool random = false)
    {
        return cache.Select(p => p.Value)
            .OrderBy(p => Guid.NewGuid())
            .FirstOrDefault();
    }

    /// <summary>
    /// Returns null when the id is not cached.
    /// </summary>
    public Viewer GetViewer(string userId)
    {
        if (cache.TryGetValue(userId, out var t))
            return t;

        return null;
    }

    /// <summary>
    /// An empty platform disables the platform filter. Names are compared ignoring case, and with
    /// duplicate names whichever entry the dictionary enumerates first is returned.
    /// </summary>
    public Viewer FindViewerByNameAndDisplay(string name, string platform = null)
    {
        return cache
            .Values.Where(p =>
                {
                    if (!string.IsNullOrEmpty(platform))
                        return string.Equals(p.Platform, platform, StringComparison.OrdinalIgnoreCase);

                    return true;
                })
            .FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Same as the name search, but it matches Display instead of Name.
    /// </summary>
    public Viewer FindViewerByDisplayAndPlatform(string name, string platform = null)
    {
        return cache
            .Values.Where(p =>
                {
                    if (!string.IsNullOrEmpty(platform))
                        return string.Equals(p.Platform, platform, StringComparison.OrdinalIgnoreCase);

                    return true;
                })
            .FirstOrDefault(p => string.Equals(p.Display, name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Returns null when the id is not cached.
    /// </summary>
    public Viewer GetViewerById(string id)
    {
        if (cache.TryGetValue(id, out var t))
            return t;

        return null;
    }

    /// <summary>
    /// Searches every platform; returns the first display match ignoring case, or null.
    /// </summary>
    public Viewer FindViewerByDisplay(string display)
    {
        return cache
            .Select(p => p.Value)
            .FirstOrDefault(p => string.Equals(p.Display, display, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Searches every platform; returns the first name match ignoring case, or null.
    /// </summary>
    public Viewer FindViewerByName(string username)
    {
        return cache
            .Select(p => p.Value)
            .FirstOrDefault(p => string.Equals(p.Name, username, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Refreshes only the activity time; presence is unchanged and no event is raised.
    /// </summary>
    public bool TouchViewer(string name)
    {
        if (cache.TryGetValue(name, out var viewer))
        {
            viewer.LastActive = DateTime.Now;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Clears the ignored flag without raising an event; returns null when the id is not cached.
    /// </summary>
    public Viewer UnmarkViewer(string username)
    {
        if (cache.TryGetValue(username, out var viewer))
        {
            Console.WriteLine(viewer.Name + " is not allowed to use due to expired cooldown");
            viewer.IsIgnored = false;
            return viewer;
        }

        return null;
    }

    /// <summary>
    /// Sets the ignored flag, raising an update only when push is true; returns null when the id is
    /// not cached.
    /// </summary>
    public Viewer MarkViewer(string username, bool push = false)
    {
        if (cache.TryGetValue(username, out var viewer))
        {
            viewer.IsIgnored = true;
            if (push)
                OnViewerUpdatedCaller(viewer);

            return viewer;
        }
        return null;
    }

    /// <summary>
    /// The checks run in order and the first granted one wins; if none grants, the result is
    /// whatever the Viewer permission flag says. For example, a moderator whose Moderator
    /// permission is off still passes when Viewer is on. Force-allowed viewers pass only while
    /// AllowForced is enabled.
    /// </summary>
    public bool HasPermission(Viewer viewer)
    {
        if (appSettings.AllowForced && viewer.IsForceAllowed)
            return true;

        if (viewer.Role == ViewerRole.Broadcaster && appSettings.Permissions.HasFlag(UserRoles.Broadcaster))
            return true;

        if (viewer.Role == ViewerRole.Moderator && appSettings.Permissions.HasFlag(UserRoles.Moderator))
            return true;

        if (viewer.IsSubscriber && appSettings.Permissions.HasFlag(UserRoles.Subscriber))
            return true;

        if (viewer.Role == ViewerRole.Vip && appSettings.Permissions.HasFlag(UserRoles.Vip))
            return true;

        if (viewer.IsFollower && appSettings.Permissions.HasFlag(UserRoles.Regular))
            return true;

        return appSettings.Permissions.HasFlag(UserRoles.Viewer);
    }

    /// <summary>
    /// Drops the assigned voice profile under the shared lock.
    /// </summary>
    public void ClearVoice(Viewer viewer)
    {
        lock (_lockObject)
        {
            viewer.Voice = null;
        }
    }

    public void SetVoice(Viewer viewer, VoiceProfile3 voice)
    {
        lock (_lockObject)
        {
            viewer.Voice = voice;
        }
    }

    /// <summary>
    /// Sets the profile and its id together under the lock, so no reader of the lock sees one
    /// without the other.
    /// </summary>
    public void SetVoiceWithId(Viewer viewer, VoiceProfile3 voice, Guid? voiceId)
    {
        lock (_lockObject)
        {
            viewer.Voice = voice;
            viewer.VoiceId = voiceId;
        }
    }

    /// <summary>
    /// Restores the configured default voice name and clears the profile.
    /// </summary>
    public void ResetVoice(Viewer viewer)
    {
        lock (_lockObject)
        {
            viewer.VoiceName = appSettings.DefaultVoice;
            viewer.Voice = null;
        }
    }

    public void ReleaseViewerLock(Viewer viewer)
    {
        lock (_lockObject)
        {
        }
    }

    /// <summary>
    /// Returns a new list, so later flag changes do not alter it.
    /// </summary>
    public List<Viewer> GetFlaggedViewers()
    {
        lock (_lockObject)
        {
            return cache.Values.Where(p => p.IsFlagged).ToList();
        }
    }

    public void ToggleFlagged(Viewer viewer)
    {
        lock (_lockObject)
        {
            viewer.IsFlagged = !viewer.IsFlagged;
        }
    }

    public void SetFlagged(Viewer viewer, bool state)
    {
        lock (_lockObject)
        {
            viewer.IsFlagged = state;
        }
    }

    /// <summary>
    /// Returns true only when the flag actually changed.
    /// </summary>
    public bool SetFollowerFlag(Viewer viewer, bool state)
    {
        bool status;

        lock (_lockObject)
        {
            if (viewer.IsFollower == state)
            {
                status = false;
            }
            else
            {
                viewer.IsFollower = state;
                status = true;
            }
        }
        return status;
    }

    /// <summary>
    /// Sets IsForceAllowed, the flag HasPermission checks together with AllowForced; returns true
    /// only when it changed.
    /// </summary>
    public bool SetSubscriberFlag(Viewer viewer, bool state)
    {
        bool status;

        lock (_lockObject)
        {
            if (viewer.IsForceAllowed == state)
            {
                status = false;
            }
            else
            {
                viewer.IsForceAllowed = state;
                status = true;
            }
        }
        return status;
    }

    public void SetVoiceLocked(Viewer viewer, VoiceProfile3 voice)
    {
        lock (_lockObject)
        {
        }
    }

    /// <summary>
    /// Stores a custom name under the lock; Name and Display are not touched.
    /// </summary>
    public void SetDisplayName(Viewer viewer, string name)
    {
        lock (_lockObject)
        {
            viewer.CustomName = name;
        }
    }

    #endregion Public

    #region Storage

    /// <summary>
    /// Returns null when the profile's routes equal those of a null profile. Otherwise it creates a
    /// preset titled with the given text, applies the voice to it, and returns the preset id. Load
    /// calls it only while converting unversioned files.
    /// </summary>
    private Guid? ResolveVoiceId(string display, VoiceProfile3 original)
    {
        if (VoiceProfile3.AreRoutesEqual(original, null))
            return default(Guid?);

        var preset = presetStore.AddItem(display);
        presetStore.ApplyVoice(preset, original);

        return new Guid?(preset.Id);
    }

    /// <summary>
    /// Reads the file, migrates its layout in place up to version 4, deserialises it, replaces the
    /// cache contents, and saves again if anything was migrated or defaulted. Exceptions from
    /// reading or parsing propagate, after the readers are closed.
    /// </summary>
    public void Load()
    {
        // A leftover temp file means an earlier save did not finish its swap; it is only logged
        // here.
        if (File.Exists(TempFilePath))
            Log.Error("Temporary viewer cache file found");

        // With no file yet, the loaded flag is set first so that SaveCache writes an empty file
        // instead of returning early.
        if (!File.Exists(ViewersFilePath))
        {
            isLoaded = true;
            SaveCache();
            return;
        }

        TextReader textReader = null;
        JsonTextReader jsonReader = null;
        bool store = false;
        JObject f;

        try
        {
            textReader = new StreamReader(ViewersFilePath);
            jsonReader = new JsonTextReader(textReader);

            f = (JObject)JToken.ReadFrom(jsonReader);

            f.TryGetValue("version", out var storageVersion);

            // An unversioned file is a top-level object of user entries. Each voice profile is
            // turned into a preset whose id goes under "u", the profile is removed, and the users
            // are rekeyed by id under "users" with version 2. The preset store is saved because
            // new presets were added.
            if (storageVersion == null || storageVersion.Type != JTokenType.Integer)
            {
                var chatters = new JObject();

                foreach (JToken entry in f.Children())
                {
                    // Each child is a JProperty, and enumerating it yields its single value, the
                    // user object.
                    var user = ((IEnumerable<JToken>)entry).First();
                    var voice = user["voiceProfile"].ToObject<VoiceProfile3>();
                    user["u"] = ResolveVoiceId(string.Format("{0}", user["voice"]), voice);
                    ((JObject)user).Remove("voiceProfile");
                    chatters.Add(user["id"].ToString(), user);
                }

                f = new JObject();
                f["version"] = 2;
                f["users"] = chatters;
                presetStore.Save();
            }

            // This step also runs right after the unversioned conversion, because storageVersion
            // still refers to the token read from the file. It moves three fields to single-letter
            // keys and sets R to an empty string.
            if (storageVersion == null || storageVersion.Type != JTokenType.Integer || storageVersion.Value<int>() == 2)
            {
                if (f.TryGetValue("users", out var viewers) && viewers.Type == JTokenType.Object)
                {
                    foreach (JProperty viewer in viewers)
                    {
                        var user = (JObject)viewer.Value;
                        var eh = user.Value<string>("overrideVoice");
                        var jt = user.Value<string>("name");
                        var ch = user.Value<string>("voice");

                        user.Remove("I");
                        user.Remove("name");
                        user.Remove("voice");

                        user["V"] = eh;
                        user["N"] = jt;
                        user["O"] = ch;
                        user["R"] = string.Empty;
                    }
                }

                f["version"] = 3;
                store = true;
                // Re-reading the version lets the next step see 3.
                f.TryGetValue("version", out storageVersion);
            }

            // Version 3 stores per-user history arrays. Each "chatters" entry becomes a past-voice
            // record and each "words" entry becomes an exported record. Both are written to their
            // own stores, and the arrays are removed from the user.
            if (storageVersion.Value<int>() == 3)
            {
                var newUserList = new List<VoiceRepository.PastVoice>();
                var newWordList = new List<ExportedViewer>();

                if (f.TryGetValue("users", out var users) && users.Type == JTokenType.Object)
                {
                    foreach (JProperty viewerPair in users)
                    {
                        var viewer = (JObject)viewerPair.Value;
                        var userId = viewer.Value<string>("I") ?? viewerPair.Name;

                        if (viewer.TryGetValue("chatters", out var voices) && voices.Type == JTokenType.Array)
                        {
                            foreach (JObject voiceEntry in (JArray)voices)
                            {
                                var userInfo = new VoiceRepository.PastVoice();
                                userInfo.Timestamp = voiceEntry.Value<DateTime>("cT");

                                var u = voiceEntry["u"].ToObject<VoiceProfile3>();
                                userInfo.VoiceName = u.Name;
                                userInfo.VoiceRate = u.Rate;
                                userInfo.VoicePitch = u.Pitch;
                                userInfo.UserId = userId;
                                userInfo.VoiceVolume = u.Volume;

                                newUserList.Add(userInfo);
                            }

                            viewer.Remove("chatters");
                        }

                        if (viewer.TryGetValue("words", out var words) && words.Type == JTokenType.Array)
                        {
                            foreach (JObject word in (JArray)words)
                            {
                                var wordInfo = new ExportedViewer();
                                var id = word.Value<string>("I");
                                wordInfo.SourceId = id;

                                var redemptionId = word.Value<string>("redemptionId");
                                wordInfo.Id = string.IsNullOrEmpty(redemptionId) ? id : redemptionId;

                                wordInfo.Timestamp = word.Value<DateTime>("time");
                                wordInfo.Name = word.Value<string>("naME");
                                wordInfo.Count = word.Value<int>("uses");
                                wordInfo.UserId = userId;

                                newWordList.Add(wordInfo);
                            }

                            viewer.Remove("words");
                        }
                    }

                    // Both stores are created, written and disposed within this step.
                    var newUsers = new VoiceRepository();
                    newUsers.AddPastVoices(newUserList);
                    newUsers.Dispose();

                    var newWords = new ChannelDatabase();
                    newWords.AddRedemptions(newWordList);
                    newWords.Dispose();
                }

                // Marking store makes the migrated file get rewritten once loading finishes.
                f["version"] = 4;
                store = true;
                f.TryGetValue("version", out storageVersion);
            }
        }
        finally
        {
            if (jsonReader != null)
                jsonReader.Close();

            if (textReader != null)
                textReader.Close();
        }

        // A file that deserialises to null falls back to an empty model and is rewritten.
        var viewerModel = f.ToObject<ViewerCacheFile>(SerializationHelper.ReadSerializer);

        if (viewerModel == null)
        {
            viewerModel = new ViewerCacheFile();
            store = true;
        }

        // The cache is cleared and refilled under the lock before the loaded flag is set.
        lock (_lockObject)
        {
            instanceVersion = viewerModel.Version;
            cache.Clear();

            foreach (KeyValuePair<string, Viewer> pair in viewerModel.Users)
            {
                cache.TryAdd(pair.Key, pair.Value);
            }

            ViewersChanged?.Invoke(this, viewerModel.Users.Values.ToList());
        }

        isLoaded = true;

        if (store)
            SaveCache();
    }

    /// <summary>
    /// Does nothing until Load has finished. A named mutex serialises writers across processes;
    /// backslashes are stripped because Windows treats a backslash in a kernel object name as a
    /// namespace separator.
    /// </summary>
    public void SaveCache()
    {
        if (!isLoaded)
            return;

        var stopwatch = Stopwatch.StartNew();

        using (var mtx = new Mutex(false, ViewersFilePath.Replace("\\", "")))
        {
            var hasHandle = false;

            try
            {
                hasHandle = mtx.WaitOne();

                // The dictionary is copied so that serialisation enumerates a fixed set; the
                // Viewer objects themselves are shared with the cache.
                var store = new ViewerCacheFile
                {
                    Version = instanceVersion,
                    Users = new Dictionary<string, Viewer>(cache)
                };

                // Writing to a temp file and then swapping keeps the last good file intact if the
                // write fails; File.Replace also keeps the previous file as the backup, and the
                // first save moves the temp file instead.
                using (var file = new StreamWriter(TempFilePath, false))
                {
                    SerializationHelper.WriteSerializer.Serialize(file, store);
                    file.Flush();
                }

                if (File.Exists(ViewersFilePath))
                    File.Replace(TempFilePath, ViewersFilePath, BackupFilePath);
                else
                    File.Move(TempFilePath, ViewersFilePath);
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown; a temp file left behind is reported by the
                // next Load.
                Log.Error("Error occured storing file: " + ex.Message);
            }
            finally
            {
                if (hasHandle)
                    mtx.ReleaseMutex();
            }
        }

        stopwatch.Stop();
        Log.Debug(string.Format("Stored info in {0}ms", stopwatch.Elapsed.TotalMilliseconds));
    }

    #endregion Storage

    /// <summary>
    /// Root object of the cache file. Its defaults apply when Load creates an empty model, which
    /// gives version 2 and no users.
    /// </summary>
    internal class ViewerCacheFile
    {
        [JsonProperty("version")]
        public int Version { get; set; } = 2;

        /// <summary>
        /// Set when the object is constructed, so each SaveCache stamps the time of that save.
        /// </summary>
        [JsonProperty("t")]
        public DateTime SavedAt { get; set; } = DateTime.Now;

        [JsonProperty("users")]
        public Dictionary<string, Viewer> Users { get; set; } = new Dictionary<string, Viewer>();
    }
}
