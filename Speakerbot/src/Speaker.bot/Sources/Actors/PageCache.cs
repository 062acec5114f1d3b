/*
 * Starts the application's services in a fixed order, then keeps the caller waiting until a
 * process-wide shutdown signal fires. StartAsync runs InitializeAsync, which connects the speech
 * engines and page loader, starts the optional services that settings enable, and finally connects
 * the bot client and runs a patch check. After that it polls a shared static cancellation source
 * every 250 ms, and CancelShutdown cancels that source to end the wait.
 */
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
    private readonly TtsSettings _settings;
    private readonly TokenStore2 _voiceStore;
    private readonly StreamerBotClient _streamerBotClient;
    private readonly SpeechService _speechService;
    private readonly PageLoader _speechEventHandler;
    private readonly EventBridge _eventBridge;
    private readonly SpeechEngine _speechEngine;
    private readonly DonationSpeechClient _streamElementsService;
    private readonly BotWebSocketHost _webSocketHost;
    private readonly UdpDiscoveryListener _voiceBridgeClient;
    /// <summary>
    /// Static, so one CancelShutdown call ends the wait loop of every instance; a cancelled source
    /// stays cancelled, so a later StartAsync returns right after initializing.
    /// </summary>
    private static readonly CancellationTokenSource _shutdownSource = new CancellationTokenSource();
    private const int DelayMilliseconds = 250;

    /// <param name="settings">The application settings</param>
    public PageCache(
        TtsSettings settings,
        TokenStore2 voiceStore,
        StreamerBotClient streamerBotClient,
        SpeechService speechService,
        PageLoader speechEventHandler,
        EventBridge eventBridge,
        SpeechEngine speechEngine,
        DonationSpeechClient streamElementsService,
        BotWebSocketHost webSocketHost,
        UdpDiscoveryListener voiceBridgeClient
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

        // Cancelling the token makes the delay throw TaskCanceledException; catching it lets the
        // loop re-check the flag and exit quietly instead of propagating.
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

    /// <summary>
    /// Cancels the pending delay at once, so StartAsync returns without waiting out the remaining
    /// interval.
    /// </summary>
    internal static void CancelShutdown()
    {
        _shutdownSource.Cancel();
    }

    public async Task InitializeAsync()
    {
        // The speech queue and the UDP command receiver run from their construction.
        _speechService.ConnectEngines();
        await _speechEventHandler.ConnectAsync(true);

        // Each optional service starts only when its settings flag is set; they are awaited one
        // after another, so a slow connect postpones the later ones.
        if (_settings.websockets.AutoStart)
        {
            _webSocketHost.StartServer();
        }

        if (_settings.streamlabs.AutoConnect)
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
        await _streamerBotClient.ReceiveAsync();
        await RefreshChannelsAsync(true);
    }

    private async Task RefreshChannelsAsync(bool force = false)
    {
        // GetRequiredService throws if IValueSource<UpdateForm> is not registered; each message
        // the patch check reports is written to the information log.
        await Program.Services
            .GetRequiredService<IValueSource<UpdateForm>>()
            .Resolve()
            .CheckForPatches((message) => Log.Information("More Messages: " + message)).ConfigureAwait(false);
    }
}
