using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Twitch.Common.Enums;

public partial class PageLoader
{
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
    private void EnforceBanPolicy(object sender, ChannelErrorEventArgs e)
    {
      if (!this.settings.StopAndSkipOnBan)
        return;
      MessageEnvelope playerQueueItem = this.diagnosticLog.FindVoice(this.GetText(e), null);
      if (!this.IsModerator(playerQueueItem) && !this.IsVip(playerQueueItem))
        return;
      this.RaisePairReceived(Module.r<string>(1271763692), this.JoinFourStrings(this.GetLabel(e), Module.s<string>(-1549967384), this.IsModerator(playerQueueItem) ? Module.s<string>(629624275) : string.Empty, this.IsVip(playerQueueItem) ? this.FormatText(Module.t<string>(1407123083), this.GetModeratorLevel(playerQueueItem)) : string.Empty));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnUserTimedOut(object sender, UserTimeoutEventArgs e)
    {
      PageLoader.DeadlineCalculator deadline = new PageLoader.DeadlineCalculator();
      deadline.Timeout = e;
      Viewer userWithappliedTimeOut = this._viewerRepository.TimeOutViewerById(this.GetText(deadline.Timeout));
      if (userWithappliedTimeOut != null)
        this.cooldowns.AddOrUpdate(userWithappliedTimeOut.Id, DateTime.Now.AddSeconds(this.GetTicks(deadline.Timeout)), new Func<string, DateTime, DateTime>(deadline.UpdateDeadline));
      if (!this.settings.StopAndSkipOnTimeout)
        return;
      MessageEnvelope playerQueueItem = this.diagnosticLog.FindVoice(this.GetText(deadline.Timeout), null);
      if (!this.IsModerator(playerQueueItem) && !this.IsVip(playerQueueItem))
        return;
      this.RaisePairReceived(Module.s<string>(-1745714238), this.FormatFourValues(Module.r<string>(-368858865), deadline.Timeout, this.IsModerator(playerQueueItem) ? Module.p<string>(-189876083) : string.Empty, this.IsVip(playerQueueItem) ? this.FormatText(Module.s<string>(-1174381125), this.GetModeratorLevel(playerQueueItem)) : string.Empty));
    }

    [AsyncStateMachine(typeof (PageLoader.BatchMessagesRunner))]
    private void OnMessagesReceived(
      object sender,
      List<ChatMessage> messages)
    {
      PageLoader.BatchMessagesRunner structMachine = default (PageLoader.BatchMessagesRunner);

      structMachine.Owner = this;
      structMachine._builder = AsyncVoidMethodBuilder.Create();
      structMachine.Viewers = messages;
      structMachine._state = -1;
      structMachine._builder.Start<PageLoader.BatchMessagesRunner>(ref structMachine);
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
      if (!this.IsTextEmpty(viewer.Nickname) && this.settings.SwapNameWithNickname)
        add = viewer.Nickname;
      return add;
    }

    [AsyncStateMachine(typeof (PageLoader.BatchStateMachine))]
    private void DispatchMessagesAsync(
      object sender,
      List<ChatMessage> messages)
    {
      PageLoader.BatchStateMachine structMachine = default (PageLoader.BatchStateMachine);
      structMachine._builder = AsyncVoidMethodBuilder.Create();
      structMachine._owner = this;
      structMachine.Viewers = messages;
      structMachine._state = -1;
      structMachine._builder.Start<PageLoader.BatchStateMachine>(ref structMachine);
    }

    [AsyncStateMachine(typeof (PageLoader.SendBatchStateMachine))]
    private Task SendBatchAsync(
      List<ChatMessage> messages,
      bool includeHidden)
    {
      PageLoader.SendBatchStateMachine structMachine = default (PageLoader.SendBatchStateMachine);
      structMachine.Builder = AsyncTaskMethodBuilder.Create();
      structMachine.Owner = this;
      structMachine.Items = messages;
      structMachine.IncludeHidden = includeHidden;
      structMachine.State = -1;
      structMachine.Builder.Start<PageLoader.SendBatchStateMachine>(ref structMachine);
      return structMachine.Builder.Task;
    }

    [AsyncStateMachine(typeof (PageLoader.HandleCommandRunner))]
    private void OnCommandReceived(
      object sender,
      CommandRequest request)
    {
      PageLoader.HandleCommandRunner structMachine = default (PageLoader.HandleCommandRunner);
      structMachine.Owner = this;
      structMachine.Builder = AsyncVoidMethodBuilder.Create();
      structMachine.Source = request;
      structMachine.State = -1;
      structMachine.Builder.Start<PageLoader.HandleCommandRunner>(ref structMachine);
    }

    [AsyncStateMachine(typeof (PageLoader.ProcessQueueStateMachine))]
    private void ReplyAsync(
      object sender,
      ReplyRequest request)
    {
      PageLoader.ProcessQueueStateMachine structMachine = default (PageLoader.ProcessQueueStateMachine);
      structMachine.Builder = AsyncVoidMethodBuilder.Create();
      structMachine.Owner = this;
      structMachine.Input = request;
      structMachine.State = -1;
      structMachine.Builder.Start<PageLoader.ProcessQueueStateMachine>(ref structMachine);
    }

    [AsyncStateMachine(typeof (PageLoader.CommandStateMachine))]
    private void ProcessRaidAsync(
      object sender,
      RaidRequest request)
    {
      PageLoader.CommandStateMachine structMachine = default (PageLoader.CommandStateMachine);
      structMachine.Builder = AsyncVoidMethodBuilder.Create();
      structMachine.Owner = this;
      structMachine.Envelope = request;
      structMachine.State = -1;
      structMachine.Builder.Start<PageLoader.CommandStateMachine>(ref structMachine);
    }

    [AsyncStateMachine(typeof (PageLoader.ProcessMessageStateMachine))]
    private void ProcessWhisperAsync(
      object sender,
      ClientConnectedEventArgs e)
    {
      PageLoader.ProcessMessageStateMachine structMachine = default (PageLoader.ProcessMessageStateMachine);
      structMachine.Builder = AsyncVoidMethodBuilder.Create();
      structMachine.Parent = this;
      structMachine.Viewer = e;
      structMachine.State = -1;
      structMachine.Builder.Start<PageLoader.ProcessMessageStateMachine>(ref structMachine);
    }

    [AsyncStateMachine(typeof (PageLoader.HandleEventStateMachine))]
    private void ProcessTimeoutAsync(
      object sender,
      ClientDisconnectedEventArgs e)
    {
      PageLoader.HandleEventStateMachine structMachine = default (PageLoader.HandleEventStateMachine);
      structMachine.Builder = AsyncVoidMethodBuilder.Create();
      structMachine.Owner = this;
      structMachine.Args = e;
      structMachine.State = -1;
      structMachine.Builder.Start<PageLoader.HandleEventStateMachine>(ref structMachine);
    }

    [AsyncStateMachine(typeof (PageLoader.SubscriptionStateMachine))]
    private void ProcessSubscriptionAsync(
      object sender,
      ChatNoticeArgs e)
    {
      PageLoader.SubscriptionStateMachine structMachine = default (PageLoader.SubscriptionStateMachine);
      structMachine.Builder = AsyncVoidMethodBuilder.Create();
      structMachine.Parent = this;
      structMachine.Args = e;
      structMachine.State = -1;
      structMachine.Builder.Start<PageLoader.SubscriptionStateMachine>(ref structMachine);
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

    [AsyncStateMachine(typeof (PageLoader.LoadRewardsMachine))]
    private Task RunMaintenanceAsync()
    {
      PageLoader.LoadRewardsMachine structMachine = default (PageLoader.LoadRewardsMachine);
      structMachine.Builder = AsyncTaskMethodBuilder.Create();
      structMachine.Parent = this;
      structMachine.State = -1;
      structMachine.Builder.Start<PageLoader.LoadRewardsMachine>(ref structMachine);
      return structMachine.Builder.Task;
    }
}
