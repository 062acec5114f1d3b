/*
 * Passes events from publishers to subscribers through an unbounded channel. Publish wraps the
 * data and the matching event description from the lookup table in an envelope and writes it to
 * the channel. One long-running background task reads envelopes in arrival order and raises
 * Received for each. Setup must run before Publish, because it creates the channel. Stop completes
 * the writer, so the reader drains what is queued, exits and clears the channel.
 */
using System;
using System.Threading.Channels;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Serilog;
using Speaker.bot.Services.Events.Models;

// ReSharper disable BadIndentation

public class EventSubListener
{
    public event EventHandler<EventEnvelope> Received;

    private Channel<EventEnvelope> _dispatchQueue;
    private bool _stopped;

    /// <summary>
    /// Creates the background task to process dispatched events
    /// </summary>
    public void Setup()
    {
        // SingleReader matches the single consumer task started below.
        var options = new UnboundedChannelOptions { SingleReader = true };
        _dispatchQueue = Channel.CreateUnbounded<EventEnvelope>(options);

        for (var i = 0; i < 1; i++)
            Task.Factory.StartNew(ProcessDispatchQueue, TaskCreationOptions.LongRunning);
    }
        
    public void Stop()
    {
        _stopped = true;
        
        _dispatchQueue?.Writer.Complete();
    }

    /// <summary>
    /// Queues an event for dispatch to subscribers
    /// </summary>
    public void Publish(EventType eventType, object data)
    {
        if (_stopped)
            return;

        if (data == null)
            return;
            
        var src = EventLookupTables.EntriesByType[eventType];
        var payload = new EventEnvelope
        {
            Event = src,
            Data = data
        };
            
        // After Stop completes the writer, TryWrite returns false and the envelope is dropped
        // without notice.
        _dispatchQueue.Writer.TryWrite(payload);
    }

    /// <summary>
    /// Background task that dispatches queued events to subscribers
    /// </summary>
    private async Task ProcessDispatchQueue()
    {
        Log.Debug("Dispatch queue ready!");
            
        while (await _dispatchQueue.Reader.WaitToReadAsync())
        {
            if (!_dispatchQueue.Reader.TryRead(out var payload))
                continue;
                
            try
            {
                // A throwing handler is logged so the loop keeps running, but later handlers in
                // the invocation list are skipped for that envelope.
                Received?.Invoke(this, payload);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unhandled error processing dispatch queue!");
            }
        }

        _dispatchQueue = null;
        Log.Debug("Dispatch queue done!");
    }
}
