/*
 * Queues published events and delivers them to subscribers on one background listener. Publish
 * looks up the event type's descriptor in EventDescriptorRegistry, wraps it with the data in an
 * EventEnvelope and writes it to an unbounded channel. The listener drains the channel and raises
 * EventReceived for each envelope in order, logging handler exceptions instead of letting them end
 * the loop. Start must run before Publish, because Publish writes to the channel that Start
 * creates. Stop completes the channel so the listener exits once it is drained. EventDescriptor
 * turns an EventType into the source and type names used when an envelope is serialized.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Speaker.bot.Services.Events.Models;
using System;
using System.Threading.Channels;
using System.Threading.Tasks;
using Serilog;

public class EventDispatcher
{
    public event EventHandler<EventEnvelope> EventReceived;

    private Channel<EventEnvelope> _eventChannel;
    private bool _isStopped;

    public void Start()
    {
        // SingleReader matches the single listener task started below.
        var options = new UnboundedChannelOptions
        {
            SingleReader = true
        };

        _eventChannel = Channel.CreateUnbounded<EventEnvelope>(options);

        _ = Task.Factory.StartNew(ChannelListener, TaskCreationOptions.LongRunning);
    }

    public void Stop()
    {
        // Set before completing the writer, so Publish returns early instead of writing to a
        // completed channel.
        _isStopped = true;

        _eventChannel?.Writer.Complete();
    }

    public void Publish(EventType type, object data)
    {
        if (_isStopped) return;
        // Null payloads are dropped without being queued.
        if (data == null) return;
        EventDescriptor descriptor = EventDescriptorRegistry.EventMappings[type];

        EventEnvelope eventData = new EventEnvelope
        {
            Descriptor = descriptor,
            Data = data
        };

        // On an unbounded channel TryWrite fails only once the writer is completed; the result is
        // ignored, so such an event is lost.
        _eventChannel.Writer.TryWrite(eventData);
    }

    private async Task ChannelListener()
    {
        Log.Debug("Started event publishing channel");
        while (true)
        {
            // Drains everything buffered before waiting again; handlers run one after another on
            // this task, so a slow subscriber delays all later events.
            while (_eventChannel.Reader.TryRead(out var data))
            {
                try
                {
                    EventReceived?.Invoke(this, data);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed read event");
                }
            }

            // Returns false only after Stop has completed the writer and the channel is empty,
            // which is what ends the loop.
            if (!await _eventChannel.Reader.WaitToReadAsync())
            {
                _eventChannel = null;
                Log.Debug("Stopped event publishing channel");
                break;
            }
        }
    }
}

public class EventEnvelope
{
    [JsonIgnore]
    private static readonly JsonSerializerSettings _serializerSettings;

    [JsonProperty(propertyName: "event")] 
    public EventDescriptor Descriptor { get; set; }

    [JsonProperty(propertyName: "data")] 
    public object Data { get; set; }

    /// <summary>
    /// Uses the shared settings: camelCase names, with null values left out.
    /// </summary>
    public string ToJSON()
    {
        return JsonConvert.SerializeObject(this, _serializerSettings);
    }

    [JsonProperty(propertyName: "timeStamp")]
    public DateTime Timestamp = DateTime.Now;

    static EventEnvelope()
    {
        JsonSerializerSettings settings = new JsonSerializerSettings();
        settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
        settings.NullValueHandling = NullValueHandling.Ignore;

        _serializerSettings = settings;
    }
}

public class EventDescriptor
{
    private readonly EventType _eventKind;
    private readonly EventSource _origin;
    private EventTypeAttribute _eventTypeAttribute;
    private EventSourceNameAttribute _eventSourceNameAttribute;

    [JsonProperty(propertyName: "source")]
    public string SourceName => this.Origin.ToString();

    [JsonProperty(propertyName: "type")]
    public string TypeName
    {
        get
        {
            // With no origin, which happens when the type attribute is missing, the full enum name
            // is returned.
            if (this.Origin == default)
                return this.EventKind.ToString();

            // Removes the source name wherever it appears in the enum name, so a kind named
            // SourceX with origin Source gives "X".
            return this.EventKind.ToString().Replace(this.SourceName, "");
        }
    }

    [JsonIgnore]
    public EventType EventKind
    {
        get => this._eventKind;
    }

    [JsonIgnore]
    public EventSource Origin
    {
        get => this._origin;
    }

    [JsonIgnore]
    public string EventTypeName
    {
        get => this._eventTypeAttribute?.Name ?? string.Empty;
    }

    [JsonIgnore]
    public string SourceAttributeName
    {
        get => this._eventSourceNameAttribute?.Name ?? string.Empty;
    }

    [JsonIgnore]
    public bool IsKnown { get; }

    /// <summary>
    /// IsKnown ends false when either the type attribute or its source's name attribute is missing;
    /// Origin keeps its default when the type attribute is missing.
    /// </summary>
    public EventDescriptor(EventType type)
    {
        IsKnown = true;

        this._eventKind = type;

        this._eventTypeAttribute = EnumHelper.ParseAttribute<EventTypeAttribute>(this.EventKind);

        if (this._eventTypeAttribute == null)
        {
            IsKnown = false;
            return;
        }

        this._origin = this._eventTypeAttribute.Source;

        this._eventSourceNameAttribute = EnumHelper.ParseAttribute<EventSourceNameAttribute>(this.Origin);

        if (this._eventSourceNameAttribute == null)
        {
            IsKnown = false;
            return;
        }
    }
}
