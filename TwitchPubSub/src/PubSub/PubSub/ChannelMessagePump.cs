/*
 * Exposes eight public events, each keeping its handlers in its own private delegate field, and
 * has a timer-style callback that sends a small JSON payload. Each event's add and remove
 * accessors update their field with a lock-free compare-and-swap loop, so subscriptions made from
 * several threads at once are not lost even though no lock is taken. Only the accessors link each
 * event to its field, and the event names differ from the field names, so the pairing noted on
 * each event must be kept when editing. The callback reads none of these fields directly; it fills
 * one JSON object and passes it to SendPayload.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Runtime.CompilerServices;
using System.Timers;

public partial class ChannelMessagePump
{
    /// <summary>
    /// Stores subscribers in dataReceivedHandler. Every event below repeats this pattern: take a
    /// snapshot of the field, build a new handler value from that snapshot, and publish it only if
    /// the field still holds the snapshot.
    /// </summary>
    public event EventHandler<CampaignSummary> DataReceived
    {
        add
        {
            // Initial snapshot. After a failed attempt the loop takes its next snapshot from the
            // value CompareExchange returned, so the field is not read again.
            EventHandler<CampaignSummary> eventHandler = dataReceivedHandler;
            EventHandler<CampaignSummary> eventHandler2;
            do
            {
                // This attempt is based on eventHandler2, and CompareExchange must still find it
                // in the field for the write to happen.
                eventHandler2 = eventHandler;
                // The new handler value is built from the snapshot, not from the live field, so it
                // is only correct if no other thread has changed the field in the meantime.
                EventHandler<CampaignSummary> value2 = (EventHandler<CampaignSummary>)CombineDelegates(eventHandler2, value);
                // CompareExchange writes value2 only when the field still refers to eventHandler2,
                // and it returns whatever the field held. For example, threads A and B both read
                // null and A publishes hA first. B's exchange then finds hA instead of null,
                // writes nothing and returns hA, so B retries and combines its handler with hA
                // instead of overwriting it. The loop condition casts to object so it tests
                // reference identity, the same test CompareExchange made, rather than delegate
                // equality.
                eventHandler = global::System.Threading.Interlocked.CompareExchange(ref this.dataReceivedHandler, value2, eventHandler2);
            }
            while ((object)eventHandler != eventHandler2);
        }
        remove
        {
            // Removal uses the same retry loop, with RemoveDelegate in place of CombineDelegates.
            // If another thread's add or remove lands first, this removal retries against the
            // newer handler value.
            EventHandler<CampaignSummary> eventHandler = dataReceivedHandler;
            EventHandler<CampaignSummary> eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                // As with adding, this result comes from the snapshot and is thrown away if the
                // field changed before the exchange.
                EventHandler<CampaignSummary> value2 = (EventHandler<CampaignSummary>)RemoveDelegate(eventHandler2, value);
                eventHandler = global::System.Threading.Interlocked.CompareExchange(ref this.dataReceivedHandler, value2, eventHandler2);
            }
            while ((object)eventHandler != eventHandler2);
        }
    }

    /// <summary>
    /// Backed by commandHandler; otherwise the accessors match those of DataReceived.
    /// </summary>
    public event EventHandler<ShoutoutEventArgs> StatusChanged
    {
        add
        {
            EventHandler<ShoutoutEventArgs> eventHandler = commandHandler;
            EventHandler<ShoutoutEventArgs> eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler<ShoutoutEventArgs> value2 = (EventHandler<ShoutoutEventArgs>)CombineDelegates(eventHandler2, value);
                eventHandler = global::System.Threading.Interlocked.CompareExchange(ref this.commandHandler, value2, eventHandler2);
            }
            while ((object)eventHandler != eventHandler2);
        }
        remove
        {
            EventHandler<ShoutoutEventArgs> eventHandler = commandHandler;
            EventHandler<ShoutoutEventArgs> eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler<ShoutoutEventArgs> value2 = (EventHandler<ShoutoutEventArgs>)RemoveDelegate(eventHandler2, value);
                eventHandler = global::System.Threading.Interlocked.CompareExchange(ref this.commandHandler, value2, eventHandler2);
            }
            while ((object)eventHandler != eventHandler2);
        }
    }

    /// <summary>
    /// Backed by errorRaisedHandler, with the same compare-and-swap add and remove.
    /// </summary>
    public event EventHandler<TimeoutEventArgs> ErrorRaised
    {
        add
        {
            EventHandler<TimeoutEventArgs> eventHandler = errorRaisedHandler;
            EventHandler<TimeoutEventArgs> eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler<TimeoutEventArgs> value2 = (EventHandler<TimeoutEventArgs>)CombineDelegates(eventHandler2, value);
                eventHandler = global::System.Threading.Interlocked.CompareExchange(ref errorRaisedHandler, value2, eventHandler2);
            }
            while ((object)eventHandler != eventHandler2);
        }
        remove
        {
            EventHandler<TimeoutEventArgs> eventHandler = errorRaisedHandler;
            EventHandler<TimeoutEventArgs> eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler<TimeoutEventArgs> value2 = (EventHandler<TimeoutEventArgs>)RemoveDelegate(eventHandler2, value);
                eventHandler = global::System.Threading.Interlocked.CompareExchange(ref errorRaisedHandler, value2, eventHandler2);
            }
            while ((object)eventHandler != eventHandler2);
        }
    }

    /// <summary>
    /// Backed by clearChatHandler; subscribers of Closed receive UntimeoutEventArgs.
    /// </summary>
    public event EventHandler<UntimeoutEventArgs> Closed
    {
        add
        {
            EventHandler<UntimeoutEventArgs> eventHandler = clearChatHandler;
            EventHandler<UntimeoutEventArgs> eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler<UntimeoutEventArgs> value2 = (EventHandler<UntimeoutEventArgs>)CombineDelegates(eventHandler2, value);
                eventHandler = global::System.Threading.Interlocked.CompareExchange(ref this.clearChatHandler, value2, eventHandler2);
            }
            while ((object)eventHandler != eventHandler2);
        }
        remove
        {
            EventHandler<UntimeoutEventArgs> eventHandler = clearChatHandler;
            EventHandler<UntimeoutEventArgs> eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler<UntimeoutEventArgs> value2 = (EventHandler<UntimeoutEventArgs>)RemoveDelegate(eventHandler2, value);
                eventHandler = global::System.Threading.Interlocked.CompareExchange(ref this.clearChatHandler, value2, eventHandler2);
            }
            while ((object)eventHandler != eventHandler2);
        }
    }

    /// <summary>
    /// Backed by clearMessageHandler, so any code that uses that field affects ModAdded
    /// subscribers.
    /// </summary>
    public event EventHandler<ModAddedEventArgs> ModAdded
    {
        add
        {
            EventHandler<ModAddedEventArgs> eventHandler = clearMessageHandler;
            EventHandler<ModAddedEventArgs> eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler<ModAddedEventArgs> value2 = (EventHandler<ModAddedEventArgs>)CombineDelegates(eventHandler2, value);
                eventHandler = global::System.Threading.Interlocked.CompareExchange(ref clearMessageHandler, value2, eventHandler2);
            }
            while ((object)eventHandler != eventHandler2);
        }
        remove
        {
            EventHandler<ModAddedEventArgs> eventHandler = clearMessageHandler;
            EventHandler<ModAddedEventArgs> eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler<ModAddedEventArgs> value2 = (EventHandler<ModAddedEventArgs>)RemoveDelegate(eventHandler2, value);
                eventHandler = global::System.Threading.Interlocked.CompareExchange(ref clearMessageHandler, value2, eventHandler2);
            }
            while ((object)eventHandler != eventHandler2);
        }
    }

    /// <summary>
    /// Backed by noticeHandler; subscribers receive ModRemovedEventArgs.
    /// </summary>
    public event EventHandler<ModRemovedEventArgs> Updated
    {
        add
        {
            EventHandler<ModRemovedEventArgs> eventHandler = noticeHandler;
            EventHandler<ModRemovedEventArgs> eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler<ModRemovedEventArgs> value2 = (EventHandler<ModRemovedEventArgs>)CombineDelegates(eventHandler2, value);
                eventHandler = global::System.Threading.Interlocked.CompareExchange(ref noticeHandler, value2, eventHandler2);
            }
            while ((object)eventHandler != eventHandler2);
        }
        remove
        {
            EventHandler<ModRemovedEventArgs> eventHandler = noticeHandler;
            EventHandler<ModRemovedEventArgs> eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler<ModRemovedEventArgs> value2 = (EventHandler<ModRemovedEventArgs>)RemoveDelegate(eventHandler2, value);
                eventHandler = global::System.Threading.Interlocked.CompareExchange(ref noticeHandler, value2, eventHandler2);
            }
            while ((object)eventHandler != eventHandler2);
        }
    }

    /// <summary>
    /// Backed by badgeHandler, which is updated with the same retry loop.
    /// </summary>
    public event EventHandler<VipAddedEventArgs> VipAdded
    {
        add
        {
            EventHandler<VipAddedEventArgs> eventHandler = badgeHandler;
            EventHandler<VipAddedEventArgs> eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler<VipAddedEventArgs> value2 = (EventHandler<VipAddedEventArgs>)CombineDelegates(eventHandler2, value);
                eventHandler = global::System.Threading.Interlocked.CompareExchange(ref badgeHandler, value2, eventHandler2);
            }
            while ((object)eventHandler != eventHandler2);
        }
        remove
        {
            EventHandler<VipAddedEventArgs> eventHandler = badgeHandler;
            EventHandler<VipAddedEventArgs> eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler<VipAddedEventArgs> value2 = (EventHandler<VipAddedEventArgs>)RemoveDelegate(eventHandler2, value);
                eventHandler = global::System.Threading.Interlocked.CompareExchange(ref badgeHandler, value2, eventHandler2);
            }
            while ((object)eventHandler != eventHandler2);
        }
    }

    /// <summary>
    /// Backed by emoteHandler; subscribers receive BanEventArgs.
    /// </summary>
    public event EventHandler<BanEventArgs> Loaded
    {
        add
        {
            EventHandler<BanEventArgs> eventHandler = emoteHandler;
            EventHandler<BanEventArgs> eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler<BanEventArgs> value2 = (EventHandler<BanEventArgs>)CombineDelegates(eventHandler2, value);
                eventHandler = global::System.Threading.Interlocked.CompareExchange(ref emoteHandler, value2, eventHandler2);
            }
            while ((object)eventHandler != eventHandler2);
        }
        remove
        {
            EventHandler<BanEventArgs> eventHandler = emoteHandler;
            EventHandler<BanEventArgs> eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler<BanEventArgs> value2 = (EventHandler<BanEventArgs>)RemoveDelegate(eventHandler2, value);
                eventHandler = global::System.Threading.Interlocked.CompareExchange(ref emoteHandler, value2, eventHandler2);
            }
            while ((object)eventHandler != eventHandler2);
        }
    }

    /// <summary>
    /// Backed by chatHandler, the last of the eight event fields.
    /// </summary>
    public event EventHandler<CommercialEventArgs> Refreshed
    {
        add
        {
            EventHandler<CommercialEventArgs> eventHandler = chatHandler;
            EventHandler<CommercialEventArgs> eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler<CommercialEventArgs> value2 = (EventHandler<CommercialEventArgs>)CombineDelegates(eventHandler2, value);
                eventHandler = global::System.Threading.Interlocked.CompareExchange(ref chatHandler, value2, eventHandler2);
            }
            while ((object)eventHandler != eventHandler2);
        }
        remove
        {
            EventHandler<CommercialEventArgs> eventHandler = chatHandler;
            EventHandler<CommercialEventArgs> eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler<CommercialEventArgs> value2 = (EventHandler<CommercialEventArgs>)RemoveDelegate(eventHandler2, value);
                eventHandler = global::System.Threading.Interlocked.CompareExchange(ref chatHandler, value2, eventHandler2);
            }
            while ((object)eventHandler != eventHandler2);
        }
    }

    /// <summary>
    /// The ignored object and ElapsedEventArgs parameters give this method the signature of a
    /// System.Timers.Timer Elapsed handler. When attached there, it runs on a thread-pool thread
    /// and may overlap with the accessors above, whose fields it does not read. NoInlining keeps it
    /// as its own method instead of merging it into a caller.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnTimerElapsed(object _, ElapsedEventArgs __)
    {
        // The object gets exactly one property before it is sent.
        JObject data = CreateJObject();
        // The property name and its value both come from Module accessors given constant
        // arguments. ToJToken wraps the value before it is set on data.
        SetJsonProperty(data, Module.o<string>(-675078307), ToJToken(Module.p<string>(-288702791)));
        JObject value = data;
        // SendPayload receives the object only after the property has been set, so the payload it
        // sends already holds that property.
        SendPayload(value);
    }
}
