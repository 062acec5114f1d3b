using System;
using System.Net.WebSockets;
using System.Threading.Tasks;
using System.Timers;
using Serilog;
using Speaker.bot.Enums;

public class EventBridge
{
    private readonly BotSettings2 _settings;

    private readonly VoiceStore _voiceStore;

    private readonly ViewerCache _viewerCache;

    private readonly PresetStore _presetStore;

    private readonly SpeechService _speechService;

    private readonly SocketClient _socketClient;

    private bool _stopRequested;

    private readonly Timer _reconnectTimer;

    public event EventHandler Connected;

    public event EventHandler Disconnected;

    public event EventHandler ErrorOccurred;

    public event EventHandler Closed;

    public event EventHandler<Tuple<string, string>> LogEntryAdded;

    public bool IsConnected
    {
        get
        {
            var socketClient = this._socketClient;
            if (socketClient == null) {
                return false;
            }
            return socketClient.IsConnected();
        }
    }

    public EventBridge(BotSettings2 settings, VoiceStore voiceStore, ViewerCache viewerCache, PresetStore presetStore, SpeechService speechService)
    {
        this._settings = settings;
        this._voiceStore = voiceStore;
        this._viewerCache = viewerCache;
        this._presetStore = presetStore;
        this._speechService = speechService;
        this._socketClient = new SocketClient();
        this._socketClient.AddConnectedHandler(new EventHandler<string>(this.OnSocketConnected));
        this._socketClient.AddClosedHandler(new EventHandler<WebSocketCloseStatus>(this.OnSocketClosed));
        this._socketClient.AddDonationHandler(new EventHandler<DonationArgs>(this.OnDonation));
        this._socketClient.AddMerchandiseHandler(new EventHandler<MerchandiseArgs>(this.OnMerchandise));
        this._reconnectTimer = new Timer();
        this._reconnectTimer.Interval = TimeSpan.FromSeconds(2d).TotalMilliseconds;
        this._reconnectTimer.AutoReset = false;
    }

    private void OnSocketConnected(object sender, string message)
    {
        this._reconnectTimer.Elapsed -= this.OnReconnectTimerElapsed;
        this._reconnectTimer.Interval = TimeSpan.FromSeconds(2d).TotalMilliseconds;
        Connected?.Invoke(this, EventArgs.Empty);
    }

    private void OnSocketClosed(object sender, WebSocketCloseStatus status)
    {
        Closed?.Invoke(this, EventArgs.Empty);
        if (this._stopRequested)
        {
            return;
        }
        if (!this._settings.Streamlabs.AutoReconnect)
        {
            return;
        }
        if (this._reconnectTimer.Enabled)
        {
            this._reconnectTimer.Elapsed -= this.OnReconnectTimerElapsed;
            this._reconnectTimer.Stop();
        }
        this._reconnectTimer.Elapsed += this.OnReconnectTimerElapsed;
        this._reconnectTimer.Start();
    }

    private async void OnReconnectTimerElapsed(object sender, ElapsedEventArgs e)
    {
        if (this._stopRequested)
        {
            return;
        }
        Log.Debug(Module.t<string>(1963059567));
        this._reconnectTimer.Elapsed -= this.OnReconnectTimerElapsed;
        this._reconnectTimer.Interval = this._reconnectTimer.Interval * 2.0;
        if (this._reconnectTimer.Interval > TimeSpan.FromMinutes(2.0).TotalMilliseconds)
        {
            this._reconnectTimer.Interval = TimeSpan.FromMinutes(2.0).TotalMilliseconds;
        }
        await this.ConnectAsync();
    }

    public void StopReconnect()
    {
        if (this._reconnectTimer.Enabled)
        {
            this._reconnectTimer.Stop();
        }
    }

    public async Task<bool> ConnectAsync()
    {
        Channel2 channel;
        if (!this._voiceStore.TryGetVoice(KnownGuids.TertiaryGuid, out channel) || string.IsNullOrEmpty(channel.GetToken()))
        {
            this.AddLogEntry(Module.p<string>(-166217196), Module.q<string>(-645543790));
            Log.Error(Module.q<string>(-226193801));
            ErrorOccurred?.Invoke(this, EventArgs.Empty);
            return false;
        }
        this._stopRequested = false;
        Disconnected?.Invoke(this, EventArgs.Empty);
        this._socketClient.SetToken(channel.GetToken());
        if (!await this._socketClient.ConnectAsync().ConfigureAwait(false))
        {
            ErrorOccurred?.Invoke(this, EventArgs.Empty);
            return false;
        }
        return true;
    }

    public void Disconnect(bool stop = false)
    {
        this._stopRequested = stop;
        if (this._reconnectTimer.Enabled)
        {
            this._reconnectTimer.Elapsed -= this.OnReconnectTimerElapsed;
            this._reconnectTimer.Stop();
        }
        if (this._socketClient.IsConnected())
        {
            this._socketClient.Disconnect();
        }
    }

    public void Send(string message)
    {
        this._socketClient.Send(message);
    }

    private void AddLogEntry(string title, string message)
    {
        LogEntryAdded?.Invoke(this, new Tuple<string, string>(title, message));
    }

    private void OnDonation(object sender, DonationArgs donation)
    {
        this.AddLogEntry(Module.s<string>(1031549178), string.Concat(new string[]
        {
            donation.GetName(), Module.q<string>(1012182059), donation.GetFormattedAmount(), Module.q<string>(377509774), donation.GetCurrency(), Module.s<string>(-2047450565)
        }));
        if (!this._settings.Enabled || !this._settings.Events.Speak)
        {
            return;
        }
        if (!this._settings.Events.Donations)
        {
            return;
        }
        if (this._settings.Events.DonationMinAmount > 0 && (decimal)this._settings.Events.DonationMinAmount > donation.GetAmount())
        {
            return;
        }
        var payload = new DonationPayload<string, decimal, string, string, string>(donation.GetName(), donation.GetAmount(), donation.GetFormattedAmount(), donation.GetCurrency(), donation.GetMessage());
        string text = TemplateFormatter.Format(this._settings.Events.GetTemplate(EventString.Donation), new object[] { payload });
        VoiceProfile2 preset = this._presetStore.FindItemWithVoices(this._settings.Events.Voice, new Guid?[] { this._settings.DefaultVoice });
        if (preset == null)
        {
            return;
        }
        VoiceProfile3 voice = preset.PickRandomVoice();
        if (VoiceProfile3.AreRoutesEqual(voice, null))
        {
            return;
        }
        Guid? deviceId = RandomTokenGenerator.CoalesceGuid(preset.AudioDevice, this._settings.TextToSpeech.DeviceGuid);
        SpeechRequest2 item = new SpeechRequest2()
        {
            Name = donation.GetName(),
            voice = voice,
            text = text,
            args = donation
        };
        try
        {
            this._speechService.EnqueueSpeech(text, voice, deviceId, item, false);
        }
        catch (SpeechException)
        {
            Log.Debug(voice.Name + Module.t<string>(-231367607) + donation.GetName());
            this.AddLogEntry(Module.s<string>(1697122126), voice.Name + Module.q<string>(-1844571436) + donation.GetName());
        }
    }

    private void OnMerchandise(object sender, MerchandiseArgs merchandise)
    {
        this.AddLogEntry(Module.r<string>(1899709648), merchandise.GetName() + Module.t<string>(1515706751) + merchandise.GetProduct() + Module.s<string>(-2047450565));
        if (!this._settings.Enabled || !this._settings.Events.Speak)
        {
            return;
        }
        if (!this._settings.Events.Merchandise)
        {
            return;
        }
        var payload = new MerchandisePayload<string, string, string>(merchandise.GetName(), merchandise.GetProduct(), merchandise.GetMessage());
        string text = TemplateFormatter.Format(this._settings.Events.GetTemplate(EventString.Merchandise), new object[] { payload });
        VoiceProfile2 preset = this._presetStore.FindItemWithVoices(this._settings.Events.Voice, new Guid?[] { this._settings.DefaultVoice });
        if (preset == null)
        {
            return;
        }
        VoiceProfile3 voice = preset.PickRandomVoice();
        if (VoiceProfile3.AreRoutesEqual(voice, null))
        {
            return;
        }
        Guid? deviceId = RandomTokenGenerator.CoalesceGuid(preset.AudioDevice, this._settings.TextToSpeech.DeviceGuid);
        SpeechRequest2 item = new SpeechRequest2()
        {
            Name = merchandise.GetName(),
            voice = voice,
            text = text,
            args = merchandise
        };
        try
        {
            this._speechService.EnqueueSpeech(text, voice, deviceId, item, false);
        }
        catch (SpeechException)
        {
            Log.Debug(voice.Name + Module.t<string>(-928171904) + merchandise.GetName());
            this.AddLogEntry(Module.p<string>(-80072248), voice.Name + Module.r<string>(-1134194430) + merchandise.GetName());
        }
    }
}
