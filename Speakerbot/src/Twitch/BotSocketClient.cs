/*
 * Wraps a ChatSocket, re-raising its message, connect and disconnect events as this class's own
 * events and saving channel info updates in the token store under the well-known profile id. After
 * a close, unless Disconnect asked for a forced stop or auto reconnect is off, a one-shot timer
 * calls RestartAsync with a delay that doubles on each attempt and drops back to two seconds on
 * connect. The forceStop flag and the timer's Elapsed subscription are the state shared by these
 * paths. Tips raise a status message and, if settings allow, are spoken through the speech
 * service.
 */
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Threading.Tasks;
using System.Timers;
using Serilog;

public class BotSocketClient
{
	private static readonly List<string> Scopes = new List<string>
	{
		"user:read:email"
	};

	private readonly AppSettings settings;

	private readonly TokenStore tokenStore;

	private readonly ViewerStore viewerStore;

	private readonly ProfileStore profileStore;

	private readonly SpeechService speechService;

	private readonly ChatSocket socket;

	private bool forceStop;

	private readonly Timer reconnectTimer;

	public event EventHandler<ChatMessage> MessageReceived;

	public event EventHandler Connected;

	public event EventHandler Disconnected;

	public event EventHandler Stopping;

	public event EventHandler Starting;

	public event EventHandler Closed;

	public event EventHandler<Tuple<string, string>> StatusMessage;

	public bool IsConnected
	{
		get
		{
			// The field is copied to a local before the null check and the call.
			ChatSocket chatSocket = this.socket;
			return chatSocket != null && chatSocket._lV2Vmzrcb2Wi8kZJ393l1EVphhm();
		}
	}

	public BotSocketClient(AppSettings settings, TokenStore tokenStore, ViewerStore viewerStore, ProfileStore profileStore, SpeechService speechService)
	{
		this.settings = settings;
		this.tokenStore = tokenStore;
		this.viewerStore = viewerStore;
		this.profileStore = profileStore;
		this.speechService = speechService;
		ChannelInfo2 channelInfo;
		// When no channel info is saved for the profile, a new one is built with fixed values so
		// the socket always gets a non-null object.
		if (!this.tokenStore.TryLoad(WellKnownIds.ProfileId, out channelInfo))
		{
			channelInfo = new ChannelInfo2();
			channelInfo._rX2iXO6drF7dpBYJEkxZBWAiLLCA("CHANNEL_KEY_PLACEHOLDER");
			channelInfo._Kf7ReDNwh5CHZZSQBZZB98hHqTH("CHANNEL_VALUE_PLACEHOLDER");
		}
		// Every socket handler is attached here, once, for the client's whole lifetime.
		this.socket = new ChatSocket(Program.AppName, Scopes, channelInfo, "SOCKET_PARAMETER_PLACEHOLDER");
		this.socket._rMWmnt7uUjz085Uv1JMrt9OgprH(new EventHandler<ChatMessage>(this.OnSocketMessageReceived));
		this.socket._kbwIsBlNCkOveIZak29DHQ0VRRd(new EventHandler<ChannelInfo2>(this.OnChannelInfoUpdated));
		this.socket._E5XuHCf7myjcop4bGu8AFH4Dk6x(new EventHandler(this.OnSocketConnected));
		this.socket._uApd8cHMtVlVqOZ57suDBRWm5Wc(new EventHandler(this.OnSocketDisconnected));
		this.socket._cMKSBzgXSTivQsCJP2lfvb5UQpE(new EventHandler<string>(this.OnSocketStatusText));
		this.socket._KSNDEYpenz2Tya1QFF8QCA0YEaAA(new EventHandler<WebSocketCloseStatus>(this.OnSocketClosed));
		this.socket._X2QzXV7VBIXhMJ1yrfWqAZRGRbp(new EventHandler<TipEvent>(this.OnTipReceived));
		this.reconnectTimer = new Timer();
		this.reconnectTimer.Interval = TimeSpan.FromSeconds(2.0).TotalMilliseconds;
		// AutoReset is false, so each Start fires Elapsed only once. Each retry is armed again by
		// the next close.
		this.reconnectTimer.AutoReset = false;
	}

	private void OnSocketMessageReceived(object sender, ChatMessage message)
	{
		this.MessageReceived?.Invoke(this, message);
	}

	private void OnSocketDisconnected(object sender, EventArgs e)
	{
		this.Disconnected?.Invoke(this, EventArgs.Empty);
	}

	private void OnSocketConnected(object sender, EventArgs e)
	{
		// Detaching here means a timer that was armed before this connect no longer restarts the
		// socket when it fires.
		this.reconnectTimer.Elapsed -= this.OnReconnectTimerElapsed;
		// This resets the backoff, so the next run of failures starts again at two seconds.
		this.reconnectTimer.Interval = TimeSpan.FromSeconds(2.0).TotalMilliseconds;
		EventHandler eventHandler = this.Connected;
		if (eventHandler == null)
		{
			return;
		}
		eventHandler(this, EventArgs.Empty);
	}

	private async void OnSocketStatusText(object sender, string text)
	{
		await this.socket._EGmUDINTUaY7ANzC5gIOABeoJar();
	}

	private void OnSocketClosed(object sender, WebSocketCloseStatus status)
	{
		EventHandler eventHandler = this.Closed;
		if (eventHandler != null)
		{
			eventHandler(this, EventArgs.Empty);
		}
		if (this.forceStop)
		{
			return;
		}
		// Every Closed subscriber is notified before these checks, even when no retry follows.
		if (!this.settings.streamElements.AutoReconnect)
		{
			return;
		}
		// The handler is removed before it is added again, so the timer never holds two
		// subscriptions and one elapse never starts two restarts.
		if (this.reconnectTimer.Enabled)
		{
			this.reconnectTimer.Elapsed -= this.OnReconnectTimerElapsed;
			this.reconnectTimer.Stop();
		}
		this.reconnectTimer.Elapsed += this.OnReconnectTimerElapsed;
		this.reconnectTimer.Start();
	}

	private async void OnReconnectTimerElapsed(object sender, ElapsedEventArgs e)
	{
		if (this.forceStop)
		{
			return;
		}
		Log.Debug("Twitch: Trying again soon");
		this.reconnectTimer.Elapsed -= this.OnReconnectTimerElapsed;
		// This doubles the delay for the next failure: 2 s, then 4 s, then 8 s, until
		// OnSocketConnected resets it.
		this.reconnectTimer.Interval = this.reconnectTimer.Interval * 2.0;
		// Passing false clears forceStop inside RestartAsync when the socket call returns false.
		await this.RestartAsync(false);
	}

	private void OnChannelInfoUpdated(object sender, ChannelInfo2 channelInfo)
	{
		this.tokenStore.Upsert(WellKnownIds.ProfileId, channelInfo);
	}

	public void StopTimerIfRunning()
	{
		if (this.reconnectTimer.Enabled)
		{
			this.reconnectTimer.Stop();
		}
	}

	public void Start()
	{
		Log.Debug("Connect");
		this.socket._adNPd14HBjcPlMKnb27b8Y4rWnf();
		// The saved channel info is removed after the socket call. A later OnChannelInfoUpdated
		// writes it again through Upsert.
		this.tokenStore.Remove(WellKnownIds.ProfileId);
	}

	public async Task<bool> RestartAsync(bool forceStop = false)
	{
		// When the socket call returns true, the method returns at once. forceStop keeps its value
		// and Stopping and Starting are not raised.
		if (await this.socket._5AQszfcFrTnD2BFhxiiuKzLaiVg(forceStop))
		{
			return true;
		}
		this.forceStop = false;
		EventHandler stopping = this.Stopping;
		if (stopping != null)
		{
			// Stopping is always raised before Starting.
			stopping(this, EventArgs.Empty);
		}
		EventHandler starting = this.Starting;
		if (starting != null)
		{
			starting(this, EventArgs.Empty);
		}
		return false;
	}

	public void Disconnect(bool forceStop = false)
	{
		// The flag is set before the timer is stopped and the socket is closed. A close event or a
		// pending elapse then sees it and schedules no retry.
		this.forceStop = forceStop;
		if (this.reconnectTimer.Enabled)
		{
			this.reconnectTimer.Elapsed -= this.OnReconnectTimerElapsed;
			this.reconnectTimer.Stop();
		}
		// The socket call runs only when the same check that IsConnected uses returns true.
		if (this.socket._lV2Vmzrcb2Wi8kZJ393l1EVphhm())
		{
			this.socket._x0eLL2tk6cCaLG3dkBmddEY3zPc();
		}
	}

	public void SendMessage(string message)
	{
		this.socket._8Ntaeoxh8VviI4MgXd1gUEyKAQ3(message);
	}

	private void RaiseStatusMessage(string type, string text)
	{
		this.StatusMessage?.Invoke(this, new Tuple<string, string>(type, text));
	}

	private void OnTipReceived(object sender, TipEvent tip)
	{
		// The status message is raised for every tip, before any of the settings checks below. The
		// amount is shown in currency format.
		this.RaiseStatusMessage("StreamElementsTip", string.Format("{0} ({1:c})\n{2}", tip._AZ9TbIG8jDYBSEjnV0JSk2vT52M(), tip._08bt0cfwTC4BYywDlaB6y7OsSsf(), tip._gne2mzZtOovwpLdodsWAurm0neq()));
		if (!this.settings.Enabled)
		{
			return;
		}
		if (!this.settings.events.Speak)
		{
			return;
		}
		if (!this.settings.events.Donations)
		{
			return;
		}
		// A minimum of zero or less means no limit. With a minimum of 5 and a tip of 3.50, the tip
		// is not spoken. A tip of exactly 5 is spoken.
		if (this.settings.events.DonationMinAmount > 0 && (decimal)this.settings.events.DonationMinAmount > tip._08bt0cfwTC4BYywDlaB6y7OsSsf())
		{
			return;
		}
		_hXZatroMoKaAGyH2gLr4BISNPeE<string, decimal, string, string> tipValues = new _hXZatroMoKaAGyH2gLr4BISNPeE<string, decimal, string, string>(tip._AZ9TbIG8jDYBSEjnV0JSk2vT52M(), tip._08bt0cfwTC4BYywDlaB6y7OsSsf(), tip._gne2mzZtOovwpLdodsWAurm0neq(), tip._yu0uFwsBqP3YyBM6kCCfIwQaojl());
		string text = TemplateFormatter.Format(this.settings.events._JLR5Ffk9t2snBlCsuBvzmOEcryM(Speaker.bot.Enums.EventString.StreamElementsTip), new object[]
		{
			tipValues
		});
		// Looks up the profile by the events voice, with the default voice passed as the fallback
		// id. If no profile or no voice is found, nothing is spoken.
		SpeechProfile profile = this.profileStore.FindProfileByIds(this.settings.events.Voice, new Guid?[]
		{
			this.settings.DefaultVoice
		});
		if (profile == null)
		{
			return;
		}
		PlaybackSettings voice = profile.GetRandomVoice();
		if (voice == null)
		{
			return;
		}
		// The profile's audio device is used when set, otherwise the text-to-speech device.
		Guid? deviceId = _6jP1WEAMXP4jzW7escrSBxyipap.CoalesceGuid(profile.AudioDevice, this.settings.textToSpeech.DeviceGuid);
		EventContext context = new EventContext();
		context._hxJDRU35sTDVt4HflyWcYelWeWY = tip._AZ9TbIG8jDYBSEjnV0JSk2vT52M();
		context._G1FkSwVOBTEfMKp2XFbpZArHgRb = voice;
		context._BTqcrUEvBU7eLIegmchL19SacpBA = text;
		context._DV8oUen4lj99jPPfCJ0J4Y52CrP = tip;
		try
		{
			this.speechService.SpeakText(text, voice, deviceId, context);
		}
		catch (SpeechException)
		{
			// A SpeechException is logged and turned into a status message, so a cancelled speech
			// does not escape from the event handler.
			Log.Debug(voice.Name + " TTS Cancelled: " + tip._AZ9TbIG8jDYBSEjnV0JSk2vT52M());
			this.RaiseStatusMessage("TwitchRaid", voice.Name + " cancelled: " + tip._AZ9TbIG8jDYBSEjnV0JSk2vT52M());
		}
	}
}
