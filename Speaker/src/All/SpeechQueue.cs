/*
 * Keeps a queue of speech requests and hands them one at a time to loaded speech engine plugins.
 * ApplyJsonAsync loads an engine and collects its voices, and RemoveItemAsync unloads one; after
 * either, the combined voice list is rebuilt. Speak and EnqueueRequest add requests to a
 * concurrent queue. A worker thread polls that queue and plays the next request only when no
 * engine is speaking and the queue is not paused. Engine callbacks raise the Item* events and
 * update the shared state. RemoveRequests does not take requests out of the queue; it flags them,
 * and the worker drops flagged requests when it dequeues them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Serilog;

public class SpeechQueue
{
	/// <summary>
	/// Used only by ApplyRandomVariation to pick rate and pitch values.
	/// </summary>
	private readonly Random _random;

	/// <summary>
	/// Loaded engines, keyed by the registry id passed to ApplyJsonAsync.
	/// </summary>
	private readonly ConcurrentDictionary<string, IConnectorService> _engines = new ConcurrentDictionary<string, IConnectorService>();

	/// <summary>
	/// Flattened voices of all loaded engines, rebuilt by RebuildVoiceList; every voice lookup and
	/// the disable flags work on this list.
	/// </summary>
	private readonly List<VoiceProfile> _voices;

	/// <summary>
	/// Each loaded engine's voice list, keyed by the same registry id as _engines.
	/// </summary>
	private ConcurrentDictionary<string, List<VoiceProfile>> _voicesByEngine = new ConcurrentDictionary<string, List<VoiceProfile>>();

	private readonly ConcurrentQueue<AudioClip> _queue;

	private readonly Thread _workerThread;

	private readonly CancellationTokenSource _cancellation;

	/// <summary>
	/// The request last handed to PlayRequestAsync; it stays set after playback ends, and it is
	/// null until the first request is played.
	/// </summary>
	private AudioClip _current;

	private Speaker.Enums.State _state;

	/// <summary>
	/// Set while paused; while it is set the worker dequeues nothing.
	/// </summary>
	private readonly ManualResetEventSlim _pauseGate;

	/// <summary>
	/// Set by OnItemStarted and reset by OnItemFinished.
	/// </summary>
	private readonly ManualResetEventSlim _speakingGate;

	public event EventHandler<AudioClip> ItemStarted;

	public event EventHandler<AudioClip> ItemFinished;

	public event EventHandler<AudioClip> ItemSkipped;

	public event EventHandler<AudioClip> ItemRemoved;

	public event EventHandler<AudioClip> ItemFailed;

	public event EventHandler<AudioClip> ItemAdded;

	public event EventHandler<Speaker.Enums.State> StateChanged;

	public bool IsPaused => _pauseGate.IsSet;

	public bool IsIdle => _speakingGate.IsSet;

	/// <summary>
	/// Ids of the loaded engines, not voice names.
	/// </summary>
	public List<string> ItemKeys => _engines.Keys.ToList();

	/// <summary>
	/// The worker uses this to wait until every engine has gone quiet before it starts the next
	/// request.
	/// </summary>
	private bool AnySpeaking => _engines.Values.Any((IConnectorService engine) => engine.IsSpeaking);

	public SpeechQueue()
	{
		// The seed is the millisecond part of the clock, so there are only 1000 possible seeds (0
		// to 999).
		_random = new Random(DateTime.Now.Millisecond);
		_voices = new List<VoiceProfile>();
		_queue = new ConcurrentQueue<AudioClip>();
		_pauseGate = new ManualResetEventSlim(initialState: false);
		_cancellation = new CancellationTokenSource();
		// The worker thread starts here, so polling begins as soon as the queue is built.
		_workerThread = new Thread(RunWorker);
		_workerThread.Start();
		_speakingGate = new ManualResetEventSlim(initialState: false);
	}

	~SpeechQueue()
	{
	}

	/// <summary>
	/// Returns false for an unknown plugin id, for settings that fail validation, or when listing
	/// voices throws. An id that is already loaded throws instead. The engine is created by
	/// reflection, with the deserialized settings (or null) as its only constructor argument.
	/// </summary>
	public async Task<bool> ApplyJsonAsync(string name, JObject json)
	{
		if (!AttributedTypeRegistry.EntriesById.TryGetValue(name, out var entry))
		{
			Log.Error("Unknown plugin: " + name);
			return false;
		}
		if (_engines.ContainsKey(name))
		{
			throw new VoiceNotFoundException(entry.Attribute.Name);
		}
		SettingsBase settings = null;
		if (entry.Attribute.SettingsType != null)
		{
			settings = SettingsBase.Deserialize(entry.Attribute.SettingsType, json);
			if (!settings.Validate(out string error))
			{
				string message = string.Concat(new string[5]
				{
					"FAILED SPEAKING 5fa5e212daae46a8a832bb09a43d78d7 ",
					name,
					"722aa88834594ed4ac8f5bf8cc859fe8 ",
					error,
					" ba3e7f18c97d43febe737fdf2ec98a31"
				});
				Log.Error(message);
				return false;
			}
		}
		AudioPlugin plugin = (AudioPlugin)Activator.CreateInstance(entry.Type, new object[1] { settings });
		plugin.AddStopped(OnItemStarted);
		plugin.AddStarted(OnItemFinished);
		plugin.AddStateChanged(OnItemFailed);
		if (entry.Attribute.RequiresConnection)
		{
			await plugin.CheckConnectionAsync();
		}
		// The engine is registered before its voices are listed, so the catch block below must
		// remove it again if listing fails.
		_engines.TryAdd(name, (IConnectorService)plugin);
		try
		{
			List<VoiceProfile> voices = await plugin.ListItemsAsync().ConfigureAwait(continueOnCapturedContext: false);
			// TryAdd keeps any existing entry, so an engine's voices are only replaced after
			// RemoveItemAsync has cleared them.
			_voicesByEngine.TryAdd(name, voices);
			RebuildVoiceList();
		}
		catch (Exception ex)
		{
			Log.Error(ex, "3fa5e212daae46a8a832bb09a43d78d75fa5e212daae46a8a832bb09a43d78d7 " + entry.Attribute.Name + " cf90536b7c844e8ba2f507b1a237d540");
			plugin.RemoveStopped(OnItemStarted);
			plugin.RemoveStarted(OnItemFinished);
			plugin.RemoveStateChanged(OnItemFailed);
			_engines.TryRemove(name, out var _);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Detaches the event handlers, then drops the engine and its voices and rebuilds the voice
	/// list. An id that is known but not loaded does nothing.
	/// </summary>
	public async Task RemoveItemAsync(string name)
	{
		if (AttributedTypeRegistry.EntriesById.TryGetValue(name, out var entry))
		{
			if (_engines.TryGetValue(name, out var engine))
			{
				await engine.ConnectAsync();
				engine.SpeechStarted -= OnItemStarted;
				engine.SpeechFinished -= OnItemFinished;
				engine.SpeechFailed -= OnItemFailed;
				_engines.TryRemove(name, out var _);
				_voicesByEngine.TryRemove(name, out var _);
				RebuildVoiceList();
			}
		}
		else
		{
			Log.Error("08e999025bab46f386f9f80e4a60e7a2c23ca52afd8442ba8a75b33ea54f0899475eb2aab9fe4f4bbfc9bcd2bb86c1f5" + name);
		}
	}

	/// <summary>
	/// Voices are grouped by engine, with engines ordered by their registry display name. Registry
	/// entries that are not loaded add nothing.
	/// </summary>
	private void RebuildVoiceList()
	{
		_voices.Clear();
		foreach (RegistryEntry item in AttributedTypeRegistry.Entries.OrderBy((RegistryEntry entry) => entry.Attribute.Name))
		{
			if (_voicesByEngine.TryGetValue(item.Attribute.Id, out var value))
			{
				_voices.AddRange(value);
			}
		}
	}

	public int GetItemPriority(string name)
	{
		if (_engines.TryGetValue(name, out var value))
		{
			return value.Priority;
		}
		// -1 means the engine is not loaded.
		return -1;
	}

	private void SetState(Speaker.Enums.State state)
	{
		_state = state;
		StateChanged?.Invoke(this, _state);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnItemStarted(object sender, string key)
	{
		if (!AttributedTypeRegistry.EntriesById.TryGetValue(key, out var value))
		{
			return;
		}
		Console.WriteLine(value.Attribute.Name + "b93daa9ffba44b8fb6b2ca152bb34b08");
		ItemStarted?.Invoke(this, _current);
		SetState(Speaker.Enums.State.Speaking);
		_speakingGate.Set();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnItemFinished(object sender, string key)
	{
		if (!AttributedTypeRegistry.EntriesById.TryGetValue(key, out var value))
		{
			return;
		}
		Console.WriteLine(value.Attribute.Name + "1f5ed90920f546ee85afa083322ae755");
		ItemFinished?.Invoke(this, _current);
		// Finishing while the pause gate is set reports Paused, so a pause requested during speech
		// shows once playback ends.
		SetState(IsPaused ? Speaker.Enums.State.Paused : Speaker.Enums.State.Waiting);
		_speakingGate.Reset();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnItemFailed(object sender, string key)
	{
		if (!AttributedTypeRegistry.EntriesById.TryGetValue(key, out var value))
		{
			return;
		}
		Console.WriteLine(value.Attribute.Name + "1f5ed90920f546ee85afa083322ae755");
		ItemFailed?.Invoke(this, _current);
	}

	/// <summary>
	/// Runs on the dedicated worker thread and only forwards to the polling loop.
	/// </summary>
	private async void RunWorker()
	{
		await SpeakLoopAsync(_cancellation);
	}

	private async Task SpeakLoopAsync(CancellationTokenSource cancellation)
	{
		while (true)
		{
			// TryDequeue comes last, so a request leaves the queue only when it is about to be
			// played.
			if (!AnySpeaking && !IsPaused && !_queue.IsEmpty && _queue.TryDequeue(out var request))
			{
				await PlayRequestAsync(request);
			}
			// Cancellation is checked after each play attempt, so StopAsync waits until the
			// current submission has returned.
			if (cancellation.IsCancellationRequested)
			{
				break;
			}
			// Blocks between polls, so a new request can wait up to about 100 ms before it starts.
			Task.Delay(100).Wait();
		}
		// After the loop ends, any engine that is still speaking is reset.
		DisposeEntries();
	}

	private async Task PlayRequestAsync(AudioClip request)
	{
		// IsCached is the marker set by RemoveRequests; such requests are reported as removed and
		// never played.
		if (request.IsCached)
		{
			ItemRemoved?.Invoke(this, request);
			return;
		}
		_current = request;
		// Requests for an engine that was unloaded after they were queued are skipped instead of
		// thrown.
		if (!_engines.ContainsKey(request.VoiceEngineId))
		{
			Log.Error(request.VoiceEngineName + " is not loaded");
			ItemSkipped?.Invoke(this, request);
			return;
		}
		try
		{
			await _engines[request.VoiceEngineId].SubmitAsync(request);
		}
		catch (Exception ex)
		{
			Console.WriteLine(_current.VoiceEngineName + ": " + ex.Message);
			_current.Tag = ex.Message;
			ItemSkipped?.Invoke(this, _current);
			Log.Error(ex, _current.VoiceEngineName + " failed to speak");
			SetState(Speaker.Enums.State.Error);
		}
	}

	/// <summary>
	/// Engines are unloaded first, then the worker is cancelled, and Join blocks the caller until
	/// the worker thread exits.
	/// </summary>
	public async Task StopAsync()
	{
		foreach (string item in _engines.Keys.ToList())
		{
			await RemoveItemAsync(item);
		}
		_cancellation.Cancel();
		_workerThread.Join();
	}

	public List<string> GetEntryNames()
	{
		return _voices.Select((VoiceProfile voice) => voice.Name + " (" + voice.EngineName + ")").ToList();
	}

	public List<VoiceProfile> GetEntries()
	{
		return _voices.ToList();
	}

	public bool ContainsEntry(string name)
	{
		// Voice names are matched case-insensitively; the first match wins.
		return _voices.FirstOrDefault((VoiceProfile voice) => string.Equals(name, voice.Name, StringComparison.OrdinalIgnoreCase)) != null;
	}

	public void ResetEntryFlags()
	{
		_voices.ForEach(delegate(VoiceProfile voice)
		{
			voice.IsDisabled = false;
		});
	}

	public bool DisableEntry(string name)
	{
		VoiceProfile voice = _voices.FirstOrDefault((VoiceProfile candidate) => string.Equals(name, candidate.Name, StringComparison.OrdinalIgnoreCase));
		if (voice != null)
		{
			voice.IsDisabled = true;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns false only for a null or empty locale; otherwise it returns true even when no voice
	/// matches.
	/// </summary>
	public bool DisableAllEntries(string locale)
	{
		if (string.IsNullOrEmpty(locale))
		{
			return false;
		}
		foreach (VoiceProfile item in _voices.Where((VoiceProfile voice) => string.Equals(voice.Locale, locale, StringComparison.OrdinalIgnoreCase)))
		{
			item.IsDisabled = true;
		}
		return true;
	}

	/// <summary>
	/// Replaces the whole disabled set: every flag is cleared first, then names and locales are
	/// applied. Unknown names are ignored. A null names list throws, but locales may be null.
	/// </summary>
	public void SetDisabledEntries(List<string> names, List<string> locales = null)
	{
		ResetEntryFlags();
		foreach (string item in names)
		{
			DisableEntry(item);
		}
		if (locales == null)
		{
			return;
		}
		foreach (string locale in locales)
		{
			foreach (VoiceProfile item2 in _voices.Where((VoiceProfile voice) => string.Equals(voice.Locale, locale, StringComparison.OrdinalIgnoreCase)))
			{
				item2.IsDisabled = true;
			}
		}
	}

	public List<VoiceProfile> GetEnabledEntries()
	{
		return _voices.Where((VoiceProfile voice) => !voice.IsDisabled).ToList();
	}

	public Guid EnqueueRequest(AudioClip request)
	{
		// The title is trimmed in place. A blank title returns Guid.Empty and is neither announced
		// nor queued.
		request.Title = request.Title.Trim();
		if (string.IsNullOrEmpty(request.Title))
		{
			return Guid.Empty;
		}
		// ItemAdded fires before the request is actually in the queue.
		ItemAdded?.Invoke(this, request);
		_queue.Enqueue(request);
		return request.Id;
	}

	/// <summary>
	/// Always uses a random enabled voice. Volume is fixed at 1.0, and rate and pitch go through
	/// the random variation.
	/// </summary>
	public SpeechSettings CreateSettings(double rate = 1.0, double pitch = 1.0)
	{
		VoiceProfile voice = FindVoice(string.Empty, true);
		ApplyRandomVariation(true, voice.EngineId, ref rate, ref pitch);
		return new SpeechSettings(voice, rate, 1.0, pitch);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public Guid Speak(string text, string voiceName, double rate = 1.0, float volume = 1f, double pitch = 1.0, Guid? id = null, object tag = null, bool isEssential = false)
	{
		bool isRandom = string.Equals("55357653a0c84d1798af2418caae3e5e", voiceName, StringComparison.OrdinalIgnoreCase);
		// For a name that is not the random marker, an unknown voice throws
		// EntryNotFoundException.
		VoiceProfile voice = FindVoice(voiceName, isRandom);
		ApplyRandomVariation(isRandom, voice.EngineId, ref rate, ref pitch);
		text = text.Replace("ae617ffaa6974519bd92a8f305392ee3", "be7cff68d45978cdac52a236362beb56");
		text = text.Replace("e7b352c47e1e45079aed6c883ccaaf60", "243935b35e5edfffe205cfde21a8e163");
		AudioClip request = new AudioClip(text, isRandom, voice, rate, volume, pitch, id, tag, isEssential);
		return EnqueueRequest(request);
	}

	public List<AudioClip> GetQueuedRequests()
	{
		return _queue.ToList();
	}

	public Speaker.Enums.State GetState()
	{
		return _state;
	}

	/// <summary>
	/// Empties the queue without raising ItemRemoved for the requests it drops.
	/// </summary>
	public void ClearQueue()
	{
		AudioClip _;
		while (_queue.TryDequeue(out _))
		{
		}
	}

	public void Pause()
	{
		_pauseGate.Set();
		if (!IsIdle)
		{
			SetState(Speaker.Enums.State.Paused);
		}
	}

	public void Resume()
	{
		if (!_pauseGate.IsSet)
		{
			return;
		}
		_pauseGate.Reset();
		SetState(Speaker.Enums.State.Waiting);
	}

	public void DisposeEntries()
	{
		foreach (KeyValuePair<string, IConnectorService> item in _engines)
		{
			if (item.Value.IsSpeaking)
			{
				item.Value.Reset();
			}
		}
	}

	/// <summary>
	/// The predicate receives _current, which is null before the first request is played.
	/// </summary>
	public bool StopCurrentIf(Func<AudioClip, bool> predicate)
	{
		if (predicate(_current))
		{
			DisposeEntries();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Pauses while it scans, unless already paused, and restores the previous pause state
	/// afterwards. Matching requests are only flagged, so RemovedCount also counts requests that
	/// were flagged by an earlier call.
	/// </summary>
	public RemovalResult RemoveRequests(Func<AudioClip, bool> predicate)
	{
		RemovalResult result = new RemovalResult();
		bool wasPaused = _pauseGate.IsSet;
		if (!wasPaused)
		{
			Pause();
		}
		foreach (AudioClip item in _queue)
		{
			if (predicate(item))
			{
				result.RemovedCount++;
				result.AnyRemoved = true;
				item.IsCached = true;
			}
		}
		if (predicate(_current))
		{
			DisposeEntries();
			result.CurrentStopped = true;
		}
		if (!wasPaused)
		{
			Resume();
		}
		return result;
	}

	private VoiceProfile FindVoice(string name, bool isRandom)
	{
		VoiceProfile voice;
		if (isRandom)
		{
			voice = PickRandomVoice();
		}
		else
		{
			voice = _voices.FirstOrDefault((VoiceProfile candidate) => string.Equals(name, candidate.Name, StringComparison.OrdinalIgnoreCase)) ?? throw new EntryNotFoundException(name);
		}
		return voice;
	}

	private VoiceProfile PickRandomVoice()
	{
		return RandomPicker.Pick(_voices.Where((VoiceProfile voice) => !voice.IsDisabled));
	}

	/// <summary>
	/// Returns the stored list itself, so changes the caller makes show up in this engine's entry.
	/// </summary>
	public List<VoiceProfile> GetEntriesFor(string name)
	{
		if (_voicesByEngine.TryGetValue(name, out var value))
		{
			return value;
		}
		return new List<VoiceProfile>();
	}

	/// <summary>
	/// Only random voices are changed. Rate 1.0 becomes a whole number from -2 to 2 (Next's upper
	/// bound is exclusive), and any other rate becomes 1.0. Pitch 1.0 becomes a whole number from
	/// -10 to 10, and any other pitch becomes 0. For example, rate 1.0 with a draw of -1 gives -1,
	/// while rate 1.5 gives 1.0.
	/// </summary>
	private void ApplyRandomVariation(bool isRandom, string engineId, ref double rate, ref double pitch)
	{
		if (!isRandom)
		{
			return;
		}
		if (rate == 1.0)
		{
			rate = _random.Next(-2, 3);
		}
		else
		{
			rate = 1.0;
		}
		if (pitch == 1.0)
		{
			pitch = _random.Next(-10, 11);
		}
		else
		{
			pitch = 0.0;
		}
	}
}
