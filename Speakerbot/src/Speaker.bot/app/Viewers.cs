/*
 * Keeps an in-memory map of chat viewers keyed by user id, and persists it to a JSON file under
 * the profile folder. Chat events, viewer-list snapshots, subscriber lists and role lists are
 * turned into ChatUser objects and merged into the map, setting presence, role, subscription and
 * timeout flags and raising ViewerJoined or ViewersJoined for new entries. A single static lock
 * guards the map across all instances. LoadViewers must run first: it upgrades older file layouts
 * step by step to version 4, fills the map, and only then lets SaveViewers write, through a temp
 * file swapped in with a backup.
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

public class ViewerStore
{
	/// <summary>
	/// Format number of the loaded file; LoadViewers copies it from the file and SaveViewers writes
	/// it back unchanged.
	/// </summary>
	private int _version;
	private readonly AppSettings _settings;
	private readonly ProfileStore _profileStore;
	/// <summary>
	/// Static, so every ViewerStore instance shares one lock around the viewer map and the ChatUser
	/// objects it holds.
	/// </summary>
	private static readonly object _lock;

	[JsonIgnore]
	private static bool _loaded;

	[JsonIgnore]
	private static readonly JsonSerializerSettings ViewerSerializerSettings;

	[JsonIgnore]
	private static readonly JsonSerializer ViewerSerializer;

	public event EventHandler<ChatUser> ViewerJoined;

	public event EventHandler<IList<ChatUser>> ViewersJoined;

	private readonly IDictionary<string, ChatUser> _viewers = new Dictionary<string, ChatUser>();
	/// <summary>
	/// The hash delegate returns 0 for every viewer, so LINQ set operations put all items in one
	/// bucket and decide equality only through AreSameViewer; this is needed because two viewers
	/// can match by name when an id is missing, and an id-based hash would keep them apart. Work
	/// grows with the product of the two list sizes.
	/// </summary>
	private readonly DelegateEqualityComparer<ChatUser> _viewerComparer = new DelegateEqualityComparer<ChatUser>(AreSameViewer, viewer => 0);

	static ViewerStore()
	{
		_lock = new object();
		_loaded = false;
		JsonSerializerSettings settings = new JsonSerializerSettings();
		settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
		settings.ObjectCreationHandling = ObjectCreationHandling.Replace;
		ViewerSerializerSettings = settings;
		JsonSerializer serializer = new JsonSerializer();
		serializer.ContractResolver = new CamelCasePropertyNamesContractResolver();
		serializer.ObjectCreationHandling = ObjectCreationHandling.Replace;
		ViewerSerializer = serializer;
	}

	public ViewerStore(AppSettings settings, ProfileStore profileStore)
	{
		_settings = settings;
		_profileStore = profileStore;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public ChatUser UpsertViewer(ChatMessageSource source)
	{
		// The event for a new viewer is raised while the lock is held, so handlers run inside it.
		lock (_lock)
		{
			ChatUser existing;
			if (_viewers.TryGetValue(source.GetUserId().ToString(), out existing))
			{
				// A source that carries no role information leaves the stored role as it is,
				// instead of resetting it to Unknown.
				if (source.GetRole() != ViewerRole.Unknown)
				{
					existing.Role = source.GetRole();
					existing.NotifyPropertyChanged("states");
				}

				existing.Name = source.GetUserName();
				existing.Display = source.GetDisplayName();
				existing.LastActive = DateTime.Now;
				existing.Present = true;
				existing.Subscribed = source.IsSubscriber();
				existing.Type = "Connect-1";
				return existing;
			}

			// New viewers are built straight from the source and stored under the ChatUser's Id;
			// the lookup above uses the source's user id as text, so both keys have to agree.
			ChatUser viewer = new ChatUser(source);
			_viewers.Add(viewer.Id, viewer);
			ViewerJoined?.Invoke(this, viewer);
			return viewer;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public ChatUser UpdateViewer(ChatUser viewer)
	{
		lock (_lock)
		{
			ChatUser existing;
			// Unlike UpsertViewer, the role is copied even when it is Unknown, and Subscribed is
			// not copied; the stored instance is returned, not the argument.
			if (_viewers.TryGetValue(viewer.Id, out existing))
			{
				existing.Role = viewer.Role;
				existing.NotifyPropertyChanged("states");
				existing.Name = viewer.Name;
				existing.Display = viewer.Display;
				existing.Type = existing.Type;
				existing.LastActive = DateTime.Now;
				existing.Present = true;
				return existing;
			}

			_viewers.Add(viewer.Id, viewer);
			ViewerJoined?.Invoke(this, viewer);
			return viewer;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public ChatUser MarkAbsent(ChatUser viewer)
	{
		ChatUser result;
		lock (_lock)
		{
			ChatUser existing;
			// A viewer already in the map keeps its presence and last-active time; only a known
			// role is copied over. Only a viewer not yet stored is added as absent, with
			// LastActive set to DateTime.MinValue.
			if (_viewers.TryGetValue(viewer.Id, out existing))
			{
				if (viewer.Role != ViewerRole.Unknown)
				{
					existing.Role = viewer.Role;
					existing.NotifyPropertyChanged("states");
				}

				result = existing;
			}
			else
			{
				viewer.LastActive = default(DateTime);
				viewer.Present = false;
				_viewers.Add(viewer.Id, viewer);
				ViewerJoined?.Invoke(this, viewer);
				result = viewer;
			}
		}

		return result;
	}

	/// <summary>
	/// Equality rule behind _viewerComparer. Returns false when either side is null (both null
	/// included) or the runtime types differ. When either id is null or empty, the names are
	/// compared ignoring case, so "Bob" with no id matches "bob" with id "42"; otherwise the ids
	/// must match exactly.
	/// </summary>
	private static bool AreSameViewer(ChatUser first, ChatUser second)
	{
		if (first != null)
		{
			if (second == null)
			{
				return false;
			}

			if ((object)first == second)
			{
				return true;
			}

			if (first.GetType() != second.GetType())
			{
				return false;
			}

			if (string.IsNullOrEmpty(first.Id) || string.IsNullOrEmpty(second.Id))
			{
				return string.Equals(first.Name, second.Name, StringComparison.OrdinalIgnoreCase);
			}

			return first.Id == second.Id;
		}

		return false;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public ValueTuple<List<ChatUser>, List<ChatUser>> RefreshPresence(List<ChatMessageSource> sources)
	{
		Stopwatch stopwatch = Stopwatch.StartNew();
		// Sources with an empty user name are dropped before conversion, so they take part in no
		// set.
		List<ChatUser> incoming = sources.Where(source => !string.IsNullOrEmpty(source.GetUserName())).Select(source => ViewerFactory.Create(source)).ToList();
		List<ChatUser> known = _viewers.Select(pair => pair.Value).ToList();
		// Intersect returns elements of the first sequence, so staying holds the stored instances
		// and the updates below change the map; duplicates are removed by the comparer.
		List<ChatUser> staying = known.Intersect(incoming, _viewerComparer).ToList();
		// Except keeps elements of incoming, so arriving holds the freshly created objects; they
		// are marked present and returned but are not inserted into the map here.
		List<ChatUser> arriving = incoming.Except(staying, _viewerComparer).ToList();
		// Stored viewers missing from this snapshot are only flagged absent; they stay in the map.
		List<ChatUser> departing = known.Except(incoming, _viewerComparer).ToList();
		foreach (ChatUser viewer in staying)
		{
			viewer.LastActive = DateTime.Now;
			viewer.Present = true;
		}

		foreach (ChatUser viewer in arriving)
		{
			viewer.LastActive = DateTime.Now;
			viewer.Present = true;
		}

		foreach (ChatUser viewer in departing)
		{
			viewer.Present = false;
		}

		stopwatch.Stop();
		Console.WriteLine(string.Format("[STATE; {0}ms] Refreshed states", stopwatch.Elapsed.TotalMilliseconds));
		// The tuple is (stored viewers still present, new viewers); departing viewers are not
		// returned. This method does not take the lock.
		return new ValueTuple<List<ChatUser>, List<ChatUser>>(staying, arriving);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public ValueTuple<List<ChatUser>, List<ChatUser>> ApplyViewerSnapshot(List<ChatMessageSource> sources, bool present = true)
	{
		Stopwatch stopwatch = Stopwatch.StartNew();
		List<ChatUser> incoming = sources.Where(source => !string.IsNullOrEmpty(source.GetUserName())).Select(source => ViewerFactory.Create(source)).ToList();
		// Only stored viewers that appear in the snapshot are touched; stored viewers absent from
		// it keep their current flags, unlike RefreshPresence.
		List<ChatUser> known = _viewers.Select(pair => pair.Value).ToList().Intersect(incoming, _viewerComparer).ToList();
		List<ChatUser> added = incoming.Except(known, _viewerComparer).ToList();
		// The same present value is applied to matched and new viewers, so a caller can pass false
		// to mark a whole list absent.
		foreach (ChatUser viewer in known)
		{
			viewer.LastActive = DateTime.Now;
			viewer.Present = present;
		}

		foreach (ChatUser viewer in added)
		{
			viewer.LastActive = DateTime.Now;
			viewer.Present = present;
		}

		stopwatch.Stop();
		Console.WriteLine(string.Format("[STATE; {0}ms] Refreshed states", stopwatch.Elapsed.TotalMilliseconds));
		return new ValueTuple<List<ChatUser>, List<ChatUser>>(known, added);
	}

	public ValueTuple<List<ChatUser>, List<ChatUser>> SyncSubscriptions(List<ChatMessageSource> sources)
	{
		// Every source is converted, without the empty-name filter used in the presence methods.
		List<ChatUser> subscribers = sources.Select(source => ViewerFactory.Create(source)).ToList();
		List<ChatUser> known = _viewers.Select(pair => pair.Value).ToList();
		// The four sets split by the stored Subscribed flag: stored subscribers still listed,
		// stored non-subscribers now listed, stored subscribers no longer listed, and listed users
		// not in the map at all.
		List<ChatUser> stillSubscribed = known.Where(viewer => viewer.Subscribed).Intersect(subscribers, _viewerComparer).ToList();
		List<ChatUser> newlySubscribed = known.Where(viewer => !viewer.Subscribed).Intersect(subscribers, _viewerComparer).ToList();
		List<ChatUser> unsubscribed = known.Where(viewer => viewer.Subscribed).Except(subscribers, _viewerComparer).ToList();
		List<ChatUser> unknown = subscribers.Except(known, _viewerComparer).ToList();
		foreach (ChatUser viewer in newlySubscribed)
		{
			viewer.Subscribed = true;
		}

		// After this, the first returned list holds every stored viewer now subscribed; unknown
		// subscribers are returned for the caller and are not stored.
		stillSubscribed.AddRange(newlySubscribed);
		foreach (ChatUser viewer in unsubscribed)
		{
			viewer.Subscribed = false;
		}

		return new ValueTuple<List<ChatUser>, List<ChatUser>>(stillSubscribed, unknown);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void ApplyRoleUpdates(List<ChatMessageSource> moderatorSources, List<ChatMessageSource> vipSources)
	{
		Stopwatch stopwatch = Stopwatch.StartNew();
		// Moderator objects are built before the lock; vipSources is converted inside it after the
		// null guard, so a null VIP list means no VIPs.
		List<ChatUser> moderators = moderatorSources.Select(source => ViewerFactory.Create(source)).ToList();
		int newModerators = 0;
		int knownModerators = 0;
		int newVips = 0;
		int knownVips = 0;
		List<ChatUser> demoted;
		lock (_lock)
		{
			foreach (ChatUser moderator in moderators)
			{
				ChatUser existing;
				// Users not yet stored are added with the role forced, without raising
				// ViewerJoined.
				if (!_viewers.TryGetValue(moderator.Id, out existing))
				{
					newModerators++;
					moderator.Role = ViewerRole.Moderator;
					_viewers.Add(moderator.Id, moderator);
				}
				else
				{
					knownModerators++;
					if (existing.Role != ViewerRole.Moderator)
					{
						existing.Role = ViewerRole.Moderator;
					}
				}
			}

			if (vipSources == null)
			{
				vipSources = new List<ChatMessageSource>();
			}

			List<ChatUser> vips = vipSources.Select(source => ViewerFactory.Create(source)).ToList();
			// VIPs are handled after moderators, so a user listed in both ends with the VIP role.
			foreach (ChatUser vip in vips)
			{
				ChatUser existing;
				if (!_viewers.TryGetValue(vip.Id, out existing))
				{
					newVips++;
					vip.Role = ViewerRole.VIP;
					_viewers.Add(vip.Id, vip);
				}
				else
				{
					knownVips++;
					if (existing.Role != ViewerRole.VIP)
					{
						existing.Role = ViewerRole.VIP;
					}
				}
			}

			// Any stored Moderator or VIP that appears in neither list drops to Viewer;
			// Broadcaster and other roles are never touched by this step.
			demoted = _viewers.Select(pair => pair.Value)
				.Where(viewer => viewer.Role == ViewerRole.Moderator || viewer.Role == ViewerRole.VIP)
				.Except(moderators, _viewerComparer)
				.Except(vips, _viewerComparer)
				.ToList();
			foreach (ChatUser viewer in demoted)
			{
				viewer.Role = ViewerRole.Viewer;
			}
		}

		stopwatch.Stop();
		// The six arguments are, in order, elapsed milliseconds, new and known moderator counts,
		// new and known VIP counts, and the number demoted.
		string format = "[STATE; {0}ms] Broadcaster, [{1}], moderator [{2} ({3} newly assigned)], and tagged-mods [{4} ({5} count)]; roles re-assigned.";
		object[] arguments = new object[6];
		arguments[0] = stopwatch.Elapsed.TotalMilliseconds;
		arguments[1] = newModerators;
		arguments[2] = knownModerators;
		arguments[3] = newVips;
		arguments[4] = knownVips;
		arguments[5] = demoted.Count;
		Serilog.Log.Debug(string.Format(format, arguments));
	}

	public List<ChatUser> ImportViewers(List<ChatMessageSource> sources)
	{
		// Thin wrapper: converts sources and defers to MergeViewers, which does the locking.
		List<ChatUser> viewers = sources.Select(source => ViewerFactory.Create(source)).ToList();
		return MergeViewers(viewers);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public List<ChatUser> MergeViewers(List<ChatUser> viewers)
	{
		List<ChatUser> added = new List<ChatUser>();
		lock (_lock)
		{
			foreach (ChatUser viewer in viewers)
			{
				ChatUser existing;
				if (_viewers.TryGetValue(viewer.Id, out existing))
				{
					existing.Name = viewer.Name;
					if (viewer.Role != ViewerRole.Unknown)
					{
						existing.Role = viewer.Role;
						existing.NotifyPropertyChanged("states");
					}

					existing.Display = viewer.Display;
					existing.LastActive = DateTime.Now;
					existing.Present = true;
					existing.Type = existing.Type;
				}
				else
				{
					added.Add(viewer);
					_viewers.Add(viewer.Id, viewer);
				}
			}

			if (added.Count > 0)
			{
				ViewersJoined?.Invoke(this, added);
			}
		}

		return added;
	}

	public void SynchronizeViewers(List<ChatMessageSource> sources, Dictionary<string, ViewerTimeout> timeouts = null)
	{
		if (timeouts == null)
		{
			timeouts = new Dictionary<string, ViewerTimeout>();
		}

		lock (_lock)
		{
			// Matching here uses only the source's user id as text, not AreSameViewer, so the name
			// fallback does not apply.
			List<ChatUser> matched = _viewers.Values.Where(viewer => sources.Any(source => string.Equals(viewer.Id, source.GetUserId().ToString()))).ToList();
			// newSources is lazy and is evaluated during the loop below, so each source is checked
			// against the map as it stands after earlier additions; a user id listed twice in
			// sources is therefore added once instead of making Add throw.
			IEnumerable<ChatMessageSource> newSources = sources.Where(source => _viewers.Values.All(viewer => !string.Equals(source.GetUserId().ToString(), viewer.Id)));
			// Computed with ToList before any additions, so viewers added in this call are never
			// marked absent.
			List<ChatUser> missing = _viewers.Values.Where(viewer => sources.All(source => !string.Equals(viewer.Id, source.GetUserId().ToString()))).ToList();
			foreach (ChatUser viewer in matched)
			{
				// If the same user id appears more than once in sources, the first one wins.
				ChatMessageSource match = sources.First(candidate => candidate.GetUserId().ToString() == viewer.Id);
				ChatUser existing;
				if (_viewers.TryGetValue(viewer.Id, out existing))
				{
					// Role is copied unconditionally here, so an Unknown role from the source
					// replaces the stored one.
					existing.Role = match.GetRole();
					existing.Display = match.GetDisplayName();
					existing.Subscribed = match.IsSubscriber();
					existing.LastActive = DateTime.Now;
					existing.Present = true;
					// TimedOut is true only when the timeouts map holds an entry for the user and
					// that entry has not expired; with the default empty map every matched viewer
					// is cleared.
					existing.TimedOut = timeouts.ContainsKey(match.GetUserId()) && !timeouts[match.GetUserId()].IsExpired();
				}
			}

			List<ChatUser> added = new List<ChatUser>();
			foreach (ChatMessageSource newSource in newSources)
			{
				ChatUser viewer = new ChatUser(newSource);
				_viewers.Add(viewer.Id, viewer);
				added.Add(viewer);
			}

			if (added.Count > 0)
			{
				ViewersJoined?.Invoke(this, added);
			}

			foreach (ChatUser viewer in missing)
			{
				ChatUser existing;
				if (_viewers.TryGetValue(viewer.Id, out existing))
				{
					existing.Present = false;
				}
			}
		}
	}

	public List<ChatUser> GetAllViewers()
	{
		List<ChatUser> result;
		lock (_lock)
		{
			// Returns a copy of the values, so callers can enumerate it without holding the lock;
			// the ChatUser objects themselves are shared.
			result = _viewers.Values.ToList();
		}

		return result;
	}

	public ChatUser GetRandomViewer(bool unused = false)
	{
		lock (_lock)
		{
			// Ordering by a fresh Guid per viewer shuffles the present viewers; returns null when
			// none is present.
			return _viewers.Values
				.Where(viewer => viewer.Present)
				.OrderBy(viewer => Guid.NewGuid())
				.FirstOrDefault();
		}
	}

	public ChatUser FindViewer(string userId)
	{
		lock (_lock)
		{
			ChatUser result;
			// Lookup is by the dictionary key; returns null when the id is not stored.
			if (_viewers.TryGetValue(userId, out result))
			{
				return result;
			}
		}

		return null;
	}

	public ChatUser FindViewerByDisplay(string displayName)
	{
		lock (_lock)
		{
			// Returns the first case-insensitive display-name match in dictionary order, or null.
			return _viewers.Values.FirstOrDefault(viewer => string.Equals(viewer.Display, displayName, StringComparison.OrdinalIgnoreCase));
		}
	}

	public ChatUser FindViewerByName(string userName)
	{
		lock (_lock)
		{
			return _viewers.Values.FirstOrDefault(viewer => string.Equals(viewer.Name, userName, StringComparison.OrdinalIgnoreCase));
		}
	}

	/// <summary>
	/// Only refreshes LastActive; presence is left as it is. Returns whether the id was found.
	/// </summary>
	public bool TouchViewer(string userId)
	{
		lock (_lock)
		{
			ChatUser viewer;
			if (_viewers.TryGetValue(userId, out viewer))
			{
				viewer.LastActive = DateTime.Now;
				return true;
			}
		}

		return false;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void ClearTimeout(string userId)
	{
		lock (_lock)
		{
			ChatUser viewer;
			if (_viewers.TryGetValue(userId, out viewer))
			{
				Console.WriteLine(viewer.Name + " was released");
				viewer.TimedOut = false;
			}
		}
	}

	public ChatUser MarkTimedOutByName(string userName)
	{
		ChatUser result = null;
		lock (_lock)
		{
			// Matches the login name ignoring case; returns null and changes nothing when no
			// viewer has that name.
			ChatUser viewer = _viewers.Values.FirstOrDefault(candidate => string.Equals(candidate.Name, userName, StringComparison.OrdinalIgnoreCase));
			if (viewer != null)
			{
				viewer.TimedOut = true;
				result = viewer;
			}
		}

		return result;
	}

	public ChatUser MarkTimedOut(string userId)
	{
		lock (_lock)
		{
			ChatUser viewer;
			if (!_viewers.TryGetValue(userId, out viewer))
			{
				return null;
			}

			viewer.TimedOut = true;
			return viewer;
		}
	}

	/// <summary>
	/// Checks run in a fixed order and the first that passes grants access. A forced viewer passes
	/// only when AllowForced is on. Otherwise each role or flag passes only when the matching
	/// permission flag is set; e.g. a subscribed Moderator with only the Subscriber flag set fails
	/// the Moderator check and passes the Subscriber one. When nothing matches, the result is
	/// whether the Viewer flag is set. Runs without the lock.
	/// </summary>
	public bool HasAccess(ChatUser viewer)
	{
		if (_settings.AllowForced && viewer.Forced)
		{
			return true;
		}

		if (viewer.Role == ViewerRole.Broadcaster && _settings.Permissions.HasFlag(ChatterRoles.Broadcaster))
		{
			return true;
		}

		if (viewer.Role == ViewerRole.Moderator && _settings.Permissions.HasFlag(ChatterRoles.Moderator))
		{
			return true;
		}

		if (viewer.Role == ViewerRole.VIP && _settings.Permissions.HasFlag(ChatterRoles.Vip))
		{
			return true;
		}

		if (viewer.Subscribed && _settings.Permissions.HasFlag(ChatterRoles.Subscriber))
		{
			return true;
		}

		if (viewer.Regular && _settings.Permissions.HasFlag(ChatterRoles.Regular))
		{
			return true;
		}

		return _settings.Permissions.HasFlag(ChatterRoles.Viewer);
	}

	public void ClearLastVoice(ChatUser viewer)
	{
		lock (_lock)
		{
			viewer.LastVoice = null;
		}
	}

	public void SetLastVoice(ChatUser viewer, PlaybackSettings voice)
	{
		lock (_lock)
		{
			viewer.LastVoice = voice;
		}
	}

	public void SetLastVoiceDevice(ChatUser viewer, PlaybackSettings voice, Guid? device)
	{
		lock (_lock)
		{
			viewer.LastVoice = voice;
			viewer.LastVoiceDevice = device;
		}
	}

	/// <summary>
	/// Creates a profile named after the user and adds the legacy voice to it, returning the new
	/// profile id; a null voice gives null and creates nothing. Used only during file migration.
	/// </summary>
	private Guid? ResolveProfileId(string profileName, PlaybackSettings voice)
	{
		if (voice == null)
		{
			return null;
		}

		SpeechProfile profile = _profileStore.CreateProfile(profileName);
		_profileStore.AddVoiceToProfile(profile, voice);
		return new Guid?(profile.Id);
	}

	public void ResetVoice(ChatUser viewer)
	{
		lock (_lock)
		{
			// Puts the configured default voice back and forgets the last voice used.
			viewer.Voice = _settings.DefaultVoice;
			viewer.LastVoice = null;
		}
	}

	public void LockedNoop(ChatUser viewer)
	{
		lock (_lock)
		{
		}
	}

	public List<ChatUser> GetIgnoredViewers()
	{
		List<ChatUser> result;
		lock (_lock)
		{
			result = _viewers.Values.Where(viewer => viewer.Ignored).ToList();
		}

		return result;
	}

	public void ToggleIgnored(ChatUser viewer)
	{
		lock (_lock)
		{
			viewer.Ignored = !viewer.Ignored;
		}
	}

	public void SetIgnored(ChatUser viewer, bool ignored)
	{
		lock (_lock)
		{
			viewer.Ignored = ignored;
		}
	}

	/// <summary>
	/// Returns true only when the flag actually changed; SetForced below follows the same rule.
	/// </summary>
	public bool SetRegular(ChatUser viewer, bool regular)
	{
		bool result;
		lock (_lock)
		{
			if (viewer.Regular == regular)
			{
				result = false;
			}
			else
			{
				viewer.Regular = regular;
				result = true;
			}
		}

		return result;
	}

	public bool SetForced(ChatUser viewer, bool forced)
	{
		bool result;
		lock (_lock)
		{
			if (viewer.Forced == forced)
			{
				result = false;
			}
			else
			{
				viewer.Forced = forced;
				result = true;
			}
		}

		return result;
	}

	public void TouchVoiceState(ChatUser viewer, PlaybackSettings voice)
	{
		lock (_lock)
		{
		}
	}

	public void SetNickname(ChatUser viewer, string nickname)
	{
		lock (_lock)
		{
			viewer.Nickname = nickname;
		}
	}

	/// <summary>
	/// The three paths form a write cycle: data goes to the temp file first, which then replaces
	/// the main file while the previous main file is kept as the backup.
	/// </summary>
	private static string ViewersPath
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return ArchiveBuilder.ResolveSourcePath("Profile/viewers.dat");
		}
	}

	private static string TempPath
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return ArchiveBuilder.ResolveSourcePath("Profile/viewers.temp");
		}
	}

	private static string BackupPath
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return ArchiveBuilder.ResolveSourcePath("Profile/viewers.old");
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void LoadViewers()
	{
		// A leftover temp file means an earlier save stopped partway; it is only logged, and
		// loading continues from the main file.
		if (File.Exists(TempPath))
		{
			Log.Error("[STATE] Found an unfinished write of viewers.");
		}

		// With no file yet, the store is marked loaded and the current, empty map is written so
		// later loads find a file.
		if (!File.Exists(ViewersPath))
		{
			_loaded = true;
			SaveViewers();
			return;
		}

		StreamReader reader = null;
		JsonTextReader jsonReader = null;
		bool needsSave = false;
		JObject root;
		try
		{
			reader = new StreamReader(ViewersPath);
			jsonReader = new JsonTextReader(reader);
			// The top level must be a JSON object; anything else makes the cast throw, and the
			// finally block still closes the readers.
			root = (JObject)JToken.ReadFrom(jsonReader);
			JToken version;
			root.TryGetValue("version", out version);
			// A missing or non-integer version marks the oldest layout: each top-level property's
			// value is one user. Its voice is moved into a new speech profile, replaced by the
			// profile id, and the user is re-keyed by its id under "users", giving version 2.
			if (version == null || version.Type != JTokenType.Integer)
			{
				JObject users = new JObject();
				foreach (JToken entry in root)
				{
					JToken user = Enumerable.First(entry);
					PlaybackSettings voice = user["voice"].ToObject<PlaybackSettings>();
					user["profile"] = ResolveProfileId(string.Format("{0}", user["name"]), voice);
					((JObject)user).Remove("voice");
					users.Add(user["id"].ToString(), user);
				}

				root = new JObject();
				root["version"] = 2;
				root["users"] = users;
				_profileStore.Save();
				// The version token is re-read after each step so the next check sees the new
				// number; the steps fall through, so an old file is upgraded 2 to 3 to 4 in one
				// load.
				root.TryGetValue("version", out version);
			}

			// Version 2 to 3: display, type and name are removed and added again so they sit last
			// in each user object, and ignored is set to the string "False".
			if (((IEnumerable<JToken>)version).Value<int>() == 2)
			{
				JToken users;
				if (root.TryGetValue("users", out users) && users.Type == JTokenType.Object)
				{
					foreach (JToken entry in users)
					{
						JObject user = (JObject)((JProperty)entry).Value;
						string display = user.Value<string>("display");
						string type = user.Value<string>("type");
						string name = user.Value<string>("name");
						user.Remove("display");
						user.Remove("name");
						user.Remove("type");
						user["display"] = display;
						user["type"] = type;
						user["name"] = name;
						user["ignored"] = "False";
					}
				}

				root["version"] = 3;
				root.TryGetValue("version", out version);
				needsSave = true;
			}

			// Version 3 to 4: each user's "previous" voice history and "tracked" subscription
			// entries are moved out into VoiceStore and ResourceHandle records tagged with the
			// user's id, then deleted from the user object.
			if (((IEnumerable<JToken>)version).Value<int>() == 3)
			{
				List<VoiceStore.VoiceRecord> voiceRecords = new List<VoiceStore.VoiceRecord>();
				List<ResourceHandle.SubscriberRecord> subscriberRecords = new List<ResourceHandle.SubscriberRecord>();
				JToken users;
				if (root.TryGetValue("users", out users) && users.Type == JTokenType.Object)
				{
					foreach (JToken entry in users)
					{
						JObject user = (JObject)((JProperty)entry).Value;
						string userId = user.Value<string>("userid");
						JToken previous;
						if (user.TryGetValue("previous", out previous) && previous.Type == JTokenType.Array)
						{
							foreach (JToken item in (JArray)previous)
							{
								JObject voiceEntry = (JObject)item;
								PlaybackSettings settings = voiceEntry["voice"].ToObject<PlaybackSettings>();
								VoiceStore.VoiceRecord record = new VoiceStore.VoiceRecord();
								record.UserId = userId;
								record.VoiceName = settings.Name;
								record.VoiceRate = settings.Rate;
								record.VoicePitch = settings.Pitch;
								record.VoiceVolume = settings.Volume;
								record.Timestamp = voiceEntry.Value<DateTime>("timestamp");
								voiceRecords.Add(record);
							}

							user.Remove("previous");
						}

						JToken tracked;
						if (user.TryGetValue("tracked", out tracked) && tracked.Type == JTokenType.Array)
						{
							foreach (JToken item in (JArray)tracked)
							{
								JObject trackedEntry = (JObject)item;
								ResourceHandle.SubscriberRecord record = new ResourceHandle.SubscriberRecord();
								record.UserId = userId;
								string name = trackedEntry.Value<string>("display");
								string nickname = trackedEntry.Value<string>("nickname");
								// A non-empty nickname is used as the display name; otherwise the
								// entry's display value is used, which also fills UserName.
								record.DisplayName = !string.IsNullOrEmpty(nickname) ? nickname : name;
								record.UserName = name;
								record.Tier = trackedEntry.Value<string>("tier");
								record.Months = trackedEntry.Value<int>("months");
								record.Timestamp = trackedEntry.Value<DateTime>("timestamp");
								subscriberRecords.Add(record);
							}

							user.Remove("tracked");
						}
					}

					// Both stores are created, filled and disposed only when a users object
					// exists; the version is raised to 4 either way.
					VoiceStore voiceStore = new VoiceStore();
					voiceStore.AddVoices(voiceRecords);
					voiceStore.Dispose();
					ResourceHandle subscriberStore = new ResourceHandle();
					subscriberStore.AddSubscribers(subscriberRecords);
					subscriberStore.Dispose();
				}

				root["version"] = 4;
				root.TryGetValue("version", out version);
				needsSave = true;
			}
		}
		finally
		{
			if (jsonReader != null)
			{
				jsonReader.Close();
			}

			if (reader != null)
			{
				reader.Close();
			}
		}

		// A version number the steps above do not know, such as a newer one, skips every migration
		// and is deserialized as is.
		ViewerStoreFile storeFile = root.ToObject<ViewerStoreFile>(JsonTypeRegistry.Deserializer);
		if (storeFile == null)
		{
			storeFile = new ViewerStoreFile();
			needsSave = true;
		}

		lock (_lock)
		{
			_version = storeFile.Version;
			_viewers.Clear();
			foreach (KeyValuePair<string, ChatUser> pair in storeFile.Users)
			{
				// Entries are stored under the keys from the file, not re-keyed by ChatUser.Id,
				// and the map is cleared first so a second load replaces rather than merges.
				_viewers.Add(pair.Key, pair.Value);
			}

			ViewersJoined?.Invoke(this, storeFile.Users.Values.ToList());
		}

		// Saving is enabled only after the map is filled; a save is written back only when a
		// migration ran or the file deserialized to null.
		_loaded = true;
		if (needsSave)
		{
			SaveViewers();
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void SaveViewers()
	{
		if (!_loaded)
		{
			return;
		}

		Stopwatch stopwatch = Stopwatch.StartNew();
		// A named mutex serializes writes across processes; backslashes are stripped from the path
		// because they are reserved in mutex names.
		using (Mutex mutex = new Mutex(false, ViewersPath.Replace("\\", "")))
		{
			bool acquired = false;
			try
			{
				acquired = mutex.WaitOne();
				ViewerStoreFile storeFile = new ViewerStoreFile();
				storeFile.Version = _version;
				lock (_lock)
				{
					// The map is copied under the lock so serialization happens outside it, though
					// the ChatUser objects are still shared with the live map.
					storeFile.Users = new Dictionary<string, ChatUser>(_viewers);
				}
				using (StreamWriter writer = new StreamWriter(TempPath, false))
				{
					JsonTypeRegistry.Serializer.Serialize(writer, storeFile);
					writer.Flush();
				}

				if (File.Exists(ViewersPath))
				{
					// File.Replace swaps the temp file in and keeps the former file as the backup;
					// on first save the temp file is simply moved into place.
					File.Replace(TempPath, ViewersPath, BackupPath);
				}
				else
				{
					File.Move(TempPath, ViewersPath);
				}
			}
			catch (Exception exception)
			{
				// Any failure is logged with its message only and not rethrown; a temp file left
				// behind is reported on the next load.
				Log.Error("[STATE] Exception during write of viewers.\r\n" + exception.Message);
			}
			finally
			{
				// The mutex is released only when WaitOne actually acquired it.
				if (acquired)
				{
					mutex.ReleaseMutex();
				}
			}
		}

		stopwatch.Stop();
		Serilog.Log.Debug(string.Format("[STATE] Serialized to disk in {0}ms.", stopwatch.Elapsed.TotalMilliseconds));
	}

	/// <summary>
	/// Equality comparer whose Equals and GetHashCode come from the two delegates passed in; LINQ
	/// only calls Equals for items whose hashes match.
	/// </summary>
	public class DelegateEqualityComparer<T> : IEqualityComparer<T>
	{
		private readonly Func<T, T, bool> _equals;
		private readonly Func<T, int> _hash;

		public DelegateEqualityComparer(Func<T, T, bool> equals, Func<T, int> hash)
		{
			_equals = equals;
			_hash = hash;
		}

		public bool Equals(T x, T y)
		{
			return _equals(x, y);
		}

		public int GetHashCode(T obj)
		{
			return _hash(obj);
		}
	}

	/// <summary>
	/// Shape of the viewers file: format version, a write time set when the object is created, and
	/// users keyed by id. The version default of 2 is overwritten by SaveViewers and by
	/// deserialization.
	/// </summary>
	internal class ViewerStoreFile
	{
		[JsonProperty("version")]
		public int Version { get; set; } = 2;

		[JsonProperty("t")]
		public DateTime Timestamp { get; set; } = DateTime.Now;

		[JsonProperty("users")]
		public Dictionary<string, ChatUser> Users { get; set; } = new Dictionary<string, ChatUser>();
	}
}
