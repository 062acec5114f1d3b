/*
 * Decides whether a chatter may use custom commands, collects matching entries into a shared list
 * without duplicates, and starts asynchronous handlers for chat events and notices. Each async
 * entry point builds its own state machine object, attaches this handler and the incoming event or
 * notice, sets its state to -1 and starts it through a builder. RunAsync2 returns the builder's
 * task, while the other two return nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Twitch.Common.Enums;

public partial class ChatCommandHandler
{
    /// <summary>
    /// Roles are checked in the order broadcaster, moderator, subscriber, VIP, regular, and the
    /// first role whose permission flag is set grants access. Otherwise the Viewer flag decides, so
    /// a moderator is still permitted when Moderator is unset but Viewer is set.
    /// </summary>
    private bool IsChatterPermitted(Chatter chatter)
    {
        if (chatter.Role == ViewerRole.Broadcaster)
        {
            if (HasFlagSet(settings.customCommands.Permissions, CommandPermissions.Broadcaster)) return true;
        }

        if (chatter.Role == ViewerRole.Moderator)
        {
            if (HasFlagSet(settings.customCommands.Permissions, CommandPermissions.Moderator)) return true;
        }

        if (chatter.Subscribed)
        {
            if (HasFlagSet(settings.customCommands.Permissions, CommandPermissions.Subscriber)) return true;
        }

        if (chatter.Role == ViewerRole.Vip)
        {
            if (HasFlagSet(settings.customCommands.Permissions, CommandPermissions.Vip)) return true;
        }

        if (chatter.Regular)
        {
            if (HasFlagSet(settings.customCommands.Permissions, CommandPermissions.Regular)) return true;
        }

        return HasFlagSet(settings.customCommands.Permissions, CommandPermissions.Viewer);
    }

    private void CollectMatchingEntries(string text, List<CacheItem> items)
    {
        var stopwatch = StartStopwatch();

        var count = 0;

        List<ItemGroup> groups = null;

        foreach (var entry in _components)
        {
            if (entry == null) continue;
            // TryLookupEntries fills groups through ref, and entries it rejects are skipped.
            if (!TryLookupEntries(entry, text, ref groups)) continue;

            foreach (var group in groups)
            {
                var matcher = new EntryMatcher
                {
                    Limits = group
                };

                // A group is skipped when any item already in the list, including one added
                // earlier in this same call, is in range of it. This keeps overlapping entries out
                // of the list.
                if (items.FirstOrDefault(matcher.IsInRange) != null) continue;

                var descriptor = CreateDescriptor(
                    GetEntryName(matcher.Limits),
                    GetEntryPath(matcher.Limits),
                    GetEntryKind(matcher.Limits),
                    GetEntrySize(matcher.Limits),
                    GetEntryCount(matcher.Limits)
                );

                items.Add(descriptor);
                count++;
            }
        }

        StopStopwatch(stopwatch);
    }

    [AsyncStateMachine(typeof(CommandStateMachine))]
    private void ProcessAsync(object sender, ChatEvent chatEvent)
    {
        var stateMachine = new CommandStateMachine();
        stateMachine.Builder = AsyncVoidMethodBuilder.Create();
        stateMachine.Owner = this;
        stateMachine.Context = chatEvent;
        // Every state machine here starts with State set to -1 before Start is called.
        stateMachine.State = -1;
        stateMachine.Builder.Start(ref stateMachine);
    }

    [AsyncStateMachine(typeof(HandleMessageAsyncState))]
    private void HandleMessageAsync(object sender, ChatNotice notice)
    {
        var stateMachine = new HandleMessageAsyncState();
        stateMachine.Builder = AsyncVoidMethodBuilder.Create();
        stateMachine.Owner = this;
        stateMachine.Context = notice;
        stateMachine.State = -1;
        stateMachine.Builder.Start(ref stateMachine);
    }

    private void OnMessageReceived(object sender, string message)
    {
    }

    private void OnMessageSent(object sender, string message)
    {
    }

    [AsyncStateMachine(typeof(FetchStateMachine))]
    private Task RunAsync2()
    {
        var stateMachine = new FetchStateMachine();
        stateMachine.Builder = AsyncTaskMethodBuilder.Create();
        stateMachine.Owner = this;
        stateMachine.State = -1;
        stateMachine.Builder.Start(ref stateMachine);
        // Returning the builder's task lets callers await completion.
        return stateMachine.Builder.Task;
    }
}
