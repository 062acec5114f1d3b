using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

public partial class PageLoader {
 [MethodImpl(MethodImplOptions.NoInlining)]
 private void OnUserTimedOut(object b, CooldownRequest x) {
  ChatUser user = keyLogger.MarkTimedOut(x.UserLogin);
  if (user != null) {
   // AddOrUpdate replaces any existing expiry, so the latest timeout wins even if it is shorter. A
   // 600-second timeout sets expiry ten minutes after it arrives. Users the logger returns null
   // for get no expiry.
   expiryTimes.AddOrUpdate(user.Id, DateTime.Now.AddSeconds(x.Duration), (s, existingTimeout) => DateTime.Now.AddSeconds(x.Duration));
  }
  // The timeout is always recorded above. Only the event below depends on this setting.
  if (!settings.StopAndSkipOnTimeout) {
   return;
  }
  BanSkipState state = messageStore.FindVoice(x.UserLogin, null);
  // No event is queued unless at least one flag is set. The suffixes are always appended in this
  // order.
  if (state.NoEntrySoundCue || state.SaveToLogsDir) {
   EnqueueEvent("raffle-u_", "raffle::" + x +
    (state.NoEntrySoundCue ? ";; noentrysoundcue" : string.Empty) +
    (state.SaveToLogsDir ? (";; savetologsdir:" + state.GetLogFilePath()) : string.Empty));
  }
 }
 [AsyncStateMachine(typeof(DispatchBatchStateMachine))]
 private void OnDispatchBatch(object b, List<QueueItem> x) {
  DispatchBatchStateMachine stateMachine = default(DispatchBatchStateMachine);
  stateMachine.Builder = AsyncVoidMethodBuilder.Create();
  stateMachine.Owner = this;
  stateMachine.Queue = x;
  // -1 marks the body as not yet started. Start requires this value.
  stateMachine.State = -1;
  // Start runs the handler on this thread until its first incomplete await. Because the builder is
  // async void, the event source cannot await it or catch its exceptions.
  stateMachine.Builder.Start(ref stateMachine);
 }
 [AsyncStateMachine(typeof(PendingBatchStateMachine))]
 private void OnPendingBatch(object b, List<QueueItem> x) {
  PendingBatchStateMachine stateMachine = default(PendingBatchStateMachine);
  stateMachine.Builder = AsyncVoidMethodBuilder.Create();
  stateMachine.Owner = this;
  stateMachine.Queue = x;
  stateMachine.State = -1;
  stateMachine.Builder.Start(ref stateMachine);
 }
 [AsyncStateMachine(typeof(ProcessEntriesStateMachine))]
 private Task ProcessEntriesAsync(List<QueueItem> b, bool x) {
  ProcessEntriesStateMachine stateMachine = default(ProcessEntriesStateMachine);
  stateMachine.Builder = AsyncTaskMethodBuilder.Create();
  stateMachine.Owner = this;
  stateMachine.Entries = b;
  stateMachine.IsEnabled = x;
  stateMachine.State = -1;
  stateMachine.Builder.Start(ref stateMachine);
  // Unlike the event handlers, this returns a Task, so callers can await completion and observe
  // failures.
  return stateMachine.Builder.Task;
 }
 private void OnStatusChanged(object b, string x) {
 }
 private void OnErrorReceived(object b, string x) {
 }
 private string GetDisplayName(ChatUser b) {
  string x = b.Display;
  // A blank or whitespace nickname never replaces the display name, even with the setting on.
  if (!string.IsNullOrWhiteSpace(b.Nickname) && settings.SwapNameWithNickname) {
   x = b.Nickname;
  }
  return x;
 }
 [AsyncStateMachine(typeof(RaidAnnouncer))]
 private void OnRaid(object b, CacheContext x) {
  RaidAnnouncer stateMachine = default(RaidAnnouncer);
  stateMachine.Builder = AsyncVoidMethodBuilder.Create();
  stateMachine.Cache = this;
  stateMachine.Context = x;
  stateMachine.State = -1;
  stateMachine.Builder.Start(ref stateMachine);
 }
 [AsyncStateMachine(typeof(GiftBombAnnouncer))]
 private void OnGiftBomb(object b, GiftEventData x) {
  GiftBombAnnouncer stateMachine = default(GiftBombAnnouncer);
  stateMachine.Builder = AsyncVoidMethodBuilder.Create();
  stateMachine.Owner = this;
  stateMachine.Gift = x;
  stateMachine.State = -1;
  stateMachine.Builder.Start(ref stateMachine);
 }
 [AsyncStateMachine(typeof(AnnouncementStateMachine))]
 private void OnAnnouncement(object b, ChannelSettings x) {
  AnnouncementStateMachine stateMachine = default(AnnouncementStateMachine);
  stateMachine.Builder = AsyncVoidMethodBuilder.Create();
  stateMachine.Owner = this;
  stateMachine.Config = x;
  stateMachine.State = -1;
  stateMachine.Builder.Start(ref stateMachine);
 }
 [AsyncStateMachine(typeof(NotifyStateMachine))]
 private void OnNotify(object b, NotifyRequest x) {
  NotifyStateMachine stateMachine = default(NotifyStateMachine);
  stateMachine.Builder = AsyncVoidMethodBuilder.Create();
  stateMachine.Owner = this;
  stateMachine.Subscription = x;
  stateMachine.State = -1;
  stateMachine.Builder.Start(ref stateMachine);
 }
 [AsyncStateMachine(typeof(ProcessMessageStateMachine))]
 private void OnChatMessage(object b, ChatContext x) {
  ProcessMessageStateMachine stateMachine = default(ProcessMessageStateMachine);
  stateMachine.Builder = AsyncVoidMethodBuilder.Create();
  stateMachine.Owner = this;
  stateMachine.Context = x;
  stateMachine.State = -1;
  stateMachine.Builder.Start(ref stateMachine);
 }
 private bool HasPermission(ChatUser b) {
  // The first matching role with its flag enabled wins. If a user's role flag is off, the later
  // checks still apply, and every unmatched user falls through to the Viewer flag. So enabling
  // Viewer admits everyone.
  if (b.Role == Twitch.Common.Enums.ViewerRole.Broadcaster && settings.customCommands.Permissions.HasFlag(ChatterRoles.Broadcaster)) {
   return true;
  } else if (b.Role == Twitch.Common.Enums.ViewerRole.Moderator && settings.customCommands.Permissions.HasFlag(ChatterRoles.Moderator)) {
   return true;
  } else if (b.Subscribed && settings.customCommands.Permissions.HasFlag(ChatterRoles.Subscriber)) {
   return true;
  } else if (b.Role == Twitch.Common.Enums.ViewerRole.Vip && settings.customCommands.Permissions.HasFlag(ChatterRoles.Vip)) {
   return true;
  } else if (b.Regular && settings.customCommands.Permissions.HasFlag(ChatterRoles.Regular)) {
   return true;
  } else {
   return settings.customCommands.Permissions.HasFlag(ChatterRoles.Viewer);
  }
 }
 [AsyncStateMachine(typeof(ChatMessageStateMachine))]
 private void OnChatMessageReceived(object b, ChatContext2 x) {
  ChatMessageStateMachine stateMachine = default(ChatMessageStateMachine);
  stateMachine.Builder = AsyncVoidMethodBuilder.Create();
  stateMachine.Owner = this;
  stateMachine.Context = x;
  stateMachine.State = -1;
  stateMachine.Builder.Start(ref stateMachine);
 }
 [AsyncStateMachine(typeof(WhisperStateMachine))]
 private void OnWhisper(object b, RefreshRequest x) {
  WhisperStateMachine stateMachine = default(WhisperStateMachine);
  stateMachine.Builder = AsyncVoidMethodBuilder.Create();
  stateMachine.Owner = this;
  stateMachine.Request = x;
  stateMachine.State = -1;
  stateMachine.Builder.Start(ref stateMachine);
 }
 private void OnInfoReceived(object b, string x) {
 }
 private void OnDebugReceived(object b, string x) {
 }
 [AsyncStateMachine(typeof(PendingSyncStateMachine))]
 private Task SyncPendingAsync() {
  PendingSyncStateMachine stateMachine = default(PendingSyncStateMachine);
  stateMachine.Builder = AsyncTaskMethodBuilder.Create();
  stateMachine.Owner = this;
  stateMachine.State = -1;
  stateMachine.Builder.Start(ref stateMachine);
  return stateMachine.Builder.Task;
 }
}
