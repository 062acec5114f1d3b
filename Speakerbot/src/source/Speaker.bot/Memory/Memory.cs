/*
 * Starts the program's components once and then idles until stopped. ExecuteAsync first awaits
 * ProcessQueueAsync, which sorts items, reloads speech, runs chat commands, starts the speech
 * queue, starts or connects the optional components whose settings flags are on, and finally
 * authenticates the client and checks for updates. After that it waits in 250 ms steps until the
 * shared static token source is cancelled by Stop.
 */
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Sentry;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;


public class PageCacheWorker
{
    readonly BotSettings _cfg;
    readonly RecordStore _db;
    readonly StreamerBotClient _client;
    readonly TextToSpeechService _tts;
    readonly ChatCommandHandler _chatCommands;
    readonly DonationSpeaker _streamlabs;
    readonly ItemSorter _sorter;
    readonly DonationSpeechClient _streamelements;
    readonly ChatSocketHost _chatSocketHost;
    readonly SpeechQueue _queue;
    const int DELAY = 250;
    /// <summary>
    /// Static, so a single Stop call ends the loop of every instance, and once cancelled it stays
    /// cancelled for later ExecuteAsync calls.
    /// </summary>
    static readonly CancellationTokenSource _cts = new CancellationTokenSource();
    public PageCacheWorker(
        BotSettings cfg,
        RecordStore db,
        StreamerBotClient client,
        TextToSpeechService tts,
        ChatCommandHandler chatCommands,
        DonationSpeaker streamlabs,
        ItemSorter sorter,
        DonationSpeechClient streamelements,
        ChatSocketHost chatSocketHost,
        SpeechQueue queue

        )
    {
        // Runs on every construction, before any field is assigned.
        ModelRegistry.Register();
        _cfg = cfg;
        _db = db;
        _client = client;
        _tts = tts;
        _chatCommands = chatCommands;
        _streamlabs = streamlabs;
        _sorter = sorter;
        _streamelements = streamelements;
        _chatSocketHost = chatSocketHost;
        _queue = queue;
    }
    public async Task ExecuteAsync()
    {
        Serilog.Log.Debug("GC: " + HeadlessServiceHost.AssemblyName);
        await ProcessQueueAsync();
        do
        {
            try
            {
                // Cancelling during the wait throws here; swallowing it lets the loop end through
                // its condition rather than faulting the task.
                await Task.Delay(DELAY, _cts.Token);
            }
            catch (TaskCanceledException)
            {
            }
        }
        while (!_cts.IsCancellationRequested);
    }
    internal static void Stop()
    {
        _cts.Cancel();
    }
    public async Task ProcessQueueAsync()
    {
        _sorter.Sort();
        _tts.Reload();
        await _chatCommands.RunAsync();
        _queue.Start();
        if (_cfg.socketServer.AutoStart)
        {
            _chatSocketHost.Start();
        }
        if (_cfg.streamlabs.AutoConnect)
        {
            await _streamlabs.ConnectAsync();
        }
        if (_cfg.streamElements.AutoConnect)
        {
            await _streamelements.ConnectAsync(false);
        }
        // Authentication and the update check come last, after every enabled connect has been
        // awaited.
        await InitializeClientAsync();
    }
    async Task InitializeClientAsync()
    {
        await _client.AuthenticateAsync();
        await CheckForUpdatesAsync(true);
    }
    async Task CheckForUpdatesAsync(bool silent = false)
    {
        // The update service is resolved from the host's static service provider, and each
        // progress message is logged at information level.
        await HeadlessServiceHost.Services
            .GetRequiredService<LazyService<UpdateForm>>()
            .GetValue()
            .CheckForUpdatesAsync(message => Serilog.Log.Information("Update: " + message))
            .ConfigureAwait(false);
    }
}
