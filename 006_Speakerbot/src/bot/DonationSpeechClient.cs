using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Threading.Tasks;
using System.Timers;
using Serilog;
using Speaker.bot.Enums;

public class DonationSpeechClient
{
	private const string AppId = "YOUR_APP_ID";

	private const string AppSecret = "YOUR_APP_SECRET";

	private readonly BotSettings _settings;

	private readonly RecordStore _recordStore;

	private readonly ViewerRegistry _viewerRegistry;

	private readonly VoiceCatalog _voiceCatalog;

	private readonly TextToSpeechService _textToSpeech;

	private readonly SocketClient _socket;

	private static readonly List<string> Topics = new List<string>
	{
		""
	};

	private bool _stopped;

	private readonly Timer _reconnectTimer;

	public event EventHandler<StatusEventArgs> SessionStarted;

	public event EventHandler Heartbeat;

	public event EventHandler Ready;

	public event EventHandler Reconnecting;

	public event EventHandler Stopped;

	public event EventHandler Closed;

	public bool IsConnected
	{
		get
		{
			SocketClient socket = this._socket;
			if (socket == null)
			{
				return false;
			}
			return socket.IsConnected;
		}
	}

	public event EventHandler<Tuple<string, string>> MessageReceived;

	public DonationSpeechClient(BotSettings settings, RecordStore recordStore, ViewerRegistry viewerRegistry, VoiceCatalog voiceCatalog, TextToSpeechService textToSpeech)
	{
		AlternateTextSource source;
		this._settings = settings;
		this._recordStore = recordStore;
		this._viewerRegistry = viewerRegistry;
		this._voiceCatalog = voiceCatalog;
		this._textToSpeech = textToSpeech;
		if (!this._recordStore.TryGet(GuidRegistry.FourthKey, out source))
		{
			source = new AlternateTextSource();
		}
		source.Text = "";
		source.Author = "";
		this._socket = new SocketClient(HeadlessServiceHost.AssemblyName, DonationSpeechClient.Topics, source, "");
		this._socket.SessionStarted += OnSessionStarted;
		this._socket.Message += OnMessage;
		this._socket.Text += OnTextReceived;
		this._socket.Connected += OnConnected;
		this._socket.Ready += OnReady;
		this._socket.Closed += OnClosed;
		this._socket.Tip += OnTip;
		this._reconnectTimer = new Timer();
		Timer timer = this._reconnectTimer;
		TimeSpan timeSpan = TimeSpan.FromSeconds(2d);
		timer.Interval = timeSpan.TotalMilliseconds;
		this._reconnectTimer.AutoReset = false;
	}

	private void OnSessionStarted(object sender, StatusEventArgs e)
	{
		this.SessionStarted?.Invoke(this, e);
	}

	private void OnReady(object sender, EventArgs e)
	{
		this.Ready?.Invoke(this, EventArgs.Empty);
	}

	private void OnConnected(object sender, EventArgs e)
	{
		this._reconnectTimer.Elapsed -= OnReconnectTimerElapsed;
		this._reconnectTimer.Interval = TimeSpan.FromSeconds(2d).TotalMilliseconds;
		EventHandler eventHandler = this.Heartbeat;
		if (eventHandler != null)
		{
			eventHandler(this, EventArgs.Empty);
		}
	}

	private async void OnTextReceived(object sender, string text)
	{
		await this._socket.CloseAsync();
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
		if (!this._settings.streamElements.AutoReconnect)
		{
			return;
		}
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
		this._reconnectTimer.Interval = this._reconnectTimer.Interval * 2.0;
		if (this._reconnectTimer.Interval > TimeSpan.FromMinutes(2d).TotalMilliseconds)
		{
			this._reconnectTimer.Interval = TimeSpan.FromMinutes(2d).TotalMilliseconds;
		}
		Log.Debug("");
		this._reconnectTimer.Elapsed -= OnReconnectTimerElapsed;
		await this.ConnectAsync(false);
	}

	private void OnMessage(object sender, AlternateTextSource source)
	{
		this._recordStore.Save(GuidRegistry.FourthKey, source);
	}

	public void Shutdown()
	{
		Log.Debug("");
		this._socket.Shutdown();
		this._recordStore.Delete2(GuidRegistry.FourthKey);
	}

	public void StopHeartbeat()
	{
		if (this._reconnectTimer.Enabled)
		{
			this._reconnectTimer.Stop();
		}
	}

	public async Task<bool> ConnectAsync(bool reconnect = false)
	{
		this._stopped = false;
		EventHandler eventHandler = this.Reconnecting;
		if (eventHandler != null)
		{
			eventHandler(this, EventArgs.Empty);
		}
		if (await this._socket.ConnectAsync(reconnect))
		{
			return true;
		}
		EventHandler eventHandler2 = this.Stopped;
		if (eventHandler2 != null)
		{
			eventHandler2(this, EventArgs.Empty);
		}
		return false;
	}

	public void Restart(bool stopped = false)
	{
		this._stopped = stopped;
		if (this._reconnectTimer.Enabled)
		{
			this._reconnectTimer.Elapsed -= OnReconnectTimerElapsed;
			this._reconnectTimer.Stop();
		}
		if (this._socket.IsConnected)
		{
			this._socket.Close();
		}
	}

	public void SendMessage(string message)
	{
		this._socket.Send(message);
	}

	private void RaiseMessageReceived(string label, string message)
	{
		EventHandler<Tuple<string, string>> eventHandler = this.MessageReceived;
		if (eventHandler == null)
		{
			return;
		}
		eventHandler(this, new Tuple<string, string>(label, message));
	}

	private void OnTip(object sender, DonationArgs e)
	{
		this.RaiseMessageReceived("", string.Format("", e.Name, e.Amount, e.Message));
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
		if (this._settings.events.DonationMinAmount > 0 && (decimal)this._settings.events.DonationMinAmount > e.Amount)
		{
			return;
		}
		PaymentRecord<string, decimal, string, string> record = new PaymentRecord<string, decimal, string, string>(e.Name, e.Amount, e.Message, e.Currency);
		string text = TemplateRenderer.Render(this._settings.events.GetText(EventString.StreamElementsTip), new object[] { record });
		AudioSource profile = this._voiceCatalog.FindProfile(this._settings.events.Voice, new Guid?[] { this._settings.DefaultVoice });
		if (profile == null)
		{
			return;
		}
		SpeechPreset preset = profile.GetPreset();
		if (SpeechPreset.IsEqualTo(preset, null))
		{
			return;
		}
		Guid? deviceGuid = RandomTokenGenerator.CoalesceGuid(profile.AudioDevice, this._settings.textToSpeech.DeviceGuid);
		NamedEventInfo info = new NamedEventInfo
		{
			Name = e.Name,
			State = preset,
			Label = text,
			Details = e
		};
		try
		{
			this._textToSpeech.QueueSpeech(text, preset, deviceGuid, info, false);
		}
		catch (SpeechException)
		{
			Log.Debug(preset.Name + "" + e.Name);
			this.RaiseMessageReceived("", preset.Name + "" + e.Name);
		}
	}
}
