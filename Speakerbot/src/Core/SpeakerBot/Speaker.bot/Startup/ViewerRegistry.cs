/*
 * Keeps an in-memory map of chat viewers keyed by Id, merges incoming chat messages and role lists
 * into it, and writes it to a JSON state file. The update methods share one static lock and raise
 * ViewerChanged for a single new viewer or ViewersChanged for a batch. The bulk diff methods match
 * viewers through DelegateEqualityComparer, so the same viewer is recognized whether it arrives as
 * a message or as a stored record. LoadFromLocalDatabase must run before SaveState has any effect:
 * it migrates older file layouts step by step to the current one, fills the map, and then allows
 * saving.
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
using System.Runtime.CompilerServices;
using System.Threading;
using Twitch.Common.Enums;

/**
 * Class ViewerRegistry
 * <summary>
 * Keeps track of the viewers seen in chat and persists their state.
 * </summary>
 */
public class ViewerRegistry
{
    /// <summary>
    /// Read from the state file on load and written back on every save; stays 0 if no file existed.
    /// </summary>
    private int _version;
    private readonly TtsSettings _settings;
    private readonly SpeakerPersistence _deviceStore;

    /// <summary>
    /// Static, so every ViewerRegistry instance and the static file paths share this one lock.
    /// </summary>
    private static readonly object _lock;

    [JsonIgnore]
    private static bool _loaded;

    [JsonIgnore]
    private static readonly JsonSerializerSettings _jsonSettings;

    [JsonIgnore]
    private static readonly JsonSerializer _jsonSerializer;

    public event EventHandler<Viewer> ViewerChanged;

    public event EventHandler<IList<Viewer>> ViewersChanged;

    /// <summary>
    /// Keyed by viewer Id; each method that adds an entry uses the viewer's own Id as the key.
    /// </summary>
    private readonly IDictionary<string, Viewer> _viewers = new Dictionary<string, Viewer>();

    /// <summary>
    /// Equality prefers Id and falls back to a case-insensitive Name; the hash uses Name alone, and
    /// a null Name hashes to 0.
    /// </summary>
    private readonly DelegateEqualityComparer<Viewer> _viewerComparer =
        new DelegateEqualityComparer<Viewer>(ViewersEqual, viewer => viewer.Name == null ? 0 : viewer.Name.GetHashCode());

    public ViewerRegistry(TtsSettings settings, SpeakerPersistence deviceStore)
    {
        _settings = settings;
        _deviceStore = deviceStore;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Viewer AddOrUpdateViewer(ChatMessage2 message)
    {
        // Event handlers run while _lock is held; Monitor locks are reentrant, so a handler on the
        // same thread may call back into the registry.
        lock (_lock)
        {
            if (_viewers.TryGetValue(message.Id, out var existing))
            {
                existing.Name = message.Name;

                // A role is copied only when it is above the enum default, so a message that
                // carries no role never demotes a known viewer.
                if (message.Role > default(ViewerRole))
                {
                    existing.Role = message.Role;
                }

                existing.Display = message.Display;
                existing.LastActive = DateTime.Now;
                existing.Present = true;
                existing.Subscribed = message.Subscribed;
                existing.Type = Module.s<string>(1979710131);
                existing.RecordUpdate(Module.t<string>(1092418182));

                return existing;
            }

            // Only a viewer that did not exist raises ViewerChanged; updates to an existing viewer
            // return silently.
            var viewer = new Viewer(message);

            _viewers.Add(viewer.Id, viewer);

            ViewerChanged?.Invoke(this, viewer);

            return viewer;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Viewer ApplyViewer(Viewer viewer)
    {
        lock (_lock)
        {
            // Same merge as AddOrUpdateViewer, but the source is a Viewer, and its Subscribed flag
            // is not copied.
            if (_viewers.TryGetValue(viewer.Id, out var existing))
            {
                existing.Name = viewer.Name;

                if (viewer.Role > default(ViewerRole))
                {
                    existing.Role = viewer.Role;
                }

                existing.Display = viewer.Display;
                existing.LastActive = DateTime.Now;
                existing.Present = true;
                existing.Type = existing.Type;
                existing.RecordUpdate(Module.p<string>(-483006766));

                return existing;
            }

            _viewers.Add(viewer.Id, viewer);

            ViewerChanged?.Invoke(this, viewer);

            return viewer;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Viewer RefreshViewer(Viewer viewer)
    {
        lock (_lock)
        {
            if (_viewers.TryGetValue(viewer.Id, out var existing))
            {
                // For a known viewer only the role can change; name, presence and activity stay as
                // they are.
                if (viewer.Role > default(ViewerRole))
                {
                    existing.Role = viewer.Role;
                    existing.RecordUpdate(Module.q<string>(-198183670));
                }

                return existing;
            }

            // A viewer first seen here is stored as absent and never active, unlike the
            // chat-driven add methods.
            viewer.LastActive = default;
            viewer.Present = false;

            _viewers.Add(viewer.Id, viewer);

            ViewerChanged?.Invoke(this, viewer);

            return viewer;
        }
    }

    private static bool ViewersEqual(Viewer left, Viewer right)
    {
        // Returns false even when both are null, so null entries never match anything.
        if (left == null || right == null)
        {
            return false;
        }

        if (ReferenceEquals(left, right))
        {
            return true;
        }

        if (left.GetType() != right.GetType())
        {
            return false;
        }

        // Without an Id on either side, Name decides, ignoring case; with both Ids present, Ids
        // must match exactly and names are ignored.
        if (string.IsNullOrEmpty(left.Id) || string.IsNullOrEmpty(right.Id))
        {
            return string.Equals(left.Name, right.Name, StringComparison.OrdinalIgnoreCase);
        }

        return left.Id == right.Id;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public (List<Viewer> Existing, List<Viewer> Added) ComputeViewerDiff(List<ChatMessage2> messages)
    {
        var watch = Stopwatch.StartNew();

        // Messages without a name are dropped before matching.
        var incoming = messages.Where(message => !string.IsNullOrEmpty(message.Name))
            .Select(message => ViewerExtensions.ToViewer(message)).ToList();
        var all = _viewers.Select(pair => pair.Value).ToList();
        // Intersect yields the registered instances, not the new ones, so updates below change
        // stored viewers. For example, with registry {A, B} and messages {B, C}: existing is [B],
        // added is [C], and A goes offline.
        var existing = all.Intersect(incoming, _viewerComparer).ToList();
        // Viewers in added are fresh objects that are not yet in _viewers; the caller must
        // register them, for example through AddNewViewers.
        var added = incoming.Except(existing, _viewerComparer).ToList();
        var toOffline = all.Except(incoming, _viewerComparer).ToList();

        foreach (var viewer in existing)
        {
            viewer.LastActive = DateTime.Now;
            viewer.Present = true;
        }

        foreach (var viewer in added)
        {
            viewer.LastActive = DateTime.Now;
            viewer.Present = true;
        }

        // Only this method marks registered viewers who are absent from the list as not present.
        foreach (var viewer in toOffline)
        {
            viewer.Present = false;
        }

        watch.Stop();

        Console.WriteLine(string.Format(Module.p<string>(-437545298), watch.Elapsed.TotalMilliseconds));

        return (existing, added);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public (List<Viewer> Existing, List<Viewer> Added) ComputeViewerPresence(List<ChatMessage2> messages, bool present = true)
    {
        var watch = Stopwatch.StartNew();

        var incoming = messages.Where(message => !string.IsNullOrEmpty(message.Name))
            .Select(message => ViewerExtensions.ToViewer(message)).ToList();
        // Same matching as ComputeViewerDiff, but viewers missing from the list are left
        // untouched, and both groups get the given presence value.
        var existing = _viewers.Select(pair => pair.Value).ToList().Intersect(incoming, _viewerComparer).ToList();
        var added = incoming.Except(existing, _viewerComparer).ToList();

        foreach (var viewer in existing)
        {
            viewer.LastActive = DateTime.Now;
            viewer.Present = present;
        }

        foreach (var viewer in added)
        {
            viewer.LastActive = DateTime.Now;
            viewer.Present = present;
        }

        watch.Stop();

        Console.WriteLine(string.Format(Module.r<string>(-1342464265), watch.Elapsed.TotalMilliseconds));

        return (existing, added);
    }

    public (List<Viewer> Subscribers, List<Viewer> Unknown) UpdateSubscribers(List<ChatMessage2> subscriptions)
    {
        var incoming = subscriptions.Select(message => ViewerExtensions.ToViewer(message)).ToList();
        var all = _viewers.Select(pair => pair.Value).ToList();
        // Example: registry A (subscribed), B (not subscribed), C (subscribed); list {A, B, D}.
        // subscribers is [A], newSubscribers is [B], unknown is [D], formerSubscribers is [C].
        var subscribers = all.Where(viewer => viewer.Subscribed).Intersect(incoming, _viewerComparer).ToList();
        var newSubscribers = all.Where(viewer => !viewer.Subscribed).Intersect(incoming, _viewerComparer).ToList();
        var unknown = incoming.Except(all, _viewerComparer).ToList();
        var formerSubscribers = all.Where(viewer => viewer.Subscribed).Except(incoming, _viewerComparer).ToList();

        foreach (var viewer in newSubscribers)
        {
            viewer.Subscribed = true;
        }

        // The returned list has the viewers who were already subscribed first, followed by the
        // newly subscribed ones.
        subscribers.AddRange(newSubscribers);

        foreach (var viewer in formerSubscribers)
        {
            // Registered subscribers missing from the list lose their flag; unknown entries are
            // only returned, never stored.
            viewer.Subscribed = false;
        }

        return (subscribers, unknown);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SyncViewers(List<ChatMessage2> mods, List<ChatMessage2> vips)
    {
        lock (_lock)
        {
        var watch = Stopwatch.StartNew();

        // mods must not be null; vips may be null and is then treated as empty.
        var moderators = mods.Select(message => ViewerExtensions.ToViewer(message)).ToList();
        var addedModerators = 0;
        var updatedModerators = 0;

        // A moderator not yet known is stored directly with the Moderator role; no change event is
        // raised for it.
        foreach (var moderator in moderators)
        {
            if (_viewers.TryGetValue(moderator.Id, out var existing))
            {
                if (existing.Role != ViewerRole.Moderator)
                {
                    existing.Role = ViewerRole.Moderator;
                    updatedModerators++;
                }

                continue;
            }

            addedModerators++;
            moderator.Role = ViewerRole.Moderator;
            _viewers.Add(moderator.Id, moderator);
        }

        var vipViewers = vips?.Select(message => ViewerExtensions.ToViewer(message)).ToList() ?? new List<Viewer>();
        var addedVips = 0;
        var updatedVips = 0;

        // VIPs are applied after moderators, so an Id in both lists ends up as Vip, including one
        // just added by the moderator loop.
        foreach (var vip in vipViewers)
        {
            if (_viewers.TryGetValue(vip.Id, out var existing))
            {
                if (existing.Role != ViewerRole.Vip)
                {
                    existing.Role = ViewerRole.Vip;
                    updatedVips++;
                }

                continue;
            }

            addedVips++;
            vip.Role = ViewerRole.Vip;
            _viewers.Add(vip.Id, vip);
        }

        // Any moderator or VIP found in neither list is demoted to Viewer; broadcasters are never
        // touched here.
        var demoted = _viewers.Select(pair => pair.Value)
            .Where(viewer => viewer.Role == ViewerRole.Moderator || viewer.Role == ViewerRole.Vip)
            .Except(moderators, _viewerComparer)
            .Except(vipViewers, _viewerComparer)
            .ToList();

        foreach (var viewer in demoted)
        {
            viewer.Role = ViewerRole.Viewer;
        }

        watch.Stop();

        Log.Debug(string.Format(Module.t<string>(-1616844526), watch.Elapsed.TotalMilliseconds,
            addedModerators, updatedModerators, addedVips, updatedVips, demoted.Count));
        }
    }

    public List<Viewer> MergeViewers(List<ChatMessage2> messages)
    {
        // Every message is converted and merged, including ones without a name.
        var viewers = messages.Select(message => ViewerExtensions.ToViewer(message)).ToList();

        return AddNewViewers(viewers);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<Viewer> AddNewViewers(List<Viewer> viewers)
    {
        var added = new List<Viewer>();

        lock (_lock)
        {
        foreach (var viewer in viewers)
        {
            // A known viewer is refreshed in place and is not counted as added; its role changes
            // only when the incoming role is above the default.
            if (_viewers.TryGetValue(viewer.Id, out var existing))
            {
                existing.Name = viewer.Name;
                existing.Display = viewer.Display;

                if (viewer.Role > default(ViewerRole))
                {
                    existing.Role = viewer.Role;
                }

                existing.LastActive = DateTime.Now;
                existing.Present = true;
                existing.Type = existing.Type;
                existing.RecordUpdate(Module.r<string>(-525910152));
                continue;
            }

            // New viewers are stored as given, without setting presence or activity time.
            _viewers.Add(viewer.Id, viewer);
            added.Add(viewer);
        }
        }

        // The batch event fires after the lock is released, and only when something was actually
        // added.
        if (added.Count > 0)
        {
            ViewersChanged?.Invoke(this, added);
        }

        return added;
    }

    public void ApplyViewerUpdates(List<ChatMessage2> messages, Dictionary<string, ViewerRecord> timedOutViewers = null)
    {
        // A null map means no viewer in the list counts as timed out.
        if (timedOutViewers == null)
        {
            timedOutViewers = new Dictionary<string, ViewerRecord>();
        }

        lock (_lock)
        {
            // Messages split the registry three ways: known ones are updated, messages with no
            // match are added, and registered viewers with no message are marked absent.
            var known = _viewers.Values
                .Where(viewer => messages.Any(message => string.Equals(viewer.Id, message.Id)))
                .ToList();
            // This query is deferred, so each message is checked against the map as it stands
            // during the loop below; a repeated Id in messages is therefore added only once.
            var unknown = messages
                .Where(message => _viewers.Values.All(viewer => !string.Equals(message.Id, viewer.Id)));
            var missing = _viewers.Values
                .Where(viewer => messages.All(message => !string.Equals(viewer.Id, message.Id)))
                .ToList();

            foreach (var viewer in known)
            {
                if (!_viewers.TryGetValue(viewer.Id, out var existing))
                {
                    continue;
                }

                // If messages repeat an Id, the first one wins.
                var message = messages.First(item => item.Id == viewer.Id);
                var userId = message.Id;

                existing.Display = message.Display;
                existing.Subscribed = message.Subscribed;
                // TimedOut is true only when the map has a record for this Id and that record
                // reports itself as not active.
                existing.TimedOut = timedOutViewers.ContainsKey(userId) && !timedOutViewers[userId].IsActive();
                // Unlike the other merge methods, the role here is overwritten unconditionally,
                // even with the default value.
                existing.Role = message.Role;
                existing.LastActive = DateTime.Now;
                existing.Present = true;
            }

            var newViewers = new List<Viewer>();

            foreach (var message in unknown)
            {
                var viewer = new Viewer(message);

                _viewers.Add(viewer.Id, viewer);
                newViewers.Add(viewer);
            }

            if (newViewers.Count > 0)
            {
                // Raised inside the lock, with only the viewers created in this call.
                ViewersChanged?.Invoke(this, newViewers);
            }

            foreach (var viewer in missing)
            {
                if (_viewers.TryGetValue(viewer.Id, out var existing))
                {
                    existing.Present = false;
                }
            }
        }
    }

    public List<Viewer> GetAllViewers()
    {
        lock (_lock)
        {
            // Returns a copy of the values; the Viewer objects themselves are shared with the
            // registry.
            return _viewers.Values.ToList();
        }
    }

    public Viewer GetRandomViewer(bool ignored = false)
    {
        lock (_lock)
        {
            // Ordering by a new Guid shuffles present viewers; returns null when nobody is
            // present.
            return _viewers.Values.Where(viewer => viewer.Present)
                .OrderBy(viewer => Guid.NewGuid()).FirstOrDefault();
        }
    }

    public Viewer FindViewerById(string id)
    {
        lock (_lock)
        {
            // A null id makes the dictionary throw rather than return null.
            return _viewers.TryGetValue(id, out var viewer) ? viewer : null;
        }
    }

    public Viewer FindViewerByDisplayName(string displayName)
    {
        lock (_lock)
        {
            // Case-insensitive; if several viewers share a display name, the first in dictionary
            // order is returned.
            return _viewers.Values
                .FirstOrDefault(viewer => string.Equals(viewer.Display, displayName, StringComparison.OrdinalIgnoreCase));
        }
    }

    public Viewer FindViewerByName(string viewerName)
    {
        lock (_lock)
        {
            return _viewers.Values
                .FirstOrDefault(viewer => string.Equals(viewer.Name, viewerName, StringComparison.OrdinalIgnoreCase));
        }
    }

    public bool TouchViewer(string id)
    {
        lock (_lock)
        {
            // Returns false for an unknown Id, so the caller can tell whether anything was
            // touched.
            if (!_viewers.TryGetValue(id, out var viewer))
            {
                return false;
            }

            viewer.LastActive = DateTime.Now;

            return true;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ClearTimeout(string id)
    {
        lock (_lock)
        {
            // An unknown Id is ignored without logging.
            if (!_viewers.TryGetValue(id, out var viewer))
            {
                return;
            }

            viewer.TimedOut = false;

            Console.WriteLine(viewer.Name + Module.p<string>(1022766681));
        }
    }

    public Viewer TimeOutViewerByName(string viewerName)
    {
        lock (_lock)
        {
            // Case-insensitive match on Name; returns null when no viewer matches.
            var viewer = _viewers.Values
                .FirstOrDefault(item => string.Equals(item.Name, viewerName, StringComparison.OrdinalIgnoreCase));

            if (viewer != null)
            {
                viewer.TimedOut = true;
            }

            return viewer;
        }
    }

    public Viewer TimeOutViewerById(string id)
    {
        lock (_lock)
        {
            // TryGetValue leaves viewer null when the Id is unknown, so the method returns null.
            if (_viewers.TryGetValue(id, out var viewer))
            {
                viewer.TimedOut = true;
            }

            return viewer;
        }
    }

    public bool IsPermitted(Viewer viewer)
    {
        // Checks run in order and the first match grants access. Example: a broadcaster with
        // permissions lacking Broadcaster but including Viewer still passes at the final line.
        var permissions = _settings.Permissions;

        // The Forced flag bypasses every role check, but only while AllowForced is on.
        if (_settings.AllowForced && viewer.Forced)
        {
            return true;
        }

        if (viewer.Role == ViewerRole.Broadcaster && permissions.HasFlag(UserRoles.Broadcaster))
        {
            return true;
        }

        if (viewer.Role == ViewerRole.Moderator && permissions.HasFlag(UserRoles.Moderator))
        {
            return true;
        }

        // Subscription is a flag rather than a role, so a subscribed moderator can pass through
        // either check.
        if (viewer.Subscribed && permissions.HasFlag(UserRoles.Subscriber))
        {
            return true;
        }

        if (viewer.Role == ViewerRole.Vip && permissions.HasFlag(UserRoles.Vip))
        {
            return true;
        }

        if (viewer.Regular && permissions.HasFlag(UserRoles.Regular))
        {
            return true;
        }

        // The fallback for everyone, including viewers who matched a role but whose flag is not
        // enabled.
        return permissions.HasFlag(UserRoles.Viewer);
    }

    public void ClearLastVoice(Viewer viewer)
    {
        lock (_lock)
        {
            // Viewer fields are written under _lock so they do not change while SaveState copies
            // the map.
            viewer.LastVoice = null;
        }
    }

    public void SetLastVoice(Viewer viewer, VoicePreset voice)
    {
        lock (_lock)
        {
            viewer.LastVoice = voice;
        }
    }

    public void SetLastVoiceDevice(Viewer viewer, VoicePreset voice, Guid? device)
    {
        lock (_lock)
        {
            viewer.LastVoice = voice;
            viewer.LastVoiceDevice = device;
        }
    }

    public void ResetVoice(Viewer viewer)
    {
        lock (_lock)
        {
            // Sets the voice back to the configured default and clears the last-used voice.
            viewer.Voice = _settings.DefaultVoice;
            viewer.LastVoice = null;
        }
    }

    public void EnterViewerLock(Viewer viewer)
    {
        lock (_lock)
        {
        }
    }

    public List<Viewer> GetIgnoredViewers()
    {
        lock (_lock)
        {
            return _viewers.Values.Where(viewer => viewer.Ignored).ToList();
        }
    }

    public void ToggleIgnored(Viewer viewer)
    {
        lock (_lock)
        {
            viewer.Ignored = !viewer.Ignored;
        }
    }

    public void SetIgnored(Viewer viewer, bool ignored)
    {
        lock (_lock)
        {
            viewer.Ignored = ignored;
        }
    }

    public bool SetRegular(Viewer viewer, bool regular)
    {
        lock (_lock)
        {
            // Returns false when the value is already set, so callers can skip follow-up work.
            if (viewer.Regular == regular)
            {
                return false;
            }

            viewer.Regular = regular;
            return true;
        }
    }

    public bool SetForced(Viewer viewer, bool forced)
    {
        lock (_lock)
        {
            // Returns false when the value is already set, so callers can skip follow-up work.
            if (viewer.Forced == forced)
            {
                return false;
            }

            viewer.Forced = forced;
            return true;
        }
    }

    public void HoldViewerVoice(Viewer viewer, VoicePreset voice)
    {
        lock (_lock)
        {
        }
    }

    public void SetNickname(Viewer viewer, string nickname)
    {
        lock (_lock)
        {
            viewer.Nickname = nickname;
        }
    }

    private static string StateFilePath
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => FileArchiver.CombineWithOutput(Module.r<string>(-1962906492));
    }

    private static string TempFilePath
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => FileArchiver.CombineWithOutput(Module.t<string>(1401722293));
    }

    private static string BackupFilePath
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => FileArchiver.CombineWithOutput(Module.p<string>(-635625550));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadFromLocalDatabase()
    {
        // SaveState writes this temp file and then moves it over the state file, so a temp file
        // found here means an earlier save never completed its final step; it is logged, not used.
        if (File.Exists(TempFilePath))
        {
            Log.Error(Module.q<string>(-1481424915));
        }
        // With no state file, the current map is written at once to create one.
        if (!File.Exists(StateFilePath))
        {
            _loaded = true;
            SaveState();
            return;
        }

        var needsSave = false;
        TextReader streamReader = null;
        JsonTextReader textReader = null;
        JObject jObject;

        try
        {
            streamReader = new StreamReader(StateFilePath);
            textReader = new JsonTextReader(streamReader);
            jObject = (JObject)JToken.ReadFrom(textReader);

            jObject.TryGetValue(Module.t<string>(-1502428356), out var version);

            var upgradeFromVersion2 = false;

            // A missing or non-integer version marks the oldest layout, in which the root holds
            // the users directly. Each user gets a device entry created from its stored voice,
            // loses one property, and is re-keyed by one of its own fields.
            if (version == null || version.Type != JTokenType.Integer)
            {
                var previousViewers = new JObject();

                foreach (var token in (IEnumerable<JToken>)jObject)
                {
                    var user = Enumerable.First(token);
                    var voice = user[Module.q<string>(-1868019830)].ToObject<VoicePreset>();

                    user[Module.r<string>(1735713635)] = AssignVoiceDevice(
                        string.Format(Module.s<string>(1742265789), user[Module.t<string>(1402262372)]), voice);

                    ((JObject)user).Remove(Module.s<string>(-1897973418));

                    // JObject.Add throws if two users produce the same key.
                    previousViewers.Add(user[Module.s<string>(-373109848)].ToString(), user);
                }

                // The root is rebuilt with the integer 2 and the converted users, and then handled
                // by the version-2 step below.
                jObject = new JObject();
                jObject[Module.q<string>(1638329356)] = 2;
                jObject[Module.r<string>(-2045251124)] = previousViewers;

                // AssignVoiceDevice added speakers to the device store above; saving here persists
                // them.
                _deviceStore.Save();

                upgradeFromVersion2 = true;
            }
            else if (version.Value<int>() == 2)
            {
                upgradeFromVersion2 = true;
            }

            if (upgradeFromVersion2)
            {
                if (jObject.TryGetValue(Module.t<string>(1634335186), out var users) && users.Type == JTokenType.Object)
                {
                    foreach (var token in (IEnumerable<JToken>)users)
                    {
                        // Three string values are read first, their properties removed, and the
                        // values written back under the current names; one more property is set to
                        // a fixed string.
                        var user = (JObject)((JProperty)token).Value;

                        var first = user.Value<string>(Module.t<string>(816139468));
                        var second = user.Value<string>(Module.p<string>(-1025676841));
                        var third = user.Value<string>(Module.q<string>(-2005370860));

                        user.Remove(Module.p<string>(127140252));
                        user.Remove(Module.t<string>(1750371593));
                        user.Remove(Module.p<string>(-421914636));

                        user[Module.p<string>(127140252)] = first;
                        user[Module.t<string>(-802969440)] = second;
                        user[Module.p<string>(479821006)] = third;
                        user[Module.s<string>(-620264063)] = Module.r<string>(-1353518083);
                    }
                }

                // Bumps the stored version and re-reads it, so the version-3 step below runs in
                // the same load.
                jObject[Module.s<string>(1905784236)] = 3;

                jObject.TryGetValue(Module.r<string>(-1879443854), out version);
                needsSave = true;
            }

            // Version 3 keeps voice history and redemptions inside each user; this step moves them
            // into separate stores and removes the arrays from the user objects.
            if (version.Value<int>() == 3)
            {
                if (jObject.TryGetValue(Module.r<string>(-2045251124), out var users) && users.Type == JTokenType.Object)
                {
                    var voiceEntries = new List<VoiceHistory.VoiceEntry>();
                    var redemptions = new List<RewardRedemptionStore.RewardRedemption>();

                    foreach (var token in (IEnumerable<JToken>)users)
                    {
                        var user = (JObject)((JProperty)token).Value;
                        var userId = user.Value<string>(Module.s<string>(1565284380));

                        if (user.TryGetValue(Module.t<string>(-1963873589), out var history) && history.Type == JTokenType.Array)
                        {
                            foreach (var historyToken in (JArray)history)
                            {
                                var item = (JObject)historyToken;
                                var entry = new VoiceHistory.VoiceEntry();

                                entry.UserId = userId;
                                entry.Timestamp = item.Value<DateTime>(Module.p<string>(-123941199));

                                var preset = item[Module.q<string>(341196607)].ToObject<VoicePreset>();

                                entry.VoiceName = preset.Name;
                                entry.VoiceRate = preset.Rate;
                                entry.VoicePitch = preset.Pitch;
                                entry.VoiceVolume = preset.Volume;

                                voiceEntries.Add(entry);
                            }

                            user.Remove(Module.q<string>(-97096663));
                        }

                        if (user.TryGetValue(Module.s<string>(-1801528989), out var redeemed) && redeemed.Type == JTokenType.Array)
                        {
                            foreach (var redemptionToken in (JArray)redeemed)
                            {
                                var item = (JObject)redemptionToken;
                                var redemption = new RewardRedemptionStore.RewardRedemption();

                                redemption.UserId = userId;

                                var firstId = item.Value<string>(Module.s<string>(1565284380));
                                var secondId = item.Value<string>(Module.q<string>(1434615540));

                                // Entries with a second id store both a redemption id and a reward
                                // id; entries without one hold only the reward id. For example,
                                // {first "x", second "y"} gives RedemptionId "x" and RewardId "y",
                                // while {first "x"} gives RewardId "x".
                                if (!string.IsNullOrEmpty(secondId))
                                {
                                    redemption.RedemptionId = firstId;
                                    redemption.RewardId = secondId;
                                }
                                else
                                {
                                    redemption.RewardId = firstId;
                                }

                                redemption.RewardName = item.Value<string>(Module.t<string>(-802969440));
                                redemption.Cost = item.Value<int>(Module.q<string>(-524587111));
                                redemption.RedeemedAt = item.Value<DateTime>(Module.p<string>(1389371979));

                                redemptions.Add(redemption);
                            }

                            user.Remove(Module.s<string>(-1801528989));
                        }
                    }

                    // Each store is filled in one bulk call and disposed immediately, before the
                    // registry itself is saved.
                    var voiceHistory = new VoiceHistory();
                    voiceHistory.InsertBulk(voiceEntries);
                    voiceHistory.Dispose();

                    var redemptionStore = new RewardRedemptionStore();
                    redemptionStore.AddRedemptions(redemptions);
                    redemptionStore.Dispose();
                }

                jObject[Module.s<string>(1905784236)] = 4;

                jObject.TryGetValue(Module.p<string>(-1262833748), out version);
                needsSave = true;
            }
        }
        finally
        {
            // The readers are closed before conversion; a parse or migration exception propagates
            // after they are closed.
            textReader?.Close();
            streamReader?.Close();
        }

        // Deserializes the migrated JSON with the shared read settings; a null result is replaced
        // by an empty state, which is then saved.
        var state = jObject.ToObject<ViewerStateFile>(JsonConfig.ReadSerializer);

        if (state == null)
        {
            state = new ViewerStateFile();
            needsSave = true;
        }

        lock (_lock)
        {
            _version = state.Version;

            // The map is replaced rather than merged, so viewers added before loading are
            // discarded.
            _viewers.Clear();

            foreach (var pair in state.Users)
            {
                _viewers.Add(pair.Key, pair.Value);
            }

            ViewersChanged?.Invoke(this, state.Users.Values.ToList());
        }

        _loaded = true;

        if (needsSave)
        {
            // A migrated file is written back at once, so each migration runs at most once.
            SaveState();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveState()
    {
        // Before loading, saving is a no-op; otherwise an empty map would overwrite the stored
        // file.
        if (!_loaded)
        {
            return;
        }

        var stopwatch = Stopwatch.StartNew();

        // The named mutex is derived from the state path, so any process using the same name waits
        // its turn to write.
        using (var mutex = new Mutex(false, StateFilePath.Replace(Module.q<string>(1587400902), "")))
        {
            var acquired = false;

            try
            {
                acquired = mutex.WaitOne();

                ViewerStateFile data;

                // Only the dictionary copy is made under _lock; serialization then reads the
                // shared Viewer objects outside it.
                lock (_lock)
                {
                    data = new ViewerStateFile
                    {
                        Version = _version,
                        Users = new Dictionary<string, Viewer>(_viewers)
                    };
                }

                // Writing to a temp file first means a failure partway through leaves the existing
                // state file intact.
                using (var streamWriter = new StreamWriter(TempFilePath, false))
                {
                    JsonConfig.WriteSerializer.Serialize(streamWriter, data);

                    streamWriter.Flush();
                }

                if (File.Exists(StateFilePath))
                {
                    // File.Replace swaps the files and keeps the previous state file as the
                    // backup; Move is used when there is nothing to replace.
                    File.Replace(TempFilePath, StateFilePath, BackupFilePath);
                }
                else
                {
                    File.Move(TempFilePath, StateFilePath);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so callers never see a failed save.
                Log.Error(Module.p<string>(-719888073) + ex.Message);
            }
            finally
            {
                // The mutex is released only if it was acquired, because releasing an unowned
                // mutex throws.
                if (acquired)
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        stopwatch.Stop();

        Log.Debug(string.Format(Module.p<string>(-1850965291), stopwatch.Elapsed.TotalMilliseconds));
    }

    static ViewerRegistry()
    {
        _lock = new object();
        _loaded = false;

        var settings = new JsonSerializerSettings();
        // camelCase names and Replace handling make deserialized collections overwrite defaults
        // instead of appending to them.
        settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
        settings.ObjectCreationHandling = ObjectCreationHandling.Replace;
        _jsonSettings = settings;

        var serializer = new JsonSerializer();
        serializer.ContractResolver = new CamelCasePropertyNamesContractResolver();
        serializer.ObjectCreationHandling = ObjectCreationHandling.Replace;
        _jsonSerializer = serializer;
    }

    private Guid? AssignVoiceDevice(string name, VoicePreset voice)
    {
        // No voice means no device is created, and the stored value becomes null.
        if (voice == null)
        {
            return null;
        }

        // Registers a speaker under the given name, attaches the voice to it, and returns the new
        // speaker's Id.
        var device = _deviceStore.AddSpeaker(name);

        _deviceStore.AddVoice(device, voice);

        return device.Id;
    }

    /// <summary>
    /// Lets LINQ set operations such as Intersect and Except use the two delegates in place of the
    /// type's own equality; those operations check the hash before calling Equals.
    /// </summary>
    public class DelegateEqualityComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> _equals;
        private readonly Func<T, int> _getHashCode;

        public DelegateEqualityComparer(Func<T, T, bool> equals, Func<T, int> getHashCode)
        {
            _equals = equals;
            _getHashCode = getHashCode;
        }

        public bool Equals(T x, T y)
        {
            return _equals(x, y);
        }

        public int GetHashCode(T obj)
        {
            return _getHashCode(obj);
        }
    }

    internal class ViewerStateFile
    {
        [JsonProperty("version")]
        public int Version { get; set; } = 2;

        [JsonProperty("t")]
        public DateTime SavedAt { get; set; } = DateTime.Now;

        [JsonProperty("users")]
        public Dictionary<string, Viewer> Users { get; set; } = new Dictionary<string, Viewer>();
    }
}
