/*
 * Connects a StreamElements socket client using stored OAuth tokens, passes its log, session and
 * connection events on to subscribers, and turns incoming tips into speech. Tokens are loaded in
 * the constructor and saved back whenever the socket reports a session change; LogOut deletes
 * them. When the socket closes, a one-shot timer retries ConnectAsync, but only if auto-reconnect
 * is enabled and Disconnect(true) was not called. The retry interval starts at 2 seconds, doubles
 * up to 2 minutes, and goes back to 2 seconds once a session is ready. Tips are logged, filtered
 * by settings, formatted from a template and sent to the speech service with a voice taken from
 * the catalog.
 */
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Threading.Tasks;
using System.Timers;
using Serilog;
using Speaker.bot.Enums;
using Speaker.bot.Models;

public class DonationSpeechClient
{
	private const string AppId = "YOUR_APP_ID";

	private const string AppSecret = "YOUR_APP_SECRET";

	private readonly TtsSettings _settings;

	private readonly TokenStore2 _tokenStore;

	private readonly ViewerRegistry _viewerRegistry;

	private readonly SpeakerPersistence _voiceCatalog;

	private readonly SpeechService _textToSpeech;

	private readonly StreamElementsClient _socket;

	private static readonly List<string> Scopes = new List<string>
	{
		OAuthScopes.ActivitiesRead
	};

	/// <summary>
	/// Disconnect(stop) sets this and ConnectAsync clears it. While it is true, neither a close nor
	/// a pending timer tick starts a reconnect.
	/// </summary>
	private bool _stopped;

	/// <summary>
	/// AutoReset is false, so each Start fires once. Its Elapsed handler is attached only while a
	/// reconnect is pending.
	/// </summary>
	private readonly Timer _reconnectTimer;

	public event EventHandler<LogMessage> LogRaised;

	public event EventHandler SessionReady;

	public event EventHandler Ready;

	public event EventHandler Connecting;

	public event EventHandler ConnectFailed;

	public event EventHandler Closed;

	public bool IsConnected
	{
		get
		{
			StreamElementsClient socket = this._socket;
			if (socket == null)
			{
				return false;
			}
			return socket.IsConnected;
		}
	}

	public event EventHandler<Tuple<string, string>> LogEntryAdded;

	public DonationSpeechClient(TtsSettings settings, TokenStore2 tokenStore, ViewerRegistry viewerRegistry, SpeakerPersistence voiceCatalog, SpeechService textToSpeech)
	{
		OAuthTokens tokens;
		this._settings = settings;
		this._tokenStore = tokenStore;
		this._viewerRegistry = viewerRegistry;
		this._voiceCatalog = voiceCatalog;
		this._textToSpeech = textToSpeech;
		// If no token is stored, an empty token object is used so the socket can still run its
		// authorization flow. The client id and secret are written onto whichever object is used.
		if (!this._tokenStore.TryGetToken(KnownGuids.FourthId, out tokens))
		{
			tokens = new OAuthTokens();
		}
		tokens.ClientId = AppId;
		tokens.ClientSecret = AppSecret;
		this._socket = new StreamElementsClient(System.Windows.Forms.Application.ProductName, DonationSpeechClient.Scopes, tokens, "http://localhost:8113/");
		this._socket.Log += OnLog;
		this._socket.SessionChanged += OnSessionChanged;
		this._socket.StatusChanged += OnStatusChanged;
		this._socket.SessionReady += OnSessionReady;
		this._socket.Opened += OnReady;
		this._socket.Disconnected += OnClosed;
		this._socket.TipReceived += OnTip;
		this._reconnectTimer = new Timer();
		Timer timer = this._reconnectTimer;
		TimeSpan timeSpan = TimeSpan.FromSeconds(2d);
		timer.Interval = timeSpan.TotalMilliseconds;
		this._reconnectTimer.AutoReset = false;
	}

	private void OnLog(object sender, LogMessage e)
	{
		this.LogRaised?.Invoke(this, e);
	}

	private void OnReady(object sender, EventArgs e)
	{
		this.Ready?.Invoke(this, EventArgs.Empty);
	}

	private void OnSessionReady(object sender, EventArgs e)
	{
		// Detaching the retry handler and restoring the 2-second interval ends any backoff once a
		// session is established.
		this._reconnectTimer.Elapsed -= OnReconnectTimerElapsed;
		this._reconnectTimer.Interval = TimeSpan.FromSeconds(2d).TotalMilliseconds;
		EventHandler eventHandler = this.SessionReady;
		if (eventHandler != null)
		{
			eventHandler(this, EventArgs.Empty);
		}
	}

	private async void OnStatusChanged(object sender, string status)
	{
		// Any status change triggers authentication; the status string itself is not inspected.
		await this._socket.AuthenticateAsync();
	}

	private void OnClosed(object sender, WebSocketCloseStatus status)
	{
		EventHandler eventHandler = this.Closed;
		if (eventHandler != null)
		{
			eventHandler(this, EventArgs.Empty);
		}
		if (this._stopped)
		{
			return;
		}
		if (!this._settings.StreamElements.AutoReconnect)
		{
			return;
		}
		// The handler is detached and the timer stopped before being reattached and restarted, so
		// a close during a pending retry restarts the wait instead of attaching the handler twice.
		if (this._reconnectTimer.Enabled)
		{
			this._reconnectTimer.Elapsed -= OnReconnectTimerElapsed;
			this._reconnectTimer.Stop();
		}
		this._reconnectTimer.Elapsed += OnReconnectTimerElapsed;
		this._reconnectTimer.Start();
	}

	private async void OnReconnectTimerElapsed(object sender, ElapsedEventArgs e)
	{
		if (this._stopped)
		{
			return;
		}
		// The interval is doubled before this retry, so a further close waits longer: 2s becomes
		// 4, 8, 16, 32, 64, then 128, which is capped to 120 seconds.
		this._reconnectTimer.Interval = this._reconnectTimer.Interval * 2.0;
		if (this._reconnectTimer.Interval > TimeSpan.FromMinutes(2d).TotalMilliseconds)
		{
			this._reconnectTimer.Interval = TimeSpan.FromMinutes(2d).TotalMilliseconds;
		}
		Log.Debug("StreamElements: Trying again soon");
		// The handler is detached before connecting; if this attempt ends in another close,
		// OnClosed attaches it again.
		this._reconnectTimer.Elapsed -= OnReconnectTimerElapsed;
		await this.ConnectAsync(false);
	}

	private void OnSessionChanged(object sender, OAuthTokens tokens)
	{
		this._tokenStore.Upsert(KnownGuids.FourthId, tokens);
	}

	public void LogOut()
	{
		Log.Debug("StreamElements: log out");
		this._socket.ResetSession();
		this._tokenStore.DeleteToken(KnownGuids.FourthId);
	}

	public void StopReconnect()
	{
		// Stops a pending retry without changing _stopped or detaching the handler.
		if (this._reconnectTimer.Enabled)
		{
			this._reconnectTimer.Stop();
		}
	}

	public async Task<bool> ConnectAsync(bool skipAuthorization = false)
	{
		this._stopped = false;
		EventHandler eventHandler = this.Connecting;
		if (eventHandler != null)
		{
			eventHandler(this, EventArgs.Empty);
		}
		// ConnectFailed is raised only when the socket's ConnectAsync returns false.
		if (await this._socket.ConnectAsync(skipAuthorization))
		{
			return true;
		}
		EventHandler eventHandler2 = this.ConnectFailed;
		if (eventHandler2 != null)
		{
			eventHandler2(this, EventArgs.Empty);
		}
		return false;
	}

	public void Disconnect(bool stop = false)
	{
		// With stop false, a later close can still schedule a retry; with stop true, retries are
		// suppressed until ConnectAsync runs again.
		this._stopped = stop;
		if (this._reconnectTimer.Enabled)
		{
			this._reconnectTimer.Elapsed -= OnReconnectTimerElapsed;
			this._reconnectTimer.Stop();
		}
		if (this._socket.IsConnected)
		{
			this._socket.Disconnect();
		}
	}

	public void SendMessage(string message)
	{
		// The send task is discarded, so callers learn nothing about whether the send completed or
		// failed.
		_ = this._socket.SendAsync(message);
	}

	private void AddLogEntry(string label, string message)
	{
		EventHandler<Tuple<string, string>> eventHandler = this.LogEntryAdded;
		if (eventHandler == null)
		{
			return;
		}
		eventHandler(this, new Tuple<string, string>(label, message));
	}

	private void OnTip(object sender, TipEvent e)
	{
		// Every tip is logged before any filtering; {1:c} formats the amount as currency in the
		// current culture.
		this.AddLogEntry("StreamElementsTip", string.Format("{0} ({1:c})\n{2}", e.Username, e.Amount, e.Message));
		if (!this._settings.Enabled)
		{
			return;
		}
		if (!this._settings.events.Speak)
		{
			return;
		}
		if (!this._settings.events.Donations)
		{
			return;
		}
		// A minimum of 0 disables this check; with a minimum of 5, a 3.50 tip is skipped and a
		// 5.00 tip is spoken.
		if (this._settings.events.DonationMinAmount > 0 && (decimal)this._settings.events.DonationMinAmount > e.Amount)
		{
			return;
		}
		// formatted_amount is built like this: an amount of 12.5 with currency USD gives "12.50
		// USD".
		var record = new { user = e.Username, amount = e.Amount, message = e.Message, currency = e.Currency, formatted_amount = e.Amount.ToString("0.00") + " " + e.Currency };
		string text = TemplateFormatter.Format(this._settings.events.GetEventString(EventString.StreamElementsTip), new object[] { record });
		// The event voice setting is looked up with DefaultVoice as an extra id. If no speaker or
		// voice is found, the tip is logged but not spoken.
		DeviceModel profile = this._voiceCatalog.FindSpeakerInIds(this._settings.events.Voice, new Guid?[] { this._settings.DefaultVoice });
		if (profile == null)
		{
			return;
		}
		VoicePreset preset = profile.GetRandomVoice();
		if (preset == null)
		{
			return;
		}
		// The output device comes from CoalesceGuid, applied to the speaker's device and the
		// general TTS device setting.
		Guid? deviceGuid = RandomTokenGenerator.CoalesceGuid(profile.AudioDevice, this._settings.textToSpeech.DeviceGuid);
		EventReport info = new EventReport
		{
			Message = e.Username,
			Target = preset,
			Label = text,
			EventData = e
		};
		// SuffixedException is treated as a cancellation: it is logged and noted as an entry.
		// Other exceptions propagate to the caller.
		try
		{
			this._textToSpeech.SpeakText(text, preset, deviceGuid, info);
		}
		catch (SuffixedException)
		{
			Log.Debug(preset.Name + " TTS Cancelled: " + e.Username);
			this.AddLogEntry("StreamElementsTip", preset.Name + " cancelled: " + e.Username);
		}
	}
}
