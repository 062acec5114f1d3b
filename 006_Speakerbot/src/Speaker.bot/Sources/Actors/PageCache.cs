using Microsoft.Extensions.DependencyInjection;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Main application startup/shutdown logic
/// </summary>
public class PageCache
{
    private readonly BotSettings2 _settings;
    private readonly VoiceStore _voiceStore;
    private readonly StreamerBotClient _streamerBotClient;
    private readonly SpeechService _speechService;
    private readonly SpeechEventHandler _speechEventHandler;
    private readonly EventBridge _eventBridge;
    private readonly SpeechEngine _speechEngine;
    private readonly StreamElementsService _streamElementsService;
    private readonly BotWebSocketHost _webSocketHost;
    private readonly VoiceBridgeClient _voiceBridgeClient;
    private static readonly CancellationTokenSource _shutdownSource = new CancellationTokenSource();
    private const int DelayMilliseconds = 250;

    /// <param name="settings">The application settings</param>
    public PageCache(
        BotSettings2 settings,
        VoiceStore voiceStore,
        StreamerBotClient streamerBotClient,
        SpeechService speechService,
        SpeechEventHandler speechEventHandler,
        EventBridge eventBridge,
        SpeechEngine speechEngine,
        StreamElementsService streamElementsService,
        BotWebSocketHost webSocketHost,
        VoiceBridgeClient voiceBridgeClient
    )
    {

        _settings = settings;
        _voiceStore = voiceStore;
        _streamerBotClient = streamerBotClient;
        _speechService = speechService;
        _speechEventHandler = speechEventHandler;
        _eventBridge = eventBridge;
        _speechEngine = speechEngine;
        _streamElementsService = streamElementsService;
        _webSocketHost = webSocketHost;
        _voiceBridgeClient = voiceBridgeClient;
    }

    public async Task StartAsync()
    {
        Log.Debug("Still waiting: " + Program.AssemblyNameText);
        await InitializeAsync();

        while (!_shutdownSource.IsCancellationRequested)
        {
            try
            {
                await Task.Delay(DelayMilliseconds, _shutdownSource.Token);
            }
            catch (TaskCanceledException)
            {
            }
        }
    }

    internal static void CancelShutdown()
    {
        _shutdownSource.Cancel();
    }

    public async Task InitializeAsync()
    {
        _speechEngine.ReleaseConnection();

        _speechService.PlayQueueAsync();
        await _speechEventHandler.StartAsync();

        _voiceBridgeClient.Start();

        if (_settings.Websockets.AutoStart)
        {
            _webSocketHost.StartServer();
        }

        if (_settings.Streamlabs.AutoConnect)
        {
            await _eventBridge.ConnectAsync();
        }

        if (_settings.StreamElements.AutoConnect)
        {
            await _streamElementsService.ConnectAsync(false);
        }

        await ConnectClientAsync();
    }

    private async Task ConnectClientAsync()
    {
        await _streamerBotClient.ConnectAsync();
        await RefreshChannelsAsync(true);
    }

    private async Task RefreshChannelsAsync(bool force = false)
    {
        await Program.Services
            .GetRequiredService<IValueSource<UpdateForm>>()
            .Resolve()
            .LoadChannelsAsync((message) => Log.Information("More Messages: " + message)).ConfigureAwait(false);
    }
}
