/*
 * Small nested helper classes for MainForm. Each stores its inputs in public fields and exposes an
 * instance method that can be passed as a delegate or predicate. The filter classes compare a
 * nullable voice Guid on commands, characters and viewers against a stored id, and an unset voice
 * never matches. StatusUpdater posts a UiRefreshHandler onto the form's thread. That handler
 * replaces the status strip label, may show the update dialog, and starts the refresh timer.
 * VoiceListChangedHandler appends newly added log entries to the log tree view. The remaining
 * classes forward a stored sender and arguments to MainForm methods. The fields must be assigned
 * before the methods run, and none of the methods checks them for null.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Serilog;
using Speaker.bot.Enums;
#pragma warning disable IDE0130, USG001, USG003,USG004, USG010

public partial class MainForm : Form
{
  /// <summary>
  /// Predicates that match items whose voice equals Entry.Id, with Entry assigned beforehand.
  /// </summary>
  private sealed class VoiceMatchFilter
  {
    public DeviceModel Entry;
    internal bool IsVoiceMatch(VoiceCommand command)
    {
      bool result;
      // A command without a voice yields false. When a voice is set, lifted equality compares it
      // with Entry.Id.
      if (command.Voice.HasValue)
      {
        result = command.Voice == Entry.Id;
      }
      else
      {
        result = false;
      }

      return result;
    }

    internal bool IsSelectedVoice(Character choice)
    {
      bool result;
      if (choice.Voice.HasValue)
      {
        Guid? voice = choice.Voice;
        Guid id = Entry.Id;
        // HasValue was checked above, so GetValueOrDefault returns the stored Guid rather than
        // Guid.Empty.
        result = voice.GetValueOrDefault() == id;
      }
      else
      {
        result = false;
      }

      return result;
    }

    internal bool IsAssignedVoice(Viewer viewer)
    {
      Guid id = Entry.Id;
      Guid? voiceId = viewer.Voice;
      // A viewer with no assigned voice is never matched.
      if (voiceId.HasValue)
      {
        return voiceId == id;
      }

      return false;
    }
  }

  /// <summary>
  /// Does the same voice matching as VoiceMatchFilter, but against a plain Voice Guid. It also
  /// matches audio devices against the device held in Configuration.
  /// </summary>
  private sealed class DeviceVoiceMatchFilter
  {
    public Guid Voice;
    public DeviceListItem Configuration;
    internal bool MatchesVoiceSelection(VoiceCommand command)
    {
      bool result;
      if (command.Voice.HasValue)
      {
        result = command.Voice == Voice;
      }
      else
      {
        result = false;
      }

      return result;
    }

    internal bool MatchesVoiceItem(Character choice)
    {
      bool result;
      if (choice.Voice.HasValue)
      {
        Guid? voice = choice.Voice;
        Guid id = Voice;
        result = voice.GetValueOrDefault() == id;
      }
      else
      {
        result = false;
      }

      return result;
    }

    internal bool IsAssignedVoice(Viewer viewer)
    {
      Guid id = Voice;
      Guid? voiceId = viewer.Voice;
      if (voiceId.HasValue)
      {
        return voiceId == id;
      }

      return false;
    }

    internal bool MatchesAudioDevice(NamedItem device)
    {
      bool result;
      // Compares the nullable device id with Configuration.Device.AudioDevice. Configuration must
      // be assigned before this runs.
      if (GetDeviceId(device) == Configuration.Device.AudioDevice)
      {
        result = true;
      }
      else
      {
        result = false;
      }

      return result;
    }

    internal static Guid? GetDeviceId(NamedItem device)
    {
      return device.Id;
    }
  }

  /// <summary>
  /// Holds an UpdateForm to open modally. ShowDialog blocks the caller until the form closes.
  /// </summary>
  private sealed class DialogLauncher
  {
    public UpdateForm Form;
    internal void ShowDialog()
    {
      ShowFormDialog(Form);
    }

    internal static DialogResult ShowFormDialog(Form form)
    {
      return form.ShowDialog();
    }
  }

  private sealed class SettingsApplier
  {
    public MainForm Owner;
    public ActionEntry Entry;
    /// <summary>
    /// Creates a new ChangelogForm on each call and hands it the owner form and the entry.
    /// </summary>
    internal void ShowChangelog()
    {
      UpdateForm.ChangelogForm markdownViewerForm = new();
      markdownViewerForm.ShowChangelog(this.Owner, this.Entry);
    }
  }

  private sealed class StatusUpdater
  {
    public MainForm Owner;
    public bool IsEnabled;
    public UpdateForm Dialog;
    /// <summary>
    /// Can be called from a non-UI thread. The label work is queued onto the owner's UI thread with
    /// BeginInvoke, which returns at once, so the status strip changes after this method returns.
    /// </summary>
    internal void UpdateStatus(string message)
    {
      UiRefreshHandler uiRefreshHandler = new()
      {
        Updater = this,
        Message = message
      };
      BeginInvokeOnControl(this.Owner, new Action(uiRefreshHandler.RefreshToolStrip));
    }

    internal static IAsyncResult BeginInvokeOnControl(Control control, Delegate method)
    {
      return control.BeginInvoke(method);
    }
  }

  /// <summary>
  /// Runs on the UI thread after StatusUpdater posts it. It reads Owner, IsEnabled and Dialog
  /// through Updater.
  /// </summary>
  private sealed class UiRefreshHandler
  {
    public string Message;
    public StatusUpdater Updater;
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void RefreshToolStrip()
    {
      // The message is written both to the form's own log and to Serilog, each with its own
      // prefix.
      this.Updater.Owner.Log(Module.s<string>(-6787747), JoinText(Module.q<string>(-481227855), Message), null);
      LogInformation(JoinText(Module.s<string>(1926350328), this.Message));
      // Removes the label stored in statusLabel before creating a new one, so repeated calls
      // replace the status text instead of stacking labels.
      if (this.Updater.Owner.statusLabel != null)
      {
        RemoveToolStripItem(GetToolStripItems(this.Updater.Owner.statusStrip), this.Updater.Owner.statusLabel);
      }

      this.Updater.Owner.statusLabel = CreateToolStripLabel(JoinText(Module.q<string>(-648458889), this.Message));
      SetToolStripAlignment(this.Updater.Owner.statusLabel, ToolStripItemAlignment.Right);
      // 10 pixels of right padding keep the right-aligned text away from the strip's edge.
      SetToolStripPadding(this.Updater.Owner.statusLabel, new Padding(0, 0, 10, 0));
      AddToolStripItem(GetToolStripItems(this.Updater.Owner.statusStrip), this.Updater.Owner.statusLabel);
      // ShowDialog blocks until the dialog closes, so the timer check below runs only after that.
      if (this.Updater.IsEnabled)
      {
        ShowForm(this.Updater.Dialog);
      }

      // Starts the timer only when it is stopped, so a running timer is left untouched.
      if (!IsTimerEnabled(Updater.Owner.refreshTimer))
      {
        StartTimer(Updater.Owner.refreshTimer);
      }
    }

    internal static string JoinText(string first, string second)
    {
      return first + second;
    }

    internal static void LogInformation(string message)
    {
      Serilog.Log.Information(message);
    }

    internal static ToolStripItemCollection GetToolStripItems(ToolStrip statusStrip)
    {
      return statusStrip.Items;
    }

    internal static void RemoveToolStripItem(ToolStripItemCollection items, ToolStripItem item)
    {
      items.Remove(item);
    }

    internal static ToolStripLabel CreateToolStripLabel(string text)
    {
      return new ToolStripLabel(text);
    }

    internal static void SetToolStripAlignment(ToolStripItem item, ToolStripItemAlignment alignment)
    {
      item.Alignment = alignment;
    }

    internal static void SetToolStripPadding(ToolStripItem item, Padding padding)
    {
      item.Padding = padding;
    }

    internal static int AddToolStripItem(ToolStripItemCollection items, ToolStripItem item)
    {
      return items.Add(item);
    }

    internal static DialogResult ShowForm(Form form)
    {
      return form.ShowDialog();
    }

    internal static bool IsTimerEnabled(System.Timers.Timer timer)
    {
      return timer.Enabled;
    }

    internal static void StartTimer(System.Timers.Timer timer)
    {
      timer.Start();
    }
  }

  /// <summary>
  /// Matches weighted events whose Type equals EventType.
  /// </summary>
  private sealed class EventStringFilter
  {
    public EventString EventType;
    public Func<WeightedEvent, bool> Predicate;
    internal bool MatchesEventType(WeightedEvent weightedEvent)
    {
      return weightedEvent.Type == EventType;
    }
  }

  /// <summary>
  /// Despite its name, this class appends log entries to the log tree view. Only Add notifications
  /// are handled; Remove, Replace, Move and Reset return immediately.
  /// </summary>
  private sealed class VoiceListChangedHandler
  {
    public NotifyCollectionChangedEventArgs ChangeArgs;
    public MainForm Owner;
    internal void HandleCollectionChanged()
    {
      if (GetAction(ChangeArgs) != NotifyCollectionChangedAction.Add)
      {
        return;
      }

      // The foreach casts each new item to LogEntry.
      foreach (LogEntry item in GetNewItems(ChangeArgs))
      {
        TreeNode treeNode = CreateTreeNode(item.FormattedMessage);
        // The colour comes from the node count before adding. Counts 0, 1 and 2 give default,
        // activeColor and default, so every second row is highlighted.
        treeNode.BackColor = ((GetTreeNodes(Owner.logTreeView).Count) % 2 == 1) ? MainForm.activeColor : GetBackColor(treeNode);
        GetTreeNodes(Owner.logTreeView).Add(treeNode);
        // Scrolls the tree so the newest entry is in view.
        EnsureVisible(treeNode);
      }
    }

    internal static NotifyCollectionChangedAction GetAction(NotifyCollectionChangedEventArgs args)
    {
      return args.Action;
    }

    internal static System.Collections.IList GetNewItems(NotifyCollectionChangedEventArgs args)
    {
      return args.NewItems;
    }

    internal static System.Collections.IEnumerator GetEnumerator2(System.Collections.IEnumerable enumerable)
    {
      return enumerable.GetEnumerator();
    }

    internal static object GetCurrent(System.Collections.IEnumerator enumerator)
    {
      return enumerator.Current;
    }

    internal static TreeNode CreateTreeNode(string text)
    {
      return new TreeNode(text);
    }

    internal static TreeNodeCollection GetTreeNodes(TreeView treeView)
    {
      return treeView.Nodes;
    }

    internal static int GetNodeCount(TreeNodeCollection nodes)
    {
      return nodes.Count;
    }

    internal static Color GetBackColor(TreeNode node)
    {
      return node.BackColor;
    }

    internal static void SetBackColor(TreeNode node, Color color)
    {
      node.BackColor = color;
    }

    internal static int AddTreeNode(TreeNodeCollection nodes, TreeNode node)
    {
      return nodes.Add(node);
    }

    internal static void EnsureVisible(TreeNode node)
    {
      node.EnsureVisible();
    }

    internal static bool MoveNext(System.Collections.IEnumerator enumerator)
    {
      return enumerator.MoveNext();
    }

    internal static void DisposeEnumerator(System.IDisposable disposable)
    {
      disposable.Dispose();
    }
  }

  /// <summary>
  /// Forwards a stored property change to OnSettingChanged. It also tests devices against the
  /// settings' ignored voices profile.
  /// </summary>
  private sealed class PropertyChangedNotifier
  {
    public MainForm Owner;
    public object Sender;
    public PropertyChangedEventArgs ChangedArgs;
    internal void NotifyPropertyChanged()
    {
      this.Owner.OnSettingChanged(this.Sender, this.ChangedArgs);
    }

    internal bool IsIgnoredProfileMatch(AudioDeviceLocalViewModel item)
    {
      Guid? ignoredProfile = this.Owner.settings.IgnoredVoicesProfile;
      Guid? id = item.Id;
      // Lifted Guid? equality treats two nulls as a match, while a single null does not match.
      return ignoredProfile == id;
    }
  }

  private sealed class IgnoredVoiceFilter
  {
    public Guid? ProfileId;
    internal bool IsIgnoredVoice(SelectedSpeakerSettings snapshot)
    {
      Guid? profileId = this.ProfileId;
      Guid? id = snapshot.SnapshotAudioDevice;
      // Two nulls compare equal here too, so a snapshot with no device matches when ProfileId is
      // also null.
      return profileId == id;
    }
  }

  /// <summary>
  /// Holds sender and arguments so RefreshSpeakers can run later as a parameterless delegate, for
  /// example through Invoke.
  /// </summary>
  private sealed class UiThreadCall
  {
    public MainForm Owner;
    public object Sender;
    public EventArgs Args;
    internal void RefreshSpeakers()
    {
      this.Owner.RefreshSpeakers(this.Sender, this.Args);
    }
  }

  private sealed class EventInvoker
  {
    public MainForm Owner;
    public object Sender;
    public AudioSession Args;
    /// <summary>
    /// Replays the stored sender and AudioSession into ScheduleSpeakerRefresh when invoked as a
    /// parameterless delegate.
    /// </summary>
    internal void ScheduleSpeakerRefresh()
    {
      this.Owner.ScheduleSpeakerRefresh(this.Sender, this.Args);
    }
  }
}
