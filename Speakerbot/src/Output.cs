/*
 * Handles MainForm's UI events and button state, and starts its async work. Check-box handlers
 * copy each box's Checked value into settings. The button helpers log an entry, stop a timer or
 * retry, then set a button's text and enabled state. The log-level handler updates settings and
 * two Serilog level switches. Task-returning methods and RefreshVoicesAsync build a state machine
 * with this form as owner, start it and hand back its task. Most members from SetText on are
 * static one-line wrappers that forward to a single WinForms or framework call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Serilog;
using Serilog.Events;

public partial class MainForm : Form
{
  /// <summary>
  /// Runs once before the first use of MainForm, so activeColor and the shared random source exist
  /// before any instance code reads them.
  /// </summary>
  static MainForm()
  {
    // Equal red, green and blue of 232 give a light neutral grey.
    MainForm.activeColor = Color.FromArgb(232 /*0xE8*/, 232, 232);
    // The seed is the millisecond part of the current UTC time, so it ranges only from 0 to 999.
    MainForm._qP8b6EPICesRGMM0lyVvfIbifgU = MainForm.CreateRandom(DateTime.UtcNow.Millisecond);
  }

  /// <summary>
  /// Each check-box handler copies the box's Checked value at the moment of the event, so the
  /// setting follows the box both when it is ticked and when it is cleared.
  /// </summary>
  private void OnSpeakCheckedChanged(object sender, EventArgs e) => this.settings.events.Speak = MainForm.IsChecked(this.speakCheckBox);

  private void OnEnabledCheckedChanged(object sender, EventArgs e) => this.settings.Enabled = MainForm.IsChecked(this.enabledCheck);

  /// <summary>
  /// StickyRandomVoice is driven by queryRegexCheck, so any rewiring must keep this pairing.
  /// </summary>
  private void OnStickyCheckedChanged(object sender, EventArgs e) => this.settings.StickyRandomVoice = MainForm.IsChecked(this.queryRegexCheck);

  [MethodImpl(MethodImplOptions.NoInlining)]
  private void EnableTestButton()
  {
    // The button is enabled only after its text is set, so it never shows as clickable with its
    // old caption.
    MainForm.SetText(this.licenseDeclineButton, Module.p<string>(1027137342));
    MainForm.SetEnabled(this.licenseDeclineButton, true);
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  private void StopSpeaking()
  {
    // StartPlayback passes the same first argument to AddEntry.
    this.AddEntry(Module.q<string>(-913440515), Module.q<string>(-1369231499), null);
    this.StopCountdown();
    MainForm.SetText(this.aboutSupportButton, Module.s<string>(-1244789382));
    MainForm.SetEnabled(this.aboutSupportButton, true);
    // countdownRunning is cleared before the timer is torn down, so code that checks the flag sees
    // the countdown as over.
    this.countdownRunning = false;
    // The null check and the reset to null mean a second call finds no timer and skips Stop and
    // Dispose.
    if (this.countdownTimer != null)
    {
      this.countdownTimer.Stop();
      this.countdownTimer.Dispose();
      this.countdownTimer = null;
    }
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  private void ResetSkipButton()
  {
    // Unlike StopSpeaking, this leaves countdownTimer untouched and disables the button.
    this.countdownRunning = false;
    MainForm.SetText(this.aboutSupportButton, Module.q<string>(275922761));
    MainForm.SetEnabled(this.aboutSupportButton, false);
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  private void StartPlayback()
  {
    this.AddEntry(Module.q<string>(-913440515), Module.q<string>(-607348251), null);
    this.StopRetry();
    // ResetPlayButton sets aboutOkButton from the same Module.q argument, so both buttons get the
    // same text.
    MainForm.SetText(this.aboutUpdateButton, Module.q<string>(1159193773));
    MainForm.SetEnabled(this.aboutUpdateButton, true);
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  private void DisableUpdateButton()
  {
    MainForm.SetText(this.aboutUpdateButton, Module.r<string>(-246399281));
    MainForm.SetEnabled(this.aboutUpdateButton, false);
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  private void ResetPlayButton()
  {
    this.AddEntry(Module.t<string>(-1633974036), Module.p<string>(896769333), null);
    // This call runs before the button text is restored and the button is re-enabled.
    this._JFuIn0zAe6s2BvzElPRPtie8czc();
    MainForm.SetText(this.aboutOkButton, Module.q<string>(1159193773));
    MainForm.SetEnabled(this.aboutOkButton, true);
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  private void DisablePlayButton()
  {
    MainForm.SetText(this.aboutOkButton, Module.s<string>(109056446));
    MainForm.SetEnabled(this.aboutOkButton, false);
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  private void OnLogLevelChanged(
  object sender,
  EventArgs e)
  {
    // SelectedItem is unboxed straight to LogEventLevel, so an item must be selected and every
    // combo item must be a LogEventLevel.
    LogEventLevel level = (LogEventLevel) MainForm.GetSelectedValue(this.layoutCombo);
    // The change is logged before the switches move, so the message is filtered by the old level.
    Log.Information(Module.r<string>(-567109090), level);
    this.settings.LogLevel = level;
    MainForm.SetLoggingMinimumLevel(HeadlessServiceHost.ConsoleLevelSwitch, level);
    // The file sink never goes below Debug: a choice of Verbose gives Debug there, while
    // Information stays Information, and the console switch takes the chosen level as is.
    MainForm.SetLoggingMinimumLevel(HeadlessServiceHost.FileLevelSwitch, this.settings.LogLevel == LogEventLevel.Verbose ? LogEventLevel.Debug : this.settings.LogLevel);
  }

  private bool IsSameDevice(DeviceInfo device)
  {
    Guid? nullable1 = MainForm.GetProfileId(device);
    Guid? nullable2 = this.settings.textToSpeech.DeviceGuid;
    // This matches the lifted == on Guid?: two nulls are equal, one null against a value is not,
    // and two values compare by Guid. A device with no profile id therefore matches only when no
    // DeviceGuid is set.
    return nullable1.HasValue == nullable2.HasValue && nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault();
  }

  private void RefreshVoicesAsync(object sender, EventArgs e)
  {
    // The void builder gives the caller nothing to await, and an exception from the machine goes
    // to the current synchronization context rather than back to the event source.
    FormLoadStateMachine stateMachine = new FormLoadStateMachine();
    stateMachine.builder = AsyncVoidMethodBuilder.Create();
    stateMachine.owner = this;
    // State -1 marks the machine as not yet started, so Start runs it from the top on the calling
    // thread until its first incomplete await.
    stateMachine.state = -1;
    stateMachine.builder.Start<FormLoadStateMachine>(ref stateMachine);
  }

  private void SpeakQueuedItems()
  {
    object lockObj = this.channelLock;
    bool lockTaken = false;
    try
    {
      // The lockTaken form of Monitor.Enter guarantees Exit runs only when the lock was really
      // taken, even if an exception interrupts Enter.
      Monitor.Enter(lockObj, ref lockTaken);
      List<Chatter> source = this.catalog.GetAllViewers();
      // channelLock is still held during this call, so any other code that locks it waits until
      // the viewer list has been fully handled.
      this._hBv4aZtNqnhuEQIAS31uHFaizfx(source);
    }
    finally
    {
      if (lockTaken)
        Monitor.Exit(lockObj);
    }
  }

  private void ReleaseResources() => this.botState.Reload();

  private Task InitializeAsync()
  {
    TaskWaitStateMachine stateMachine = new TaskWaitStateMachine();
    stateMachine._A8hxkH4egm8SMSHI9POOXrmFrCA = AsyncTaskMethodBuilder.Create();
    stateMachine.owner = this;
    stateMachine.state = -1;
    stateMachine._A8hxkH4egm8SMSHI9POOXrmFrCA.Start<TaskWaitStateMachine>(ref stateMachine);
    // The returned task completes or faults when the state machine finishes, so callers observe
    // its result through this task.
    return stateMachine._A8hxkH4egm8SMSHI9POOXrmFrCA.Task;
  }

  private Task LoadProfilesAsync()
  {
    BoolTaskStateMachine stateMachine = new BoolTaskStateMachine();
    stateMachine.builder = AsyncTaskMethodBuilder.Create();
    stateMachine.owner = this;
    // In this machine the -1 start state goes into _yjQ1I6oJHDsofCTI7PMD0AF5dUn rather than a
    // field named state.
    stateMachine._yjQ1I6oJHDsofCTI7PMD0AF5dUn = -1;
    stateMachine.builder.Start<BoolTaskStateMachine>(ref stateMachine);
    return stateMachine.builder.Task;
  }

  private Task ConnectAsync()
  {
    _oSERXmOTRyurdK27YhG004849hG stateMachine = new _oSERXmOTRyurdK27YhG004849hG();
    stateMachine._k4dCmdlO1L1G2uqJeVpfZjdgn6O = AsyncTaskMethodBuilder.Create();
    stateMachine._j87axzaIdsXuVuMJrJGhKeYdwYU = this;
    stateMachine._Eksrk4ayu8Z6rfmSF737hzLKDi = -1;
    stateMachine._k4dCmdlO1L1G2uqJeVpfZjdgn6O.Start<_oSERXmOTRyurdK27YhG004849hG>(ref stateMachine);
    return stateMachine._k4dCmdlO1L1G2uqJeVpfZjdgn6O.Task;
  }

  private Task SpeakAsync()
  {
    RefreshAsyncStateMachine stateMachine = new RefreshAsyncStateMachine();
    stateMachine._m51ulYxaGZeTgcb7jVfBRXI6nfn = AsyncTaskMethodBuilder.Create();
    stateMachine._bWZ66WJLb4bZrWeQuwb57AMPtSh = this;
    stateMachine._ZQIPzENQW6gpdeKb7Hjm21IdSxK = -1;
    stateMachine._m51ulYxaGZeTgcb7jVfBRXI6nfn.Start<RefreshAsyncStateMachine>(ref stateMachine);
    return stateMachine._m51ulYxaGZeTgcb7jVfBRXI6nfn.Task;
  }

  private bool IsIgnoredVoice(ModelWrapper model)
  {
    Guid? ignoredVoicesProfile = this.settings.IgnoredVoicesProfile;
    Guid? id = model.Id;
    // Uses the same null rules as IsSameDevice: with no IgnoredVoicesProfile set, only a model
    // whose Id is also null counts as ignored.
    return ignoredVoicesProfile.HasValue == id.HasValue && ignoredVoicesProfile.GetValueOrDefault() == id.GetValueOrDefault();
  }

  /// <summary>
  /// Each wrapper forwards to a single member, so exceptions and side effects are those of the
  /// wrapped member, such as Text or Enabled changes that raise their changed events.
  /// </summary>
  internal static void SetText(Control control, string text) => control.Text = text;

  internal static void SetChecked(CheckBox checkBox, bool value) => checkBox.Checked = value;

  internal static void SetEnabled(Control control, bool value) => control.Enabled = value;

  internal static ListView.SelectedListViewItemCollection GetSelectedItems(ListView listView) => listView.SelectedItems;

  internal static int GetSelectedCount(ListView.SelectedListViewItemCollection items) => items.Count;

  internal static ListViewItem GetItem(ListViewItemSelectionChangedEventArgs e) => e.Item;

  internal static ArgumentException CreateArgumentException(string message) => new ArgumentException(message);

  internal static ListView.ListViewItemCollection GetListItems(ListView listView) => listView.Items;

  internal static IEnumerator GetItemsEnumerator(ListView.ListViewItemCollection items) => items.GetEnumerator();

  internal static object GetCurrent(IEnumerator enumerator) => enumerator.Current;

  /// <summary>
  /// GetItemsEnumerator, MoveNext and GetCurrent give non-generic iteration: MoveNext must return
  /// true before GetCurrent is read.
  /// </summary>
  internal static bool MoveNext(IEnumerator enumerator) => enumerator.MoveNext();

  internal static void DisposeObject(IDisposable disposable) => disposable.Dispose();

  internal static void ClearListItems(ListView.ListViewItemCollection items) => items.Clear();

  internal static void AddListItems(ListView.ListViewItemCollection items, ListViewItem[] newItems) => items.AddRange(newItems);

  internal static void SetSelectedIndex(ListControl control, int index) => control.SelectedIndex = index;

  /// <summary>
  /// The index must be below GetSelectedCount or the collection throws.
  /// </summary>
  internal static ListViewItem GetSelectedItemAt(ListView.SelectedListViewItemCollection items, int index) => items[index];

  /// <summary>
  /// Returns SelectedItem, not SelectedValue, so callers get the list object itself, or null when
  /// nothing is selected.
  /// </summary>
  internal static object GetSelectedValue(ComboBox comboBox) => comboBox.SelectedItem;

  internal static int GetItemIndex(ListViewItem item) => item.Index;

  /// <summary>
  /// Removing an item shifts every later item down one index, so a loop removing by index must run
  /// from the end.
  /// </summary>
  internal static void RemoveListItemAt(ListView.ListViewItemCollection items, int index) => items.RemoveAt(index);

  internal static bool IsChecked(CheckBox checkBox) => checkBox.Checked;

  internal static void SetDataSource(ListControl control, object dataSource) => control.DataSource = dataSource;

  internal static void AddSelectedIndexChanged(ListBox listBox, EventHandler handler) => listBox.SelectedIndexChanged += handler;

  internal static void AddMouseDown(Control control, MouseEventHandler handler) => control.MouseDown += handler;

  internal static void AddClick(Control control, EventHandler handler) => control.Click += handler;

  /// <summary>
  /// True when called off the thread that created the form's handle; such callers should go through
  /// BeginInvokeDelegate.
  /// </summary>
  internal bool RequiresInvoke() => this.InvokeRequired;

  /// <summary>
  /// BeginInvoke posts the delegate to the UI thread and returns at once without waiting for it to
  /// run.
  /// </summary>
  internal static IAsyncResult BeginInvokeDelegate(Control control, Delegate method) => control.BeginInvoke(method);

  internal static CommandLabel GetVoiceDetails(_nR1q6Ub7J8ReT2gsuQDhAolaPIj voice) => voice._bTVUrTe32KpwVraJqmz2c5pHYOq();

  internal static string GetVoiceName(CommandLabel label) => label._90SEyDDEJ4aNN25bUEJawhtNn9u();

  internal static string GetVoiceId(CommandLabel label) => label._1A4COkNXDxXe6eGcldD01xkUeSyA();

  internal static TreeNode CreateTreeNode(string text) => new TreeNode(text);

  internal static int GetSelectedIndex(ListControl control) => control.SelectedIndex;

  internal static ListBox.ObjectCollection GetComboItems(ListBox listBox) => listBox.Items;

  internal static object GetComboItemAt(ListBox.ObjectCollection items, int index) => items[index];

  internal static TreeNodeCollection GetTreeNodes(TreeView treeView) => treeView.Nodes;

  internal static void ClearTreeNodes(TreeNodeCollection nodes) => nodes.Clear();

  /// <summary>
  /// Only placeholders {0} and {1} are filled; a format naming {2} or higher throws
  /// FormatException.
  /// </summary>
  internal static string FormatText(string format, object arg0, object arg1) => string.Format(format, arg0, arg1);

  /// <summary>
  /// Each BeginTreeUpdate needs a matching EndTreeUpdate, or the tree stops repainting.
  /// </summary>
  internal static void BeginTreeUpdate(TreeView treeView) => treeView.BeginUpdate();

  internal static string GetDisplayName(NamedItem item) => item._91q7tRMkMq8A8ycnCzGLzbrFlPg();

  /// <summary>
  /// Returns the index at which the node was added to the collection.
  /// </summary>
  internal static int AddTreeNode(TreeNodeCollection nodes, TreeNode node) => nodes.Add(node);

  internal static void EndTreeUpdate(TreeView treeView) => treeView.EndUpdate();

  internal static MouseButtons GetMouseButton(MouseEventArgs e) => e.Button;

  internal static ContextMenuStrip CreateContextMenu() => new ContextMenuStrip();

  internal static Point GetMouseLocation(MouseEventArgs e) => e.Location;

  /// <summary>
  /// Returns ListBox.NoMatches, which is -1, when the point is below the last item.
  /// </summary>
  internal static int GetIndexFromPoint(ListBox listBox, Point point) => listBox.IndexFromPoint(point);

  internal static ToolStripItemCollection GetToolItems(ToolStrip toolStrip) => toolStrip.Items;

  internal static int AddToolItem(ToolStripItemCollection items, ToolStripItem item) => items.Add(item);

  internal static ToolStripSeparator CreateToolSeparator() => new ToolStripSeparator();

  internal static ToolStripMenuItem CreateToolMenuItem(string text) => new ToolStripMenuItem(text);

  internal static List<_nR1q6Ub7J8ReT2gsuQDhAolaPIj> GetVoiceEntries() => ModelRegistry._aNlSluEmkflLxOiVfZPwTgubp6B();

  internal static ToolStripItemCollection GetDropDownItems(ToolStripDropDownItem item) => item.DropDownItems;

  /// <summary>
  /// The position is taken relative to the given control's client area, not the screen.
  /// </summary>
  internal static void ShowDropDown(ToolStripDropDown dropDown, Control control, Point position) => dropDown.Show(control, position);

  internal static int GetControlHeight(Control control) => control.Height;

  internal static Type GetTypeFromHandle(RuntimeTypeHandle handle) => Type.GetTypeFromHandle(handle);

  /// <summary>
  /// Throws ArgumentException when the type is not an enum; for an enum it returns every declared
  /// value.
  /// </summary>
  internal static Array GetEnumValues(Type enumType) => Enum.GetValues(enumType);

  internal static void AddTreeNodes(TreeNodeCollection nodes, TreeNode[] newNodes) => nodes.AddRange(newNodes);

  internal static void AddKeyDown(Control control, KeyEventHandler handler) => control.KeyDown += handler;

  internal static void AddDropDown(ComboBox comboBox, EventHandler handler) => comboBox.DropDown += handler;

  internal static void AddSelectionChangeCommitted(ComboBox comboBox, EventHandler handler) => comboBox.SelectionChangeCommitted += handler;

  internal static ControlBindingsCollection GetDataBindings(Control control) => control.DataBindings;

  internal static Binding AddDataBinding(
  ControlBindingsCollection bindings,
  string propertyName,
  object dataSource,
  string dataMember,
  bool formattingEnabled,
  DataSourceUpdateMode updateMode)
  {
    // With OnPropertyChanged as updateMode, the data source is written on each change of the
    // property instead of on validation.
    return bindings.Add(propertyName, dataSource, dataMember, formattingEnabled, updateMode);
  }

  internal static void AddKeyUp(Control control, KeyEventHandler handler) => control.KeyUp += handler;

  internal static void AddAfterSelect(TreeView treeView, TreeViewEventHandler handler) => treeView.AfterSelect += handler;

  internal static TreeNode GetTreeNode(TreeViewEventArgs e) => e.Node;

  internal static string GetText(Control control) => control.Text;

  /// <summary>
  /// Treats null and empty the same, so text of only spaces counts as not empty.
  /// </summary>
  internal static bool IsNullOrEmptyText(string text) => string.IsNullOrEmpty(text);

  internal static bool IsEnabled(Control control) => control.Enabled;

  internal static TreeNode GetSelectedNode(TreeView treeView) => treeView.SelectedNode;

  internal static ListViewItem AddListItem(
  ListView.ListViewItemCollection items,
  ListViewItem item)
  {
    return items.Add(item);
  }

  internal static void ClearSelectedItems(ListView.SelectedListViewItemCollection items) => items.Clear();

  internal static Keys GetKeyCode(KeyEventArgs e) => e.KeyCode;

  internal static int GetListItemCount(ListView.ListViewItemCollection items) => items.Count;

  /// <summary>
  /// Index runs from 0 to GetListItemCount minus one; anything else throws
  /// ArgumentOutOfRangeException.
  /// </summary>
  internal static ListViewItem GetListItemAt(ListView.ListViewItemCollection items, int index) => items[index];
}
