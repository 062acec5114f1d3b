/*
 * Drives a WinForms window's event wiring. Three countdown timers each lower a counter, show it in
 * a button caption and tear themselves down at zero. Click and item events are passed to the UI
 * thread through Invoke. Async-void handlers start their state machines, and the window also
 * handles instance-name editing and a filtered, sorted table of chat users bound to a list. The
 * flags isStopping, retryActive and pollActive are shared state: a tick handler does nothing
 * unless its flag is set, and its Detach method clears the flag and disposes the timer, so a new
 * timer must be created to count again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public partial class MainForm2 : System.Windows.Forms.Form {
    /// <summary>
    /// Each tick lowers voiceIndex by one and writes it into playButton's caption; starting at 3,
    /// the ticks show 2, 1, 0, and the tick that shows 0 detaches the timer.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void OnCountdownTick(object sender, System.EventArgs e) {
        // Ticks that arrive after DetachCountdownHandler has cleared isStopping are ignored, so
        // the counter is not lowered past the stop.
        if (!isStopping) {
            return;
        }
        voiceIndex--;
        playButton.Text = string.Format(Module.s<string>(-1253631963), voiceIndex);
        // Uses > 0 rather than == 0, so a counter already at or below zero also detaches on its
        // next tick instead of counting on into negatives.
        if (voiceIndex > 0) {
            return;
        }
        DetachCountdownHandler();
    }
    /// <summary>
    /// Invoke runs RefreshItems on the UI thread and blocks the caller until it returns, whichever
    /// thread raised the event.
    /// </summary>
    private void HandleRefreshClick(object sender, System.EventArgs e) {
        Invoke(new System.Action(RefreshItems));
    }
    private void HandleCancelClick(object sender, System.EventArgs e) {
        Invoke(new System.Action(CancelItems));
    }
    /// <summary>
    /// A fresh SelectionState holds the form and this event's arguments, so each selection runs its
    /// status sequence on its own data and not on shared fields.
    /// </summary>
    private void HandleItemSelected(object sender, PageLoader.ItemEventArgs e) {
        MainForm2.SelectionState state = new MainForm2.SelectionState();
        state.Owner = this;
        state.Model = e;
        Invoke(new System.Action(state.RunStatusSequence));
    }
    /// <summary>
    /// Same countdown pattern as OnCountdownTick, driven by retryActive and retryCount and shown on
    /// disconnectButton2.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void OnRetryTick(object sender, System.EventArgs e) {
        if (!retryActive) {
            return;
        }
        retryCount--;
        disconnectButton2.Text = string.Format(Module.t<string>(1416416850), retryCount);
        if (retryCount > 0) {
            return;
        }
        DetachRetryHandler();
    }
    private void HandleAddClick(object sender, System.EventArgs e) {
        Invoke(new System.Action(AddItems));
    }
    private void HandleEditClick(object sender, System.EventArgs e) {
        Invoke(new System.Action(EditItems));
    }
    private void HandleRowActivated(object sender, PageLoader.ItemEventArgs e) {
        MainForm2.RowActivationState state = new MainForm2.RowActivationState();
        state.Model = e;
        state.Owner = this;
        Invoke(new System.Action(state.RunSecondaryStatusSequence));
    }
    /// <summary>
    /// Same countdown pattern, driven by pollActive and selectedVolume and shown on connectButton.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void OnPollTick(object sender, System.EventArgs e) {
        if (!pollActive) {
            return;
        }
        selectedVolume--;
        connectButton.Text = string.Format(Module.q<string>(-1777636613), selectedVolume);
        if (selectedVolume > 0) {
            return;
        }
        DetachPollHandler();
    }
    /// <summary>
    /// Unsubscribes before Stop and Dispose so no further tick reaches the handler. Nulling the
    /// field makes repeated calls no-ops, and the flag is cleared even when there was no timer.
    /// </summary>
    private void DetachCountdownHandler() {
        if (speechTimer != null) {
            speechTimer.Tick -= new System.EventHandler(OnCountdownTick);
            speechTimer.Stop();
            speechTimer.Dispose();
            speechTimer = null;
        }
        isStopping = false;
    }
    private void DetachRetryHandler() {
        if (retryTimer != null) {
            retryTimer.Tick -= new System.EventHandler(OnRetryTick);
            retryTimer.Stop();
            retryTimer.Dispose();
            retryTimer = null;
        }
        retryActive = false;
    }
    private void DetachPollHandler() {
        if (pollTimer != null) {
            pollTimer.Tick -= new System.EventHandler(OnPollTick);
            pollTimer.Stop();
            pollTimer.Dispose();
            pollTimer = null;
        }
        pollActive = false;
    }
    /// <summary>
    /// Starts an async-void state machine: State -1 marks it as not yet begun, and Builder.Start
    /// runs it synchronously up to its first incomplete await. An exception thrown by it goes to
    /// the synchronization context, not to this caller.
    /// </summary>
    [System.Runtime.CompilerServices.AsyncStateMachine(typeof(MainForm2.LoadImageStateMachine))]
    private void OnLoadRequested(object sender, System.EventArgs e) {
        MainForm2.LoadImageStateMachine stateMachine = default;
        stateMachine.Builder = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
        stateMachine.Form = this;
        stateMachine.State = -1;
        stateMachine.Builder.Start(ref stateMachine);
    }
    /// <summary>
    /// Starts connectionClient only when it is not already running, so repeated events don't call
    /// Start twice.
    /// </summary>
    private void OnClosingCheck(object sender, System.EventArgs e) {
        if (connectionClient.IsRunning) {
            return;
        }
        connectionClient.Start();
    }
    [System.Runtime.CompilerServices.AsyncStateMachine(typeof(MainForm2.EnableAndSetTextMachine))]
    private void OnRefreshRequested(object sender, System.EventArgs e) {
        MainForm2.EnableAndSetTextMachine stateMachine = default;
        stateMachine.Builder = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
        stateMachine.Form = this;
        stateMachine.State = -1;
        stateMachine.Builder.Start(ref stateMachine);
    }
    [System.Runtime.CompilerServices.AsyncStateMachine(typeof(MainForm2.SaveStateMachine))]
    private void OnSaveRequested(object sender, System.EventArgs e) {
        MainForm2.SaveStateMachine stateMachine = default;
        stateMachine.Builder = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
        stateMachine.Form = this;
        stateMachine.State = -1;
        stateMachine.Builder.Start(ref stateMachine);
    }
    [System.Runtime.CompilerServices.AsyncStateMachine(typeof(MainForm2.DeleteStateMachine))]
    private void OnDeleteRequested(object sender, System.EventArgs e) {
        MainForm2.DeleteStateMachine stateMachine = default;
        stateMachine.Builder = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
        stateMachine.Form = this;
        stateMachine.State = -1;
        stateMachine.Builder.Start(ref stateMachine);
    }
    /// <summary>
    /// The selection is cleared after the add so no earlier row stays highlighted next to the new
    /// item.
    /// </summary>
    private void AddListItem(System.Windows.Forms.ListViewItem item, bool scroll = true) {
        eventList.Items.Add(item);
        eventList.SelectedItems.Clear();
    }
    /// <summary>
    /// Shows the stored id and name with saving disabled until an edit makes the name valid and
    /// different, then wires the three controls.
    /// </summary>
    private void BindInstanceSettings() {
        instanceIdBox.Text = settings.InstanceId.ToString();
        instanceNameBox.Text = settings.InstanceName;
        saveNameButton.Enabled = false;
        copyIdButton.Click += new System.EventHandler(OnNameEditRequested);
        instanceNameBox.TextChanged += new System.EventHandler(UpdateSaveEnabled);
        saveNameButton.Click += new System.EventHandler(ApplyNameChange);
    }
    /// <summary>
    /// Enabled only when the text differs from the stored name and is not blank: stored "Bot" with
    /// text "Bot" disables it, "   " disables it, "Bot2" enables it.
    /// </summary>
    private void UpdateSaveEnabled(object sender, System.EventArgs e) {
        bool unchanged = instanceNameBox.Text == settings.InstanceName;
        bool empty = string.IsNullOrWhiteSpace(instanceNameBox.Text);
        saveNameButton.Enabled = !unchanged && !empty;
    }
    /// <summary>
    /// After saving, the stored name equals the box text, so the button stays disabled until the
    /// next edit changes it.
    /// </summary>
    private void ApplyNameChange(object sender, System.EventArgs e) {
        settings.InstanceName = instanceNameBox.Text;
        settings.Save();
        saveNameButton.Enabled = false;
    }
    [System.Runtime.CompilerServices.AsyncStateMachine(typeof(MainForm2.CopyInstanceIdAsync))]
    private void OnNameEditRequested(object sender, System.EventArgs e) {
        MainForm2.CopyInstanceIdAsync stateMachine = default;
        stateMachine.Builder = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
        stateMachine.Owner = this;
        stateMachine.State = -1;
        stateMachine.Builder.Start(ref stateMachine);
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void InitializeControls() {
        voiceFilterBox.TextChanged += new System.EventHandler(ApplyVoiceFilter);
        regularCheck.Click += new System.EventHandler(OnRegularToggled);
        ignoredCheck.Click += new System.EventHandler(OnIgnoredToggled);
        forcedCheck.Click += new System.EventHandler(OnForcedToggled);
        voiceCombo.SelectedIndexChanged += new System.EventHandler(OnVoiceChanged2);
        voiceCombo.KeyDown += new System.Windows.Forms.KeyEventHandler(OnVoiceComboKeyDown);
        voiceCombo.TextChanged += new System.EventHandler(OnVoiceComboTextChanged);
        viewerList.MouseDown += new System.Windows.Forms.MouseEventHandler(OnVoiceListMouseDown);
        FillVoiceCombo(voiceCombo);
        pastVoicesList.MouseDown += new System.Windows.Forms.MouseEventHandler(OnPastVoicesMouseDown);
        pastVoicesList.SelectedIndexChanged += new System.EventHandler(OnRefreshTimerTick);
        renameItem.Click += new System.EventHandler(RestoreAssignment);
        deleteItem.Click += new System.EventHandler(AssignSelectedVoice);
        voiceTable = new System.Data.DataTable(Module.s<string>(-1960515167));
        voiceTable.Columns.Add(Module.r<string>(630722977), typeof(string));
        voiceTable.Columns.Add(Module.p<string>(-1028290258), typeof(System.DateTime));
        voiceTable.Columns.Add(Module.r<string>(-2052129850), typeof(bool));
        voiceTable.Columns.Add(Module.r<string>(1282777083), typeof(ChatUser));
        voiceTable.Columns.Add(Module.q<string>(-1655116554), typeof(int));
        // DefaultView is the table's own view, so the row filter and sort set here apply to the
        // bound list and to anything else reading this view.
        filterView = voiceTable.DefaultView;
        filterView.RowFilter = Module.t<string>(-1157977780);
        filterView.Sort = Module.p<string>(970394246);
        catalog.UserUpdated += new System.EventHandler<ChatUser>(OnRecordChanged);
        catalog.UsersLoaded += new System.EventHandler<System.Collections.Generic.IList<ChatUser>>(OnUsersLoaded);
        filterView.ListChanged += new System.ComponentModel.ListChangedEventHandler(OnViewerListChanged);
        // DisplayMember is set before DataSource, so the list shows the named column from the
        // moment the data arrives.
        pastVoicesList.DisplayMember = Module.r<string>(630722977);
        pastVoicesList.DataSource = filterView;
        catalog.Load();
    }
    /// <summary>
    /// Each catalog update gets its own RecordChangeState holding the user, and Invoke runs its
    /// action on the UI thread, blocking the raising thread until it completes.
    /// </summary>
    private void OnRecordChanged(object sender, ChatUser user) {
        MainForm2.RecordChangeState state = new MainForm2.RecordChangeState();
        state.Owner = this;
        state.Node = user;
        Invoke(new System.Action(state.RunLockedAction));
    }
}
