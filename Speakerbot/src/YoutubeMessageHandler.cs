/*
 * Listens on a WebSocketClient for donation and merchandise events, turns each one into queued
 * text-to-speech, and reconnects on its own with a growing delay. The constructor creates the
 * socket, attaches the four socket handlers and sets up a one-shot reconnect timer at 2 seconds.
 * When the socket closes, OnSocketClosed starts that timer, unless the close was manual or
 * AutoReconnect is off. The timer handler doubles the delay, calls ConnectAsync and caps the delay
 * at two minutes. Any incoming message puts the delay back to 2 seconds. Both event handlers pass
 * the same settings checks, fill a settings template, find a voice and preset, and queue the text
 * with TextToSpeechService.
 */
using System;

using System.Collections.Concurrent;


using System.Diagnostics;

using System.Linq;


using System.Net.WebSockets;

using System.Runtime.CompilerServices;

using System.Threading;

using System.Threading.Tasks;

using Newtonsoft.Json;

using Serilog;

using Speaker.bot.Enums;



/// <summary>
/// Owns one socket and one reconnect timer for its whole lifetime; callers manage the connection
/// through ConnectAsync, Connect and StopReconnectTimer.
/// </summary>
public class DonationSpeaker

{

	/// <summary>
	/// Raised from OnMessage, so it fires for every message received, not only for the first one
	/// after a connect.
	/// </summary>
	public event EventHandler Opened;

	/// <summary>
	/// Raised by ConnectAsync just before it hands text to the socket and starts connecting.
	/// </summary>
	public event EventHandler Disconnected;

	/// <summary>
	/// Raised by ConnectAsync when no usable source text is found or when the socket connect
	/// returns false.
	/// </summary>
	public event EventHandler Reconnecting;

	public event EventHandler Closed;

	public bool IsConnected
	{
		get
		{
			// Reads the field into a local and returns false when no socket exists, without
			// touching the socket.
			WebSocketClient socket = _socket;
			if (socket == null)
			{
				return false;
			}
			return IsSocketConnected(socket);
		}
	}

	public event EventHandler<Tuple<string, string>> LogMessageReceived;

	private readonly WebSocketClient _socket;

	/// <summary>
	/// When true, later close events schedule no reconnect and a pending timer tick returns early.
	/// Connect sets it from its argument; ConnectAsync clears it.
	/// </summary>
	private bool _manualDisconnect;

	private readonly BotSettings _settings;

	private readonly RecordStore _recordStore;

	private readonly ViewerRegistry _viewerRegistry;

	private readonly VoiceCatalog _voiceCatalog;

	private readonly TextToSpeechService _textToSpeech;

	/// <summary>
	/// One-shot timer, since AutoReset is false. Its Interval is the current reconnect delay, which
	/// OnReconnectTimerElapsed grows and OnMessage resets.
	/// </summary>
	private readonly System.Timers.Timer _reconnectTimer;

	public DonationSpeaker(BotSettings settings, RecordStore recordStore, ViewerRegistry viewerRegistry, VoiceCatalog voiceCatalog, TextToSpeechService textToSpeech)
	{
		_settings = settings;
		_recordStore = recordStore;
		_viewerRegistry = viewerRegistry;
		_voiceCatalog = voiceCatalog;
		_textToSpeech = textToSpeech;
		_socket = CreateSocket();
		// Each handler is attached once here, so every socket event reaches this instance for its
		// whole lifetime.
		SubscribeMessages(_socket, new EventHandler<string>(OnMessage));
		SubscribeClose(_socket, new EventHandler<WebSocketCloseStatus>(OnSocketClosed));
		SubscribeDonations(_socket, new EventHandler<DonationEventArgs>(OnDonation));
		SubscribeMerchandise(_socket, new EventHandler<MerchandiseEventArgs>(OnMerchandise));
		_reconnectTimer = CreateTimer();
		SetTimerInterval(_reconnectTimer, TimeSpan.FromSeconds(2.0).TotalMilliseconds);
		SetTimerAutoReset(_reconnectTimer, false);
	}

	private void OnMessage(object sender, string message)
	{
		// A received message counts as a live connection, so any pending reconnect handler is
		// removed and the backoff returns to its 2-second start.
		UnsubscribeElapsed(_reconnectTimer, OnReconnectTimerElapsed);
		SetTimerInterval(_reconnectTimer, TimeSpan.FromSeconds(2.0).TotalMilliseconds);
		Opened?.Invoke(this, EventArgs.Empty);
	}

	private void OnSocketClosed(object sender, WebSocketCloseStatus status)
	{
		// Closed is raised on every close, before the checks that decide whether to reconnect.
		Closed?.Invoke(this, EventArgs.Empty);
		if (_manualDisconnect)
		{
			return;
		}
		if (!_settings.streamlabs.AutoReconnect)
		{
			return;
		}
		// A running timer has its handler removed before the handler is added again below. Elapsed
		// is a += event, so adding it twice would run the reconnect twice per tick.
		if (IsTimerEnabled(_reconnectTimer))
		{
			UnsubscribeElapsed(_reconnectTimer, OnReconnectTimerElapsed);
			StopTimer(_reconnectTimer);
		}
		SubscribeElapsed(_reconnectTimer, OnReconnectTimerElapsed);
		StartTimer(_reconnectTimer);
	}

	/// <summary>
	/// Backoff example starting at 2000 ms: successive ticks set 4000, 8000, … 64000, then 128000.
	/// The check after the connect attempt lowers anything above 120000 ms to 120000, so later
	/// attempts wait two minutes each.
	/// </summary>
	private async void OnReconnectTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
	{
		if (_manualDisconnect)
		{
			return;
		}
		LogDebugText("AUTO RESTART");
		// Removes the handler first, so a fresh close event has to attach it again before another
		// tick can reconnect.
		UnsubscribeKeepAlive(_reconnectTimer, OnReconnectTimerElapsed);
		System.Timers.Timer timer = _reconnectTimer;
		SetKeepAliveInterval(timer, GetKeepAliveInterval(timer) * 2.0);
		await ConnectAsync();
		// The cap is applied only after the connect attempt, so the value just doubled stays on
		// the timer while ConnectAsync runs.
		if (GetKeepAliveInterval(_reconnectTimer) > TimeSpan.FromMinutes(2.0).TotalMilliseconds)
		{
			System.Timers.Timer cappedTimer = _reconnectTimer;
			SetKeepAliveInterval(cappedTimer, TimeSpan.FromMinutes(2.0).TotalMilliseconds);
		}
	}

	public void StopReconnectTimer()
	{
		if (IsTimerEnabled(_reconnectTimer))
		{
			StopTimer(_reconnectTimer);
		}
	}

	public async Task<bool> ConnectAsync()
	{
		// Looks up a source in the record store under GuidRegistry.ThirdKey. A missing entry or a
		// null or empty result text stops the connect before the socket is touched.
		if (!_recordStore._wLocYtaulaJ68MEIo64HY0Jb10r(GuidRegistry.ThirdKey, out AlternateTextSource source) || IsEmptyText(GetResultText(source)))
		{
			RaiseLogMessage("YoutubeRetry", "");
			LogError("Get Youtube Error");
			Reconnecting?.Invoke(this, EventArgs.Empty);
			return false;
		}
		// Clears any earlier manual flag, so a close after this connect can schedule a reconnect
		// again.
		_manualDisconnect = false;
		Disconnected?.Invoke(this, EventArgs.Empty);
		// The source text goes to the socket before the connect call, and the connect is attempted
		// only after this call returns.
		SendPendingText(_socket, GetResultText(source));
		// ConfigureAwait(false) lets the continuation, including the Reconnecting event, run on a
		// thread-pool thread instead of the caller's context.
		if (!await ConnectSocketAsync(_socket).ConfigureAwait(continueOnCapturedContext: false))
		{
			Reconnecting?.Invoke(this, EventArgs.Empty);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Stops and detaches the reconnect timer and resets the socket if it is open. With isManual
	/// true, the resulting close schedules no reconnect.
	/// </summary>
	public void Connect(bool isManual = false)
	{
		_manualDisconnect = isManual;
		if (IsTimerEnabled(_reconnectTimer))
		{
			StopTimer(_reconnectTimer);
		}
		UnsubscribeElapsed(_reconnectTimer, OnReconnectTimerElapsed);
		if (IsSocketOpen(_socket))
		{
			ResetSocket(_socket);
		}
	}

	public void SendMessage(string message)
	{
		SendText(_socket, message);
	}

	private void RaiseLogMessage(string label, string message)
	{
		LogMessageReceived?.Invoke(this, new Tuple<string, string>(label, message));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnDonation(object sender, DonationEventArgs donation)
	{
		// Logged before any setting is checked, so the donation shows in the log even when speech
		// is off.
		RaiseLogMessage("YoutubeComment", JoinStrings(new string[] { GetDonorName(donation), " (", GetDonationMessage(donation), ") :", GetDonorId(donation), "" }));
		if (!_settings.Enabled)
		{
			return;
		}
		if (!_settings.events.Speak)
		{
			return;
		}
		if (!_settings.events.Donations)
		{
			return;
		}
		// Collects donor name, amount, message, donor id and currency, in that order, as the data
		// for the donation template.
		var record = new FormattedPaymentRecord<string, decimal, string, string, string>(GetDonorName(donation), GetDonationAmount(donation), GetDonationMessage(donation), GetDonorId(donation), GetDonationCurrency(donation));
		string quickSpeak = TemplateRenderer._9kwujxklsGnrwsxzSs3YNsfIcPE(_settings.events._JJGIDBpD45FzHhrgvVzvUPLxkjk(EventString.Donation), record);
		// FindProfile gets the event voice and the default voice. A null result means nothing is
		// spoken.
		AudioSource voice = _voiceCatalog.FindProfile(_settings.events.Voice, _settings.DefaultVoice);
		if (voice == null)
		{
			return;
		}
		SpeechPreset preset = voice._0kQ91nAXWM78wabL4PDp7N2zMNA();
		if (SpeechPreset.IsEqualTo(preset, null))
		{
			return;
		}
		// A minimum of 0 or below turns the filter off. With a minimum of 5, a donation of 4.99 is
		// not spoken, and 5.00 is.
		if (_settings.events.DonationMinAmount > 0 && (decimal)_settings.events.DonationMinAmount > GetDonationAmount(donation))
		{
			return;
		}
		// The device comes from the voice's AudioDevice and the global text-to-speech DeviceGuid.
		Guid? deviceGuid = RandomTokenGenerator.CoalesceGuid(voice.AudioDevice, _settings.textToSpeech.DeviceGuid);
		NamedEventInfo speakerOptions = new NamedEventInfo
		{
			Name = GetDonorName(donation),
			State = preset,
			Label = quickSpeak,
			Details = donation
		};
		try
		{
			_textToSpeech.QueueSpeech(quickSpeak, preset, deviceGuid, speakerOptions, false);
		}
		catch (SpeechException)
		{
			LogDebug(JoinThreeStrings(preset.Name, "\r\n", GetDonorName(donation)));
			RaiseLogMessage("Error", JoinThreeStrings(preset.Name, "\r\n", GetDonorName(donation)));
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnMerchandise(object sender, MerchandiseEventArgs merchandise)
	{
		// Logged before any setting is checked, in the form name/detail:Level:.
		RaiseLogMessage("YoutubeComment", JoinFourStrings(GetMerchandiseName(merchandise), "/", GetMerchandiseDetail(merchandise), ":Level:"));
		if (!_settings.Enabled)
		{
			return;
		}
		if (!_settings.events.Speak)
		{
			return;
		}
		if (!_settings.events.Merchandise)
		{
			return;
		}
		// Collects merchandise name, detail and id as the data for the merchandise template.
		// Unlike donations, no amount filter is applied.
		var notice = new ProductNotice<string, string, string>(GetMerchandiseName(merchandise), GetMerchandiseDetail(merchandise), GetMerchandiseId(merchandise));
		string quickSpeak = TemplateRenderer._9kwujxklsGnrwsxzSs3YNsfIcPE(_settings.events._JJGIDBpD45FzHhrgvVzvUPLxkjk(EventString.Merchandise), notice);
		AudioSource voice = _voiceCatalog.FindProfile(_settings.events.Voice, _settings.DefaultVoice);
		if (voice == null)
		{
			return;
		}
		SpeechPreset preset = voice._0kQ91nAXWM78wabL4PDp7N2zMNA();
		if (SpeechPreset.IsEqualTo(preset, null))
		{
			return;
		}
		Guid? deviceGuid = RandomTokenGenerator.CoalesceGuid(voice.AudioDevice, _settings.textToSpeech.DeviceGuid);
		NamedEventInfo speakerOptions = new NamedEventInfo
		{
			Name = GetMerchandiseName(merchandise),
			State = preset,
			Label = quickSpeak,
			Details = merchandise
		};
		try
		{
			_textToSpeech.QueueSpeech(quickSpeak, preset, deviceGuid, speakerOptions, false);
		}
		catch (SpeechException)
		{
			LogDebug(JoinThreeStrings(preset.Name, "\r\n", GetMerchandiseName(merchandise)));
			RaiseLogMessage("Error", JoinThreeStrings(preset.Name, "\r\n", GetMerchandiseName(merchandise)));
		}
	}

	private static string GetResultText(AlternateTextSource source)
	{
		return source._Mo84rzcb0gRnxSmA5MayYwGr2pC();
	}

	private static bool IsEmptyText(string text)
	{
		return string.IsNullOrEmpty(text);
	}

	private static void LogError(string message)
	{
		Serilog.Log.Error(message);
	}

	private static void SendPendingText(WebSocketClient socket, string text)
	{
		socket._u0Dzbn00qI8IKNotAgxqkoMRE0F(text);
	}

	private static Task<bool> ConnectSocketAsync(WebSocketClient socket)
	{
		return socket._AcP1ajA70qIqYTNhcJ2ANuWoHbL();
	}

	private static void LogDebugText(string message)
	{
		Serilog.Log.Debug(message);
	}

	/// <summary>
	/// Does the same as UnsubscribeElapsed, on the reconnect timer's Elapsed event.
	/// </summary>
	private static void UnsubscribeKeepAlive(System.Timers.Timer timer, System.Timers.ElapsedEventHandler handler)
	{
		timer.Elapsed -= handler;
	}

	/// <summary>
	/// Reads the reconnect timer's Interval in milliseconds, which is the current backoff delay.
	/// </summary>
	private static double GetKeepAliveInterval(System.Timers.Timer timer)
	{
		return timer.Interval;
	}

	private static void SetKeepAliveInterval(System.Timers.Timer timer, double interval)
	{
		timer.Interval = interval;
	}

	internal static bool IsSocketConnected(WebSocketClient socket)
	{
		return socket._2dgdTHH4HKRIOLw7PSjATh7dO7eA();
	}

	internal static WebSocketClient CreateSocket()
	{
		return new WebSocketClient();
	}

	internal static void SubscribeMessages(WebSocketClient socket, EventHandler<string> handler)
	{
		socket._p8uwRVcOj93eLVZ4F1sszLAvsiE(handler);
	}

	internal static void SubscribeClose(WebSocketClient socket, EventHandler<WebSocketCloseStatus> handler)
	{
		socket._iE8FmkssJLKEVUqZWQ6VWmvGUMD(handler);
	}

	internal static void SubscribeDonations(WebSocketClient socket, EventHandler<DonationEventArgs> handler)
	{
		socket._V2JSeWNkx8Xze6MB0E6OXJcdwJP(handler);
	}

	internal static void SubscribeMerchandise(WebSocketClient socket, EventHandler<MerchandiseEventArgs> handler)
	{
		socket._SAcIhFOunydbL5d8yl3j2yrfGwQ(handler);
	}

	internal static System.Timers.Timer CreateTimer()
	{
		return new System.Timers.Timer();
	}

	internal static void SetTimerInterval(System.Timers.Timer timer, double interval)
	{
		timer.Interval = interval;
	}

	internal static void SetTimerAutoReset(System.Timers.Timer timer, bool autoReset)
	{
		timer.AutoReset = autoReset;
	}

	internal static void UnsubscribeElapsed(System.Timers.Timer timer, System.Timers.ElapsedEventHandler handler)
	{
		timer.Elapsed -= handler;
	}

	internal static bool IsTimerEnabled(System.Timers.Timer timer)
	{
		return timer.Enabled;
	}

	internal static void StopTimer(System.Timers.Timer timer)
	{
		timer.Stop();
	}

	internal static void SubscribeElapsed(System.Timers.Timer timer, System.Timers.ElapsedEventHandler handler)
	{
		timer.Elapsed += handler;
	}

	internal static void StartTimer(System.Timers.Timer timer)
	{
		timer.Start();
	}

	/// <summary>
	/// Calls the same socket member as IsSocketConnected.
	/// </summary>
	internal static bool IsSocketOpen(WebSocketClient socket)
	{
		return socket._2dgdTHH4HKRIOLw7PSjATh7dO7eA();
	}

	internal static void ResetSocket(WebSocketClient socket)
	{
		socket._NmzACkrsmW4P9NL6vul9j3CHCmc();
	}

	internal static void SendText(WebSocketClient socket, string text)
	{
		socket._w8JDeq7FkW90XzSqRnMu7eps0Tg(text);
	}

	internal static string GetDonorName(DonationEventArgs donation)
	{
		return donation._enozpGv4KgFdC8W3P9nJ15QyJyD();
	}

	internal static string GetDonationMessage(DonationEventArgs donation)
	{
		return donation._9DJajhhqjNBTS6XKiDjttGsH6FK();
	}

	internal static string GetDonorId(DonationEventArgs donation)
	{
		return donation._JBLQFNHu0ZXnIFNfIgeZxNGQVwh();
	}

	internal static string JoinStrings(string[] parts)
	{
		return string.Concat(parts);
	}

	internal static decimal GetDonationAmount(DonationEventArgs donation)
	{
		return donation._3dT21mYdQw5xsLrKQftmaqysXPG();
	}

	internal static string GetDonationCurrency(DonationEventArgs donation)
	{
		return donation._Ab0b5xff807FTUHqO9UIYBA4YZCb();
	}

	/// <summary>
	/// Plain concatenation. The callers put a CRLF between preset name and donor or item name.
	/// </summary>
	internal static string JoinThreeStrings(string first, string second, string third)
	{
		return first + second + third;
	}

	internal static void LogDebug(string message)
	{
		Log.Debug(message);
	}

	internal static string GetMerchandiseName(MerchandiseEventArgs merchandise)
	{
		return merchandise._MPOxVNvMFRHwaibl1D9qe3aLm8w();
	}

	internal static string GetMerchandiseDetail(MerchandiseEventArgs merchandise)
	{
		return merchandise._spq3yuhSkquBVkKd7AQSV3ex1ks();
	}

	internal static string JoinFourStrings(string first, string second, string third, string fourth)
	{
		return first + second + third + fourth;
	}

	internal static string GetMerchandiseId(MerchandiseEventArgs merchandise)
	{
		return merchandise._uD1a4G74zegbzzpdBgZuEZiuznU();
	}
}
