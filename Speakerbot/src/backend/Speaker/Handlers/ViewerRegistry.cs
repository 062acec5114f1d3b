/*
 * Keeps an in-memory map of chat viewers keyed by id, merges incoming page items into it, and
 * stores it as a versioned JSON file. Page items are converted to Chatter objects and compared
 * with stored entries by id, or by case-insensitive name when either id is empty; presence, roles,
 * subscription and flags are then updated in place on the stored objects. Single and batch changes
 * are announced through four events, which are suppressed while the window is shutting down.
 * SaveViewers does nothing until LoadViewers has set the static loaded flag, and loading first
 * upgrades older file layouts step by step to version 4.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using Twitch.Common.Enums;

public class ViewerRegistry
{
	/// <summary>
	/// Version read from the loaded snapshot and written back unchanged by SaveViewers; it stays 0
	/// when no file existed at load time.
	/// </summary>
	private int _version;

	private readonly BotSettings _settings;
	private readonly VoiceCatalog _voiceCatalog;

	/// <summary>
	/// Static, so it is shared by every instance; it guards AddOrUpdate, the voice and flag
	/// setters, and the refill in LoadViewers, while the other methods read and write _viewers and
	/// Chatter fields without it.
	/// </summary>
	private static readonly object SyncRoot = new object();

	/// <summary>
	/// Equality follows IsSameViewer; the hash uses the id when it is non-empty, otherwise a
	/// case-insensitive hash of the name, or 0 when the name is null.
	/// </summary>
	private static readonly DelegateEqualityComparer<Chatter> Comparer =
		new DelegateEqualityComparer<Chatter>(IsSameViewer, viewer => !string.IsNullOrEmpty(viewer.Id) ? viewer.Id.GetHashCode() : viewer.Name == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(viewer.Name));

	/// <summary>
	/// Static and set only after a load has finished or found no file; until then SaveViewers
	/// returns at once, so the file is not overwritten from an unfilled map.
	/// </summary>
	[JsonIgnore]
	private static bool _loaded = false;

	/// <summary>
	/// Keyed by viewer id; LoadViewers fills it from the snapshot's user keys.
	/// </summary>
	private readonly ConcurrentDictionary<string, Chatter> _viewers = new ConcurrentDictionary<string, Chatter>();

	public event EventHandler<Chatter> ViewerAdded;
	public event EventHandler<IList<Chatter>> ViewersAdded;

	public event EventHandler<Chatter> ViewerChanged;
	public event EventHandler<IList<Chatter>> ViewersChanged;

	public ViewerRegistry(BotSettings settings, VoiceCatalog voiceCatalog)
	{
		_settings = settings;
		_voiceCatalog = voiceCatalog;
	}

	/// <summary>
	/// The three files sit together under FileArchiver.ToBackupPath: the .tmp file is written
	/// first, then swapped in over viewers.json, and the previous viewers.json becomes the .bak
	/// file.
	/// </summary>
	private static string ViewersPath => FileArchiver.ToBackupPath("viewers.json");

	private static string TempPath => FileArchiver.ToBackupPath("viewers.tmp");

	private static string BackupPath => FileArchiver.ToBackupPath("viewers.bak");

	/// <summary>
	/// All four raise helpers drop the event during shutdown, and the two batch helpers also skip
	/// empty lists, so subscribers never receive an empty batch.
	/// </summary>
	private void OnViewerChanged(Chatter viewer)
	{
		if (_settings.WindowSettings.IsShuttingDown)
		{
			return;
		}

		ViewerChanged?.Invoke(this, viewer);
	}

	private void OnViewersChanged(List<Chatter> viewers)
	{
		if (_settings.WindowSettings.IsShuttingDown)
		{
			return;
		}

		if (viewers.Count == 0)
		{
			return;
		}

		ViewersChanged?.Invoke(this, viewers);
	}

	private void OnViewerAdded(Chatter viewer)
	{
		if (_settings.WindowSettings.IsShuttingDown)
		{
			return;
		}

		ViewerAdded?.Invoke(this, viewer);
	}

	private void OnViewersAdded(List<Chatter> viewers)
	{
		if (_settings.WindowSettings.IsShuttingDown)
		{
			return;
		}

		if (viewers.Count == 0)
		{
			return;
		}

		ViewersAdded?.Invoke(this, viewers);
	}

	public Chatter AddOrUpdate(PageItem item, bool markPresent = true)
	{
		return AddOrUpdate(ChatterExtensions.ToChatter(item), markPresent);
	}

	/// <summary>
	/// A new id is stored as given and only ViewerAdded fires, with no change to its presence. A
	/// known id gets name, display and type overwritten. Role is copied only when the incoming role
	/// is non-zero, and Subscribed can be turned on here but never off. Example: stored Moderator,
	/// incoming role 0, not subscribed: the viewer stays a subscribed Moderator. With markPresent
	/// false, LastActive and Present are left alone.
	/// </summary>
	public Chatter AddOrUpdate(Chatter chatter, bool markPresent = true)
	{
		lock (SyncRoot)
		{
			if (!_viewers.TryGetValue(chatter.Id, out var existing))
			{
				_viewers.TryAdd(chatter.Id, chatter);
				OnViewerAdded(chatter);
				return chatter;
			}

			existing.Name = chatter.Name;
			existing.Display = chatter.Display;
			if (existing.Role != chatter.Role && chatter.Role > 0)
			{
				existing.Role = chatter.Role;
			}

			if (markPresent)
			{
				existing.LastActive = DateTime.Now;
				existing.Present = true;
			}

			if (!existing.Subscribed)
			{
				existing.Subscribed = chatter.Subscribed;
			}

			existing.ChatterType = chatter.ChatterType;
			OnViewerChanged(existing);
			return existing;
		}
	}

	/// <summary>
	/// Unknown ids and role 0 are ignored, and ViewerChanged fires only when the role really
	/// changes.
	/// </summary>
	public void SetRole(string id, ViewerRole role)
	{
		if (!_viewers.TryGetValue(id, out var viewer))
		{
			return;
		}

		if (viewer.Role == role || role == 0)
		{
			return;
		}

		viewer.Role = role;
		OnViewerChanged(viewer);
	}

	/// <summary>
	/// Null never equals anything, even another null, and objects of different runtime types never
	/// match; when either id is missing, names are compared ignoring case.
	/// </summary>
	private static bool IsSameViewer(Chatter x, Chatter y)
	{
		if (x == null)
		{
			return false;
		}

		if (y == null)
		{
			return false;
		}

		if (ReferenceEquals(x, y))
		{
			return true;
		}

		if (x.GetType() != y.GetType())
		{
			return false;
		}

		if (string.IsNullOrEmpty(x.Id) || string.IsNullOrEmpty(y.Id))
		{
			return string.Equals(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
		}

		return x.Id == y.Id;
	}

	/// <summary>
	/// Page items without a login are dropped. present holds stored viewers matched by the input;
	/// joined holds the converted incoming objects with no stored match; left holds stored viewers
	/// not in the input and is marked not present. Example: stored {A,B}, input {B,C} gives present
	/// {B}, joined {C}, left {A}. Joined viewers are returned to the caller rather than added to
	/// the map, and no events are raised.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public (List<Chatter>, List<Chatter>) ReconcileViewers(List<PageItem> items)
	{
		var watch = Stopwatch.StartNew();
		var incoming = items.Where(item => !string.IsNullOrEmpty(item.GetLogin())).Select(item => ChatterExtensions.ToChatter(item)).ToList();
		var current = _viewers.Select(pair => pair.Value).ToList();
		var present = current.Intersect(incoming, Comparer).ToList();
		var joined = incoming.Except(present, Comparer).ToList();
		var left = current.Except(incoming, Comparer).ToList();

		foreach (var viewer in present)
		{
			viewer.LastActive = DateTime.Now;
			viewer.Present = true;
		}

		foreach (var viewer in joined)
		{
			viewer.LastActive = DateTime.Now;
			viewer.Present = true;
		}

		foreach (var viewer in left)
		{
			viewer.Present = false;
		}

		watch.Stop();
		Console.WriteLine(string.Format("ReconcileViewers: {0} ms", watch.Elapsed.TotalMilliseconds));

		return (present, joined);
	}

	/// <summary>
	/// Sets Present to the given value on matched stored viewers and on the unmatched incoming
	/// copies alike; stored viewers missing from the input are left untouched. Returns (matched
	/// stored, unmatched incoming) and raises no events.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public (List<Chatter>, List<Chatter>) ReconcileViewersPresent(List<PageItem> items, bool present = true)
	{
		var watch = Stopwatch.StartNew();
		var incoming = items.Where(item => !string.IsNullOrEmpty(item.GetLogin())).Select(item => ChatterExtensions.ToChatter(item)).ToList();
		var known = _viewers.Select(pair => pair.Value).ToList().Intersect(incoming, Comparer).ToList();
		var unknown = incoming.Except(known, Comparer).ToList();

		foreach (var viewer in known)
		{
			viewer.LastActive = DateTime.Now;
			viewer.Present = present;
		}

		foreach (var viewer in unknown)
		{
			viewer.LastActive = DateTime.Now;
			viewer.Present = present;
		}

		watch.Stop();
		Console.WriteLine(string.Format("ReconcileViewersPresent: {0} ms", watch.Elapsed.TotalMilliseconds));

		return (known, unknown);
	}

	/// <summary>
	/// Unlike the reconcile methods, this does not filter out items without a login. Stored viewers
	/// in the input all end up subscribed, and stored subscribers missing from it lose the flag.
	/// Example: stored A(sub), B(not sub), C(sub) and input A, B, D returns ([A,B],[D]) and clears
	/// C. No events are raised.
	/// </summary>
	public (List<Chatter>, List<Chatter>) ReconcileAndFlag(List<PageItem> items)
	{
		var incoming = items.Select(item => ChatterExtensions.ToChatter(item)).ToList();
		var current = _viewers.Select(pair => pair.Value).ToList();
		var subscribed = current.Where(viewer => viewer.Subscribed).Intersect(incoming, Comparer).ToList();
		var newlySubscribed = current.Where(viewer => !viewer.Subscribed).Intersect(incoming, Comparer).ToList();
		var unknown = incoming.Except(current, Comparer).ToList();
		var unsubscribed = current.Where(viewer => viewer.Subscribed).Except(incoming, Comparer).ToList();

		foreach (var viewer in newlySubscribed)
		{
			viewer.Subscribed = true;
		}

		// Appended after the flag loop, so the returned list holds every stored viewer found in
		// the input, all now subscribed.
		subscribed.AddRange(newlySubscribed);

		foreach (var viewer in unsubscribed)
		{
			viewer.Subscribed = false;
		}

		return (subscribed, unknown);
	}

	/// <summary>
	/// Moderators are applied first and VIPs second, so an id in both lists ends as Vip. Unknown
	/// ids are inserted with the role already set. Afterwards every stored Vip or Moderator absent
	/// from both lists is demoted to Viewer. No events are raised, and the counts go to the debug
	/// log.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void ApplyRoleChanges(List<PageItem> moderators, List<PageItem> vips)
	{
		var watch = Stopwatch.StartNew();
		var moderatorViewers = moderators.Select(item => ChatterExtensions.ToChatter(item)).ToList();
		var addedModerators = 0;
		var existingModerators = 0;

		foreach (var moderator in moderatorViewers)
		{
			if (_viewers.TryGetValue(moderator.Id, out var existing))
			{
				existingModerators++;
				if (existing.Role != ViewerRole.Moderator)
				{
					existing.Role = ViewerRole.Moderator;
				}
			}
			else
			{
				addedModerators++;
				moderator.Role = ViewerRole.Moderator;
				_viewers.TryAdd(moderator.Id, moderator);
			}
		}

		// A null VIP list counts as empty, so the demotion pass still runs and demotes every
		// stored VIP that is not in the moderator list.
		var vipViewers = vips?.Select(item => ChatterExtensions.ToChatter(item)).ToList() ?? new List<Chatter>();
		var addedVips = 0;
		var existingVips = 0;

		foreach (var vip in vipViewers)
		{
			if (_viewers.TryGetValue(vip.Id, out var existing))
			{
				existingVips++;
				if (existing.Role != ViewerRole.Vip)
				{
					existing.Role = ViewerRole.Vip;
				}
			}
			else
			{
				addedVips++;
				vip.Role = ViewerRole.Vip;
				_viewers.TryAdd(vip.Id, vip);
			}
		}

		// Runs after the inserts; viewers added above are also in the input lists, so they are
		// excluded and keep their role.
		var demoted = _viewers.Select(pair => pair.Value)
			.Where(viewer => viewer.Role == ViewerRole.Vip || viewer.Role == ViewerRole.Moderator)
			.Except(moderatorViewers, Comparer)
			.Except(vipViewers, Comparer)
			.ToList();

		foreach (var viewer in demoted)
		{
			viewer.Role = ViewerRole.Viewer;
		}

		watch.Stop();
		Log.Debug(string.Format("ApplyRoleChanges: {0} ms, moderators added {1}, existing {2}, vips added {3}, existing {4}, demoted {5}",
			watch.Elapsed.TotalMilliseconds, addedModerators, existingModerators, addedVips, existingVips, demoted.Count));
	}

	public List<Chatter> MergeViewers(List<PageItem> items)
	{
		var chatters = items.Select(item => ChatterExtensions.ToChatter(item)).ToList();
		return MergeViewers(chatters);
	}

	/// <summary>
	/// Known ids are refreshed, marked present and take a non-zero incoming role. Unknown ids are
	/// inserted as converted, without setting presence. ViewersChanged fires before ViewersAdded,
	/// and only the added viewers are returned.
	/// </summary>
	public List<Chatter> MergeViewers(List<Chatter> chatters)
	{
		var added = new List<Chatter>();
		var changed = new List<Chatter>();

		foreach (var chatter in chatters)
		{
			if (_viewers.TryGetValue(chatter.Id, out var existing))
			{
				existing.Name = chatter.Name;
				existing.Display = chatter.Display;
				existing.LastActive = DateTime.Now;
				existing.Present = true;
				existing.ChatterType = chatter.ChatterType;
				if (chatter.Role != existing.Role && chatter.Role > 0)
				{
					existing.Role = chatter.Role;
				}

				changed.Add(existing);
			}
			else
			{
				_viewers.TryAdd(chatter.Id, chatter);
				added.Add(chatter);
			}
		}

		OnViewersChanged(changed);
		OnViewersAdded(added);
		return added;
	}

	/// <summary>
	/// Performs a full sync against the list. Matched viewers are refreshed, new ones are inserted,
	/// and those missing are marked absent. A viewer is Flagged when updates has an entry for its
	/// user id that is not cleared. Returns the number of newcomers.
	/// </summary>
	public int SyncAndCount(List<PageItem> items, Dictionary<string, ViewerUpdate> updates = null)
	{
		var added = new List<Chatter>();
		var changed = new List<Chatter>();
		var incoming = items.Select(item => ChatterExtensions.ToChatter(item)).ToList();
		if (updates == null)
		{
			updates = new Dictionary<string, ViewerUpdate>();
		}

		var current = _viewers.Select(pair => pair.Value).ToList();
		// The intersect yields the incoming copies rather than the stored objects, so each one is
		// looked up again by id below.
		var present = incoming.Intersect(current, Comparer).ToList();
		var joined = incoming.Except(present, Comparer).ToList();
		var left = current.Except(incoming, Comparer).ToList();

		var now = DateTime.Now;
		foreach (var viewer in present)
		{
			// An entry matched only by name, because its id is empty, is not found by id here and
			// is skipped.
			if (!_viewers.TryGetValue(viewer.Id, out var existing))
			{
				continue;
			}

			// Role is read from the raw page item with this user id; for duplicates, the first one
			// wins.
			var item = items.First(pageItem => pageItem.GetUserId() == viewer.Id);
			if (existing.Role != item.GetRole() && item.GetRole() > 0)
			{
				existing.Role = item.GetRole();
			}

			existing.Display = viewer.Display;
			existing.LastActive = now;
			existing.Present = true;
			// Here Subscribed is overwritten in both directions, unlike in AddOrUpdate.
			existing.Subscribed = viewer.Subscribed;

			var flagged = updates.ContainsKey(item.GetUserId()) && !updates[item.GetUserId()].IsCleared();
			if (existing.Flagged != flagged)
			{
				existing.Flagged = flagged;
			}

			changed.Add(existing);
		}

		foreach (var viewer in joined)
		{
			_viewers.TryAdd(viewer.Id, viewer);
			added.Add(viewer);
		}

		// A missing viewer is reported as changed only if it was present, so repeated syncs do not
		// re-announce viewers who are already absent.
		foreach (var viewer in left)
		{
			if (_viewers.TryGetValue(viewer.Id, out var existing) && existing.Present)
			{
				existing.Present = false;
				changed.Add(existing);
			}
		}

		// Added fires before changed here, which is the reverse of MergeViewers.
		OnViewersAdded(added);
		OnViewersChanged(changed);
		return joined.Count;
	}

	public List<Chatter> GetAllViewers()
	{
		return _viewers.Select(pair => pair.Value).ToList();
	}

	public bool TryGetViewer(string id, out Chatter viewer)
	{
		return _viewers.TryGetValue(id, out viewer);
	}

	/// <summary>
	/// Shuffles by sorting on fresh GUIDs and takes the first, returning null when the map is
	/// empty.
	/// </summary>
	public Chatter GetRandomViewer(bool respectFlagged = false)
	{
		return _viewers.Select(pair => pair.Value).OrderBy(_ => Guid.NewGuid()).FirstOrDefault();
	}

	public Chatter GetViewer(string id)
	{
		if (_viewers.TryGetValue(id, out var viewer))
		{
			return viewer;
		}

		return null;
	}

	/// <summary>
	/// An empty or null chatterType matches any type. With duplicate names, which match is returned
	/// depends on dictionary enumeration order.
	/// </summary>
	public Chatter FindViewer(string name, string chatterType = null)
	{
		return _viewers.Values
			.Where(viewer => string.IsNullOrEmpty(chatterType) || string.Equals(viewer.ChatterType, chatterType, StringComparison.OrdinalIgnoreCase))
			.FirstOrDefault(viewer => string.Equals(viewer.Name, name, StringComparison.OrdinalIgnoreCase));
	}

	/// <summary>
	/// Same as FindViewer, but matches Display instead of Name.
	/// </summary>
	public Chatter FindViewerByNames(string display, string chatterType = null)
	{
		return _viewers.Values
			.Where(viewer => string.IsNullOrEmpty(chatterType) || string.Equals(viewer.ChatterType, chatterType, StringComparison.OrdinalIgnoreCase))
			.FirstOrDefault(viewer => string.Equals(viewer.Display, display, StringComparison.OrdinalIgnoreCase));
	}

	public Chatter LookupViewer(string id)
	{
		if (_viewers.TryGetValue(id, out var viewer))
		{
			return viewer;
		}

		return null;
	}

	/// <summary>
	/// Unlike FindViewerByNames, this applies no type filter.
	/// </summary>
	public Chatter FindByDisplay(string display)
	{
		return _viewers.Select(pair => pair.Value).FirstOrDefault(viewer => string.Equals(viewer.Display, display, StringComparison.OrdinalIgnoreCase));
	}

	public Chatter FindByName(string name)
	{
		return _viewers.Select(pair => pair.Value).FirstOrDefault(viewer => string.Equals(viewer.Name, name, StringComparison.OrdinalIgnoreCase));
	}

	/// <summary>
	/// Updates only LastActive; Present is unchanged and no event fires.
	/// </summary>
	public bool TouchViewer(string id)
	{
		if (_viewers.TryGetValue(id, out var viewer))
		{
			viewer.LastActive = DateTime.Now;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Clears Flagged and writes a console line, without raising an event; returns null for an
	/// unknown id.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public Chatter MarkAbsent(string id)
	{
		if (_viewers.TryGetValue(id, out var viewer))
		{
			Console.WriteLine(viewer.Name + " is no longer flagged");
			viewer.Flagged = false;
			return viewer;
		}

		return null;
	}

	/// <summary>
	/// Sets Flagged, and raises ViewerChanged only when notify is true.
	/// </summary>
	public Chatter MarkPresent(string id, bool notify = false)
	{
		if (_viewers.TryGetValue(id, out var viewer))
		{
			viewer.Flagged = true;
			if (notify)
			{
				OnViewerChanged(viewer);
			}

			return viewer;
		}

		return null;
	}

	/// <summary>
	/// The checks run in order and the first match grants permission; otherwise the Viewer
	/// permission bit decides, so with that bit set every viewer passes. Example: a subscribed
	/// non-moderator with Permissions = Subscriber passes at the subscriber check. Forced viewers
	/// pass only while AllowForced is on.
	/// </summary>
	public bool IsAllowed(Chatter viewer)
	{
		if (_settings.AllowForced && viewer.Forced)
		{
			return true;
		}

		if (viewer.Role == ViewerRole.Broadcaster && _settings.Permissions.HasFlag(ViewerPermissions.Broadcaster))
		{
			return true;
		}

		if (viewer.Role == ViewerRole.Moderator && _settings.Permissions.HasFlag(ViewerPermissions.Moderator))
		{
			return true;
		}

		if (viewer.Subscribed && _settings.Permissions.HasFlag(ViewerPermissions.Subscriber))
		{
			return true;
		}

		if (viewer.Role == ViewerRole.Vip && _settings.Permissions.HasFlag(ViewerPermissions.Vip))
		{
			return true;
		}

		if (viewer.Regular && _settings.Permissions.HasFlag(ViewerPermissions.Regular))
		{
			return true;
		}

		return _settings.Permissions.HasFlag(ViewerPermissions.Viewer);
	}

	/// <summary>
	/// These voice setters change the Chatter under SyncRoot, but they raise no events and do not
	/// save.
	/// </summary>
	public void ClearVoice(Chatter viewer)
	{
		lock (SyncRoot)
		{
			viewer.Presence = null;
		}
	}

	public void SetVoice(Chatter viewer, SpeechPreset preset)
	{
		lock (SyncRoot)
		{
			viewer.Presence = preset;
		}
	}

	public void SetVoiceAndId(Chatter viewer, SpeechPreset preset, Guid? connectionId)
	{
		lock (SyncRoot)
		{
			viewer.Presence = preset;
			viewer.ConnectionId = connectionId;
		}
	}

	/// <summary>
	/// Restores the configured default voice id and drops the presence preset.
	/// </summary>
	public void ResetVoice(Chatter viewer)
	{
		lock (SyncRoot)
		{
			viewer.VoiceId = _settings.DefaultVoice;
			viewer.Presence = null;
		}
	}

	public void ReleaseLock(Chatter viewer)
	{
		lock (SyncRoot)
		{
		}
	}

	public List<Chatter> GetPresentViewers()
	{
		lock (SyncRoot)
		{
			return _viewers.Values.Where(viewer => viewer.Ignored).ToList();
		}
	}

	/// <summary>
	/// Flips the Ignored flag.
	/// </summary>
	public void ToggleEnabled(Chatter viewer)
	{
		lock (SyncRoot)
		{
			viewer.Ignored = !viewer.Ignored;
		}
	}

	/// <summary>
	/// Writes value straight into Ignored.
	/// </summary>
	public void SetEnabled(Chatter viewer, bool value)
	{
		lock (SyncRoot)
		{
			viewer.Ignored = value;
		}
	}

	/// <summary>
	/// Returns true only when Regular actually changed, so callers can skip redundant work.
	/// </summary>
	public bool SetFlagChanged(Chatter viewer, bool value)
	{
		lock (SyncRoot)
		{
			if (viewer.Regular == value)
			{
				return false;
			}

			viewer.Regular = value;
			return true;
		}
	}

	/// <summary>
	/// Same pattern as SetFlagChanged, applied to Forced.
	/// </summary>
	public bool SetOtherFlagChanged(Chatter viewer, bool value)
	{
		lock (SyncRoot)
		{
			if (viewer.Forced == value)
			{
				return false;
			}

			viewer.Forced = value;
			return true;
		}
	}

	public void SyncPreset(Chatter viewer, SpeechPreset preset)
	{
		lock (SyncRoot)
		{
		}
	}

	/// <summary>
	/// Stores the value as the viewer's Nickname.
	/// </summary>
	public void SetLabel(Chatter viewer, string nickname)
	{
		lock (SyncRoot)
		{
			viewer.Nickname = nickname;
		}
	}

	/// <summary>
	/// A leftover temp file means an earlier save was interrupted, and it is only logged. A missing
	/// file is created at once from the empty map. Otherwise the JSON is upgraded in memory, one
	/// step after another: with no integer version it goes to 2, then 2 to 3, then 3 to 4. Each
	/// step re-reads version so the next one runs.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void LoadViewers()
	{
		if (File.Exists(TempPath))
		{
			Log.Error("Viewer data was not saved completely last time");
		}

		if (!File.Exists(ViewersPath))
		{
			_loaded = true;
			SaveViewers();
			return;
		}

		TextReader reader = null;
		JsonTextReader jsonReader = null;
		var needsSave = false;
		JObject data;
		try
		{
			reader = new StreamReader(ViewersPath);
			jsonReader = new JsonTextReader(reader);
			data = (JObject)JToken.ReadFrom(jsonReader);
			data.TryGetValue("version", out var version);

			// The legacy layout is a top-level object of users. Each user's preset moves into the
			// voice catalog and is replaced by a voice id, and the user is re-keyed by userId
			// under "users".
			if (version == null || version.Type != JTokenType.Integer)
			{
				var legacyUsers = new JObject();
				foreach (var property in data.Properties())
				{
					var user = property.Value;
					var preset = user["preset"].ToObject<SpeechPreset>();
					// CreateVoiceId returns null when SpeechPreset.IsEqualTo treats the preset as
					// equal to null, so such users get a null voice.
					user["voice"] = CreateVoiceId(string.Format("Viewer {0}", user["name"]), preset);
					((JObject)user).Remove("preset");
					legacyUsers.Add(user["userId"].ToString(), user);
				}

				data = new JObject();
				data["version"] = 2;
				data["users"] = legacyUsers;
				// The catalog is saved once, after all legacy profiles have been added.
				_voiceCatalog.Save();
				data.TryGetValue("version", out version);
			}

			// The fields userId, userName and name are renamed to id, display and login, and every
			// user gets type "twitch".
			if (version.Value<int>() == 2)
			{
				if (data.TryGetValue("users", out var userList) && userList.Type == JTokenType.Object)
				{
					foreach (var property in ((JObject)userList).Properties())
					{
						var user = (JObject)property.Value;
						var id = user.Value<string>("userId");
						var display = user.Value<string>("userName");
						var login = user.Value<string>("name");
						user.Remove("userId");
						user.Remove("userName");
						user.Remove("name");
						user["id"] = id;
						user["display"] = display;
						user["login"] = login;
						user["type"] = "twitch";
					}
				}

				data["version"] = 3;
				data.TryGetValue("version", out version);
				needsSave = true;
			}

			// Per-user history and redemption arrays are moved out into the history store and the
			// channel database, then removed from the JSON.
			if (version.Value<int>() == 3)
			{
				if (data.TryGetValue("users", out var userEntries) && userEntries.Type == JTokenType.Object)
				{
					var historyEntries = new List<VoiceHistoryStore.VoiceHistoryEntry>();
					var redemptions = new List<Redemption>();

					foreach (var property in ((JObject)userEntries).Properties())
					{
						var user = (JObject)property.Value;
						var userId = user.Value<string>("id");

						if (user.TryGetValue("history", out var history) && history.Type == JTokenType.Array)
						{
							foreach (JObject entry in (JArray)history)
							{
								var historyEntry = new VoiceHistoryStore.VoiceHistoryEntry();
								historyEntry.UserId = userId;
								historyEntry.Timestamp = entry.Value<DateTime>("timestamp");
								var preset = entry["voice"].ToObject<SpeechPreset>();
								historyEntry.VoiceName = preset.Name;
								historyEntry.VoiceRate = preset.Rate;
								historyEntry.VoicePitch = preset.Pitch;
								historyEntry.VoiceVolume = preset.Volume;
								historyEntries.Add(historyEntry);
							}

							user.Remove("history");
						}

						if (user.TryGetValue("redemptions", out var redeemed) && redeemed.Type == JTokenType.Array)
						{
							foreach (JObject entry in (JArray)redeemed)
							{
								var redemption = new Redemption();
								redemption.UserId = userId;
								redemption.Name = entry.Value<string>("title");
								redemption.Cost = entry.Value<int>("cost");
								redemption.RedeemedAt = entry.Value<DateTime>("redeemedAt");
								var redemptionId = entry.Value<string>("id");
								redemption.RedemptionId = redemptionId;
								var rewardId = entry.Value<string>("rewardId");
								// When rewardId is missing or empty, the redemption's own id
								// stands in for it.
								if (string.IsNullOrEmpty(rewardId))
								{
									redemption.RewardId = redemptionId;
								}
								else
								{
									redemption.RewardId = rewardId;
								}

								redemptions.Add(redemption);
							}

							user.Remove("redemptions");
						}
					}

					// Both stores are created, filled and disposed right away, even when the lists
					// are empty.
					var historyStore = new VoiceHistoryStore();
					historyStore.AddEntries(historyEntries);
					historyStore.Dispose();
					var database = new ChannelDatabase();
					database.InsertRedemptions(redemptions);
					database.Dispose();
				}

				data["version"] = 4;
				data.TryGetValue("version", out version);
				needsSave = true;
			}
		}
		finally
		{
			// The readers are closed even when parsing or migration throws; the exception still
			// escapes, and this call does not set _loaded.
			jsonReader?.Close();
			reader?.Close();
		}

		// A null result is replaced by an empty snapshot and forces a save.
		var snapshot = data.ToObject<ViewerSnapshot>(JsonConfig.LoadSerializer);
		if (snapshot == null)
		{
			snapshot = new ViewerSnapshot();
			needsSave = true;
		}

		// The map is cleared and refilled under SyncRoot. ViewersAdded is raised directly, so it
		// fires even during shutdown and for an empty user set.
		lock (SyncRoot)
		{
			_version = snapshot.Version;
			_viewers.Clear();
			foreach (var pair in snapshot.Users)
			{
				_viewers.TryAdd(pair.Key, pair.Value);
			}

			ViewersAdded?.Invoke(this, snapshot.Users.Values.ToList());
		}

		_loaded = true;
		if (needsSave)
		{
			SaveViewers();
		}
	}

	/// <summary>
	/// Writes are serialized through a named mutex built from the path, with backslashes removed
	/// because they are reserved in mutex names. The map is copied into a snapshot, written to the
	/// temp file, and then either swapped in with File.Replace, which keeps the old file as .bak,
	/// or moved into place on the first save. Failures are logged, not thrown.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void SaveViewers()
	{
		if (!_loaded)
		{
			return;
		}

		var watch = Stopwatch.StartNew();
		using (var mutex = new Mutex(false, ViewersPath.Replace("\\", "")))
		{
			var acquired = false;
			try
			{
				// WaitOne with no timeout blocks until the mutex is free; the acquired flag keeps
				// the finally block from releasing a mutex this thread never got.
				acquired = mutex.WaitOne();
				var snapshot = new ViewerSnapshot();
				snapshot.Version = _version;
				snapshot.Users = new Dictionary<string, Chatter>(_viewers);
				using (var writer = new StreamWriter(TempPath, false))
				{
					JsonConfig.SaveSerializer.Serialize(writer, snapshot);
					writer.Flush();
				}

				if (File.Exists(ViewersPath))
				{
					File.Replace(TempPath, ViewersPath, BackupPath);
				}
				else
				{
					File.Move(TempPath, ViewersPath);
				}
			}
			catch (Exception ex)
			{
				Log.Error("Saving viewers failed: " + ex.Message);
			}
			finally
			{
				if (acquired)
				{
					mutex.ReleaseMutex();
				}
			}
		}

		watch.Stop();
		Log.Debug(string.Format("SaveViewers: {0} ms", watch.Elapsed.TotalMilliseconds));
	}

	/// <summary>
	/// Registers a catalog profile under the given name, attaches the preset as its voice, and
	/// returns the profile id, or null for a preset equal to null.
	/// </summary>
	private Guid? CreateVoiceId(string name, SpeechPreset preset)
	{
		if (SpeechPreset.IsEqualTo(preset, null))
		{
			return null;
		}

		var source = _voiceCatalog.AddProfile(name);
		_voiceCatalog.AddVoice(source, preset);
		return source.Id;
	}

	/// <summary>
	/// The file's JSON shape. Version defaults to 2, t records when the snapshot object was built,
	/// which is save time for SaveViewers, and users maps viewer id to Chatter.
	/// </summary>
	internal class ViewerSnapshot
	{
		[JsonProperty("version")]
		public int Version { get; set; } = 2;

		[JsonProperty("t")]
		public DateTime Timestamp { get; set; } = DateTime.Now;

		[JsonProperty("users")]
		public Dictionary<string, Chatter> Users { get; set; } = new Dictionary<string, Chatter>();
	}
}
