/*
 * Handles chat-platform events for the page loader, mostly by forwarding each event's payload to a
 * processing method, and adds a permission check and moderation reactions. Ban and timeout events
 * can cancel the affected user's speech through the speech service when the matching setting is
 * on. A log message is raised only when something was actually cancelled. Timeouts also write a
 * cooldown deadline into the shared cooldowns map, keyed by viewer id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Twitch.Common.Enums;

public partial class PageLoader
{
    /// <summary>
    /// Tests the viewer against the permission flags in the order broadcaster, moderator, VIP,
    /// subscriber, regular, and grants access at the first match whose flag is set. If none
    /// matches, the Viewer flag alone decides, so setting that flag admits everyone.
    /// </summary>
    private bool HasPermission(Viewer viewer)
    {
      if (viewer.Role == ViewerRole.Broadcaster && this.HasFlagSet(this.settings.customCommands.Permissions, UserRoles.Broadcaster))
        return true;
      if (viewer.Role == ViewerRole.Moderator && this.HasFlagSet(this.settings.customCommands.Permissions, UserRoles.Moderator))
        return true;
      if (viewer.Role == ViewerRole.Vip && this.HasFlagSet(this.settings.customCommands.Permissions, UserRoles.Vip))
        return true;
      if (viewer.Subscribed && this.HasFlagSet(this.settings.customCommands.Permissions, UserRoles.Subscriber))
        return true;
      if (viewer.Regular && this.HasFlagSet(this.settings.customCommands.Permissions, UserRoles.Regular))
        return true;
      return this.HasFlagSet(this.settings.customCommands.Permissions, UserRoles.Viewer);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void EnforceBanPolicy(object sender, BanEventArgs e)
    {
      if (!this.settings.StopAndSkipOnBan)
        return;
      // Cancels by the banned user's id. The returned state reports whether the message being
      // spoken was stopped and how many waiting messages were dropped.
      ToggleState cancelled = this.speechService.CancelViewerMessages(GetTargetUserId(e), null);
      // Nothing is logged when none of the user's messages were playing or queued.
      if (!IsCurrentStopped(cancelled) && !AnyWaitingCancelled(cancelled))
        return;
      // Each optional part of the log text is empty when its case did not happen, and the waiting
      // count is formatted into its part.
      this.RaiseMessageLogged(Module.r<string>(1271763692), JoinFourStrings(GetTargetUserLogin(e), Module.s<string>(-1549967384), IsCurrentStopped(cancelled) ? Module.s<string>(629624275) : string.Empty, AnyWaitingCancelled(cancelled) ? FormatText(Module.t<string>(1407123083), GetWaitingCancelledCount(cancelled)) : string.Empty));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnUserTimedOut(object sender, TimeoutEventArgs e)
    {
      PageLoader.DeadlineCalculator deadline = new PageLoader.DeadlineCalculator();
      deadline.Timeout = e;
      // When the repository returns null, no cooldown is recorded, but cancellation below still
      // runs.
      Viewer userWithappliedTimeOut = this._viewerRepository.TimeOutViewerById(GetTargetUserId(deadline.Timeout));
      // A new entry gets now plus the timeout seconds, so a 600 second timeout at 12:00:00 gives
      // 12:10:00. An existing entry is replaced through UpdateDeadline, which captures this
      // timeout event.
      if (userWithappliedTimeOut != null)
        this.cooldowns.AddOrUpdate(userWithappliedTimeOut.Id, DateTime.Now.AddSeconds(GetDuration(deadline.Timeout)), new Func<string, DateTime, DateTime>(deadline.UpdateDeadline));
      // The cooldown has already been stored even when stop-and-skip-on-timeout is off.
      if (!this.settings.StopAndSkipOnTimeout)
        return;
      ToggleState cancelled = this.speechService.CancelViewerMessages(GetTargetUserId(deadline.Timeout), null);
      if (!IsCurrentStopped(cancelled) && !AnyWaitingCancelled(cancelled))
        return;
      // Built the same way as the ban log, with optional parts left empty when their case did not
      // occur.
      this.RaiseMessageLogged(Module.s<string>(-1745714238), FormatFourValues(Module.r<string>(-368858865), GetTargetUserLogin(deadline.Timeout), IsCurrentStopped(cancelled) ? Module.p<string>(-189876083) : string.Empty, AnyWaitingCancelled(cancelled) ? FormatText(Module.s<string>(-1174381125), GetWaitingCancelledCount(cancelled)) : string.Empty));
    }

    private void OnViewersJoined(
      object sender,
      List<ChatterEntry> viewers)
    {
      this.RefreshJoinedViewers(viewers);
    }

    private void LogBanEvent(object sender, string message)
    {
    }

    private void LogTimeoutEvent(object sender, string message)
    {
    }

    private string GetDisplayName(
      Viewer viewer)
    {
      string add = viewer.Display;
      // The nickname replaces the display name only when it is non-empty and the swap setting is
      // on.
      if (!IsTextEmpty(viewer.Nickname) && this.settings.SwapNameWithNickname)
        add = viewer.Nickname;
      return add;
    }

    private void OnViewersLeft(
      object sender,
      List<ChatterEntry> viewers)
    {
      this.RefreshLeftViewers(viewers);
    }

    private Task RefreshViewerRolesAsync(
      List<ChatterEntry> viewers,
      bool includeHidden)
    {
      // Returns the update task without awaiting it, so the caller sees its completion and any
      // fault.
      return this.UpdateViewersRolesAsync(viewers, includeHidden);
    }

    private void OnGiftBombReceived(
      object sender,
      CommandRequest request)
    {
      this.OnGiftBomb(request);
    }

    private void OnGiftSubscriptionReceived(
      object sender,
      ReplyRequest request)
    {
      this.OnGiftSubscription(request);
    }

    private void OnChatMessageReceived(
      object sender,
      RaidRequest request)
    {
      this.ProcessChatMessage(request);
    }

    private void OnSubscriptionReceived(
      object sender,
      ClientConnectedEventArgs e)
    {
      this.OnSubscription(e);
    }

    private void OnResubscriptionReceived(
      object sender,
      ClientDisconnectedEventArgs e)
    {
      this.OnResubscription(e);
    }

    private void OnWhisperReceived(
      object sender,
      ChatNoticeArgs e)
    {
      this.OnWhisper(e);
    }

    private void OnChatCleared(
      object sender,
      string message)
    {
    }

    private void OnChatModeChanged(
      object sender,
      string message)
    {
    }

    /// <summary>
    /// Maintenance consists only of reloading rewards, and the returned task completes when that
    /// load does.
    /// </summary>
    private Task RunMaintenanceAsync()
    {
      return this.LoadRewardsAsync();
    }
}
