/*
 * Keeps the main window's controls and settings in step with user input and connection state.
 * Checkbox and combo-box handlers copy the control's current value into the shared settings
 * object, and the log-level handler also moves the two logger level switches. Parameterless state
 * methods each put one connect, start or reconnect button into a given state by setting its text
 * and enabled flag, often with a log entry. The reconnect-enabling methods first stop their
 * countdown. The static wrappers at the end each read or write a single WinForms property,
 * collection or event so other code can reach controls through them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Serilog.Events;

public partial class MainForm : Form
{
    /// <summary>
    /// Runs once before any MainForm use, setting the shared highlight colour and the random source
    /// used by all instances.
    /// </summary>
    static MainForm()
    {
        activeColor = Color.FromArgb(232, 232, 232);
        DateTime now = DateTime.UtcNow;
        // The seed is only the millisecond part of the current UTC time, so it lies in 0 to 999;
        // at 12:00:00.437 the seed is 437.
        random = CreateRandom(now.Millisecond);
    }

    private void OnSpeakCheckChanged(object value, EventArgs eventArgs)
    {
        // Reads enableCheck rather than the sender argument, so this handler gives the right
        // result only when wired to that box.
        settings.events.Speak = IsChecked(enableCheck);
    }

    private void OnEnabledCheckChanged(object value, EventArgs eventArgs)
    {
        settings.Enabled = IsChecked(activeCheckBox);
    }

    private void OnStickyCheckChanged(object value, EventArgs eventArgs)
    {
        settings.StickyRandomVoice = IsChecked(stickyCheckBox);
    }

    /// <summary>
    /// After a failed connect, logs and shows an error-icon message box, then leaves the connect
    /// button clickable so the user can retry; the log-out button is not touched.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ShowConnectError()
    {
        Log(Module.p<string>(-2060548710), Module.s<string>(-1969454826), null);
        ShowMessageBox(Module.r<string>(-929684922), Module.t<string>(1486974197), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        SetText(streamElementsConnectButton, Module.s<string>(-906912071));
        SetEnabled(streamElementsConnectButton, true);
    }

    /// <summary>
    /// While connecting, the connect button stays enabled but log-out is disabled, since there is
    /// no session to end yet.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ShowConnectingState()
    {
        Log(Module.p<string>(-2060548710), Module.s<string>(1584049825), null);
        SetText(streamElementsConnectButton, Module.t<string>(1022828569));
        SetEnabled(streamElementsConnectButton, true);
        SetEnabled(streamElementsLogOutButton, false);
    }

    /// <summary>
    /// Produces the same button text key and enabled pair as ShowResumedState; the two differ only
    /// in the log message.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ShowReadyState()
    {
        Log(Module.s<string>(97130654), Module.r<string>(1472471248), null);
        SetText(streamElementsConnectButton, Module.q<string>(520219123));
        SetEnabled(streamElementsConnectButton, true);
        SetEnabled(streamElementsLogOutButton, true);
    }

    /// <summary>
    /// After stopping, only log-out is disabled; the connect button is re-enabled so a new
    /// connection can be started.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ShowStoppedState()
    {
        Log(Module.s<string>(97130654), Module.s<string>(1401111632), null);
        SetText(streamElementsConnectButton, Module.t<string>(1023368648));
        SetEnabled(streamElementsConnectButton, true);
        SetEnabled(streamElementsLogOutButton, false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ShowResumedState()
    {
        Log(Module.s<string>(97130654), Module.p<string>(-1557670549), null);
        SetText(streamElementsConnectButton, Module.q<string>(520219123));
        SetEnabled(streamElementsConnectButton, true);
        SetEnabled(streamElementsLogOutButton, true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ShowSessionStartedState()
    {
        Log(Module.s<string>(97130654), Module.q<string>(-1495313393), null);
        SetText(streamElementsConnectButton, Module.r<string>(1489051975));
        SetEnabled(streamElementsConnectButton, true);
        SetEnabled(streamElementsLogOutButton, true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void EnableCloudLoginButton()
    {
        SetText(cloudLoginButton, Module.r<string>(-1893975336));
        SetEnabled(cloudLoginButton, true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void EnableStartButton()
    {
        Log(Module.t<string>(295285545), Module.p<string>(-430720826), null);
        SetText(startButton, Module.q<string>(-1922803841));
        SetEnabled(startButton, true);
    }

    /// <summary>
    /// Disables the start button with its own text so a second start cannot be issued while one is
    /// in progress.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DisableStartButton()
    {
        Log(Module.p<string>(-845208969), Module.s<string>(1282389461), null);
        SetText(startButton, Module.s<string>(-832986176));
        SetEnabled(startButton, false);
    }

    /// <summary>
    /// Besides re-enabling start, makes the Streamlabs token box editable again so the token can be
    /// changed before the next attempt.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void EnableStartButtonAndUnlockTokenBox()
    {
        Log(Module.q<string>(-242167885), Module.q<string>(-1642697344), null);
        SetText(startButton, Module.p<string>(-369904296));
        SetEnabled(startButton, true);
        SetTextBoxReadOnly(streamlabsTokenTextBox, false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void EnableTwitchConnectButton()
    {
        SetText(twitchConnectButton, Module.s<string>(700451382));
        SetEnabled(twitchConnectButton, true);
    }

    /// <summary>
    /// Stops the countdown, clears the running flag, and releases the countdown timer so the button
    /// is left in a plain clickable state.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void EnablePubSubReconnectButton()
    {
        Log(Module.p<string>(1973815686), Module.q<string>(1018700841), null);
        StopPubSubCountdown();
        SetText(pubSubReconnectButton, Module.t<string>(-1181323085));
        SetEnabled(pubSubReconnectButton, true);
        pubSubCountdownRunning = false;

        // The null check and nulling of the field make a repeated call harmless: the second call
        // finds no timer and skips stop and dispose.
        if (pubSubCountdownTimer != null)
        {
            StopTimer(pubSubCountdownTimer);
            DisposeComponent(pubSubCountdownTimer);
            pubSubCountdownTimer = null;
        }
    }

    /// <summary>
    /// Clears the countdown flag but leaves any existing countdown timer in place; only
    /// EnablePubSubReconnectButton stops and disposes it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DisablePubSubReconnectButton()
    {
        pubSubCountdownRunning = false;
        SetText(pubSubReconnectButton, Module.s<string>(1475037527));
        SetEnabled(pubSubReconnectButton, false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void EnableEventSubReconnectButton()
    {
        // Unlike the PubSub variant, this touches no timer field directly; all countdown teardown
        // is left to StopEventSubCountdown.
        Log(Module.q<string>(1676909134), Module.p<string>(692541061), null);
        StopEventSubCountdown();
        SetText(eventSubReconnectButton, Module.q<string>(-915037583));
        SetEnabled(eventSubReconnectButton, true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DisableEventSubReconnectButton()
    {
        SetText(eventSubReconnectButton, Module.t<string>(-832673785));
        SetEnabled(eventSubReconnectButton, false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void EnableChatReconnectButton()
    {
        Log(Module.t<string>(-984355406), Module.s<string>(605142838), null);
        StopChatCountdown();
        // Uses the same text key as the PubSub reconnect button, so both buttons show the same
        // label when enabled.
        SetText(chatReconnectButton, Module.t<string>(-1181323085));
        SetEnabled(chatReconnectButton, true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DisableChatReconnectButton()
    {
        SetText(chatReconnectButton, Module.r<string>(-447974423));
        SetEnabled(chatReconnectButton, false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnLogLevelChanged(object value, EventArgs eventArgs)
    {
        // The cast unboxes the selected item, so the combo box must hold LogEventLevel values;
        // another type throws InvalidCastException and no selection throws NullReferenceException.
        LogEventLevel level = (LogEventLevel)GetSelectedItem(logLevelComboBox);
        Serilog.Log.Information<LogEventLevel>(Module.p<string>(1066961690), level);
        SetLoggerMinimumLevel(Program.ConsoleLevelSwitch, level);
        // The file sink never goes below Debug: choosing Verbose gives console Verbose and file
        // Debug, while choosing Warning gives Warning for both.
        SetLoggerMinimumLevel(Program.FileLevelSwitch, level == LogEventLevel.Verbose ? LogEventLevel.Debug : level);
        // Stores the level as chosen, Verbose included, not the capped file level.
        settings.LogLevel = level;
    }

    private bool IsSameDevice(NamedItem device)
    {
        Guid? id = GetDeviceId(device);
        Guid? deviceGuid = settings.textToSpeech.DeviceGuid;
        // Nullable equality: a device with no id matches when the settings also hold no device,
        // because null equals null here.
        return id == deviceGuid;
    }

    private void ShowAllViewers()
    {
        // Holding pendingSelection while listing makes other code that locks the same object wait
        // until every viewer has been shown.
        lock (pendingSelection)
        {
            foreach (Viewer viewer in Catalog.GetAllViewers())
            {
                ShowViewerDetails(viewer);
            }
        }
    }

    private void ConnectStreamlabsAtStart()
    {
        // Invokes the same handler a click on the start button would, with that button as sender
        // and empty event data; the call is not awaited here.
        OnStreamlabsConnectClickAsync(startButton, EventArgs.Empty);
    }

    private void ConnectStreamElementsAtStart()
    {
        OnStreamElementsConnectClickAsync(streamElementsConnectButton, EventArgs.Empty);
    }

    private bool IsIgnoredVoice(AudioDeviceLocalViewModel voice)
    {
        Guid? profileId = settings.IgnoredVoicesProfile;
        Guid? voiceId = voice.Id;
        // Same nullable comparison as IsSameDevice: when both the profile setting and the voice id
        // are null, the voice counts as ignored.
        return profileId == voiceId;
    }

    internal static void SetText(Control formBeingDesigned, string value)
    {
        formBeingDesigned.Text = value;
    }

    internal static void SetChecked(CheckBox checkBoxBeingDesigned, bool value)
    {
        checkBoxBeingDesigned.Checked = value;
    }

    internal static void SetEnabled(Control controlBeingDesigned, bool value)
    {
        controlBeingDesigned.Enabled = value;
    }

    internal static ListView.SelectedListViewItemCollection GetSelectedItems(ListView listViewBeingDesigned)
    {
        return listViewBeingDesigned.SelectedItems;
    }

    internal static int GetSelectedCount(ListView.SelectedListViewItemCollection collection)
    {
        return collection.Count;
    }

    internal static ListViewItem GetItem(ListViewItemSelectionChangedEventArgs eventArguments)
    {
        return eventArguments.Item;
    }

    internal static ArgumentException CreateArgumentException(string message)
    {
        return new ArgumentException(message);
    }

    internal static ListView.ListViewItemCollection GetItems(ListView listViewBeingDesigned)
    {
        return listViewBeingDesigned.Items;
    }

    /// <summary>
    /// The enumerator starts before the first item, so MoveNext must return true before GetCurrent
    /// is read.
    /// </summary>
    internal static System.Collections.IEnumerator GetItemsEnumerator(ListView.ListViewItemCollection collection)
    {
        return collection.GetEnumerator();
    }

    internal static object GetCurrent(System.Collections.IEnumerator enumerator)
    {
        return enumerator.Current;
    }

    internal static bool MoveNext(System.Collections.IEnumerator enumerator)
    {
        return enumerator.MoveNext();
    }

    /// <summary>
    /// Used to release enumerators or other disposables obtained through these wrappers once
    /// iteration ends.
    /// </summary>
    internal static void DisposeObject(IDisposable disposable)
    {
        disposable.Dispose();
    }

    internal static void ClearItems(ListView.ListViewItemCollection collection)
    {
        collection.Clear();
    }

    internal static void AddItemRange(ListView.ListViewItemCollection collection, ListViewItem[] values)
    {
        collection.AddRange(values);
    }

    /// <summary>
    /// Setting -1 clears the selection; assignments made here do not raise
    /// SelectionChangeCommitted, which fires only for user changes.
    /// </summary>
    internal static void SetSelectedIndex(ListControl listBeingDesigned, int value)
    {
        listBeingDesigned.SelectedIndex = value;
    }

    internal static ListViewItem GetSelectedItemAt(ListView.SelectedListViewItemCollection selectedItems, int index)
    {
        return selectedItems[index];
    }

    internal static object GetSelectedItem(ComboBox comboBoxBeingDesigned)
    {
        return comboBoxBeingDesigned.SelectedItem;
    }

    internal static int GetIndex(ListViewItem itemBeingDesigned)
    {
        return itemBeingDesigned.Index;
    }

    /// <summary>
    /// Removing an item shifts every later item down one index, so callers removing several items
    /// by index must go from highest to lowest.
    /// </summary>
    internal static void RemoveItemAt(ListView.ListViewItemCollection collection, int index)
    {
        collection.RemoveAt(index);
    }

    internal static bool IsChecked(CheckBox checkBoxBeingDesigned)
    {
        return checkBoxBeingDesigned.Checked;
    }

    internal static void AddClickHandler(Control componentBeingDesigned, EventHandler value)
    {
        componentBeingDesigned.Click += value;
    }

    internal static Type GetTypeFromHandle(RuntimeTypeHandle runtimeTypeHandle)
    {
        return Type.GetTypeFromHandle(runtimeTypeHandle);
    }

    internal static Array GetEnumValues(Type enumerationType)
    {
        return Enum.GetValues(enumerationType);
    }

    internal static TreeNodeCollection GetNodes(TreeView treeViewBeingDesigned)
    {
        return treeViewBeingDesigned.Nodes;
    }

    internal static void AddNodeRange(TreeNodeCollection collection, TreeNode[] values)
    {
        collection.AddRange(values);
    }

    internal static void AddKeyDownHandler(Control controlBeingDesigned, KeyEventHandler value)
    {
        controlBeingDesigned.KeyDown += value;
    }

    internal static void AddDropDownHandler(ComboBox componentBeingDesigned, EventHandler value)
    {
        componentBeingDesigned.DropDown += value;
    }

    /// <summary>
    /// Hooks SelectionChangeCommitted rather than SelectedIndexChanged, so the handler runs only
    /// when the user commits a choice, not when code sets SelectedIndex.
    /// </summary>
    internal static void AddSelectionChangedHandler(ComboBox componentBeingDesigned, EventHandler value)
    {
        componentBeingDesigned.SelectionChangeCommitted += value;
    }

    internal static ControlBindingsCollection GetDataBindings(Control controlBeingDesigned)
    {
        return controlBeingDesigned.DataBindings;
    }

    /// <summary>
    /// Returns the created Binding so the caller can adjust formatting or parsing; updateMode
    /// controls when control edits are written back to the data source.
    /// </summary>
    internal static Binding AddBinding(ControlBindingsCollection bindingsCollection, string propertyName, object dataSource, string dataMember, bool formattingEnabled, DataSourceUpdateMode updateMode)
    {
        return bindingsCollection.Add(propertyName, dataSource, dataMember, formattingEnabled, updateMode);
    }

    internal static void AddKeyUpHandler(Control controlBeingDesigned, KeyEventHandler value)
    {
        controlBeingDesigned.KeyUp += value;
    }

    internal static void AddAfterSelectHandler(TreeView componentBeingDesigned, TreeViewEventHandler value)
    {
        componentBeingDesigned.AfterSelect += value;
    }
}
