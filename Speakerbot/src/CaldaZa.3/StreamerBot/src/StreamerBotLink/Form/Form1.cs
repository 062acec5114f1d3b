/*
 * Wires a connection object's lifecycle events to form controls, keeps two Streamlabs auto-connect
 * and auto-reconnect settings in step with checkboxes, and fills a maskable text box from a stored
 * voice channel value. The connection handlers move themselves onto the UI thread through Invoke,
 * then set one shared button's text and enabled state. Several handlers start async state machines
 * through AsyncVoidMethodBuilder, which behave like async void methods. InitializeLayout
 * separately hooks the activation helper's events and its buttons.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public partial class MainForm : Form
{
    private void StartDeferredLoad(object sender, ConnectionStateEventArgs e)
    {
        // Packs the form and event args into a PictureLoader so LoadPicture can run on the UI
        // thread; Invoke blocks the raising thread until it finishes.
        var loader = new PictureLoader();
        loader.Owner = this;
        loader.Args = e;
        Invoke(new Action(loader.LoadPicture));
    }

    private void OnFormShownAsync(object sender, EventArgs e)
    {
        var machine = default(LoadStatusStateMachine);
        machine.Builder = AsyncVoidMethodBuilder.Create();
        machine.Owner = this;
        // State -1 with Builder.Start runs the machine's first step synchronously on this thread,
        // up to its first incomplete await.
        machine.State = -1;
        machine.Builder.Start(ref machine);
    }

    private void ReconnectIfNeeded(object sender, EventArgs e)
    {
        // Disconnects only an unauthenticated session; an authenticated one is left untouched.
        if (!_EBfHsdI1dXOrld3EpxW1hAnb4Ki.IsAuthenticated)
        {
            _EBfHsdI1dXOrld3EpxW1hAnb4Ki.Disconnect();
        }
    }

    public void SubscribeEvents()
    {
        connection.Connected += OnConnectRequested;
        connection.Disconnected += OnDisconnected;
        connection.ErrorOccurred += OnConnecting;
        connection.Closed += OnSessionError;
        connection.LogEntryAdded += OnLogMessage;

        // Checkbox values are loaded before their CheckedChanged handlers are attached below, so
        // this initial fill does not write back to settings.
        autoConnectCheckBox.Checked = settings.Streamlabs.AutoConnect;
        autoReconnectCheckBox2.Checked = settings.Streamlabs.AutoReconnect;

        Channel2 channel;
        // The box is filled only when the channel exists and has a non-empty value; otherwise it
        // keeps its current text.
        if (connectionService.TryGetVoice(KnownGuids.TertiaryGuid, out channel) && !string.IsNullOrEmpty(channel.Value))
        {
            passwordTextBox.Text = channel.Value;
        }

        // Attached after the initial fill so loading the stored value does not start
        // ApplyTextStateMachine.
        passwordTextBox.TextChanged += OnPasswordTextChanged;
        _D1aGiAFZ0uZqORgitb76BhahBoi.Click += OnHelpRequestedAsync;
        autoConnectCheckBox.CheckedChanged += OnAutoConnectChanged;
        autoReconnectCheckBox2.CheckedChanged += OnAutoReconnectChanged;
        toggleButton.Click += OnToggleClick;
    }

    public void UnsubscribeEvents()
    {
        connection.Connected -= OnConnectRequested;
        connection.Disconnected -= OnDisconnected;
        connection.Closed -= OnSessionError;
    }

    private void OnToggleClick(object sender, EventArgs e)
    {
        // PasswordChar 0 shows text plainly, so each click flips between masked with '●' and
        // unmasked.
        passwordTextBox.PasswordChar = passwordTextBox.PasswordChar == 0 ? '●' : '\0';
        toggleButton.Text = string.Equals(toggleButton.Text, "", StringComparison.OrdinalIgnoreCase) ? "" : "";
    }

    private void OnPasswordTextChanged(object sender, EventArgs e)
    {
        var machine = default(ApplyTextStateMachine);
        machine.builder = AsyncVoidMethodBuilder.Create();
        machine.form = this;
        // The sender is kept on the machine so it can use it after resuming from an await.
        machine.senderObject = sender;
        machine.state = -1;
        machine.builder.Start(ref machine);
    }

    private void OnConnectRequested(object sender, EventArgs e)
    {
        var deferred = new DeferredClickEvent();
        deferred.Owner = this;
        deferred.Sender = sender;
        deferred.Args = e;
        // When raised off the UI thread, the same handler body runs again through RunDeferred on
        // the UI thread, and this call returns without touching controls.
        if (InvokeRequired)
        {
            Invoke(new Action(deferred.RunDeferred));
            return;
        }

        LogMessage("", "", null);
        _D1aGiAFZ0uZqORgitb76BhahBoi.Text = "";
        // A connect leaves the button enabled; a disconnect below disables it.
        _D1aGiAFZ0uZqORgitb76BhahBoi.Enabled = true;
    }

    private void OnDisconnected(object sender, EventArgs e)
    {
        var deferred = new DeferredFormEvent();
        deferred.Owner = this;
        deferred.Sender = sender;
        deferred.Args = e;
        if (InvokeRequired)
        {
            Invoke(new Action(deferred.RunDeferred));
            return;
        }

        LogMessage("", "", null);
        _D1aGiAFZ0uZqORgitb76BhahBoi.Text = "";
        _D1aGiAFZ0uZqORgitb76BhahBoi.Enabled = false;
    }

    private void OnConnecting(object sender, EventArgs e)
    {
        var deferred = new DeferredStartEvent();
        deferred.Owner = this;
        deferred.Sender = sender;
        deferred.Args = e;
        if (InvokeRequired)
        {
            Invoke(new Action(deferred.RunDeferred));
            return;
        }

        // MessageBox.Show is modal, so the button and text box updates below wait until the box is
        // dismissed.
        MessageBox.Show("");
        _D1aGiAFZ0uZqORgitb76BhahBoi.Text = "";
        _D1aGiAFZ0uZqORgitb76BhahBoi.Enabled = true;
        // Unlocking the text box lets the value be edited again after a failure.
        passwordTextBox.ReadOnly = false;
    }

    private void OnSessionError(object sender, EventArgs e)
    {
        var deferred = new DeferredShownEvent();
        deferred.Owner = this;
        deferred.Sender = sender;
        deferred.Args = e;
        if (InvokeRequired)
        {
            Invoke(new Action(deferred.RunDeferred));
            return;
        }

        LogMessage("", "", null);
        _D1aGiAFZ0uZqORgitb76BhahBoi.Text = "";
        _D1aGiAFZ0uZqORgitb76BhahBoi.Enabled = true;
        passwordTextBox.ReadOnly = false;
    }

    private void OnAutoConnectChanged(object sender, EventArgs e)
    {
        // The cast assumes the sender is a CheckBox and throws InvalidCastException for anything
        // else.
        settings.Streamlabs.AutoConnect = ((CheckBox)sender).Checked;
    }

    private void OnAutoReconnectChanged(object sender, EventArgs e)
    {
        settings.Streamlabs.AutoReconnect = ((CheckBox)sender).Checked;
        // Turning reconnect off also stops attempts already under way; turning it on does not
        // start one.
        if (!settings.Streamlabs.AutoReconnect)
        {
            connection.StopReconnecting();
        }
    }

    private void OnHelpRequestedAsync(object sender, EventArgs e)
    {
        var machine = default(SaveStateMachine);
        machine.builder = AsyncVoidMethodBuilder.Create();
        machine.owner = this;
        machine.state = -1;
        machine.builder.Start(ref machine);
    }

    private void InitializeLayout()
    {
        activationHelper.LogMessage += OnLogMessage;

        detailLabel.Font = new Font(SystemFonts.DefaultFont.FontFamily, 8f);
        titleLabel2.Font = new Font(SystemFonts.DefaultFont.FontFamily, 12f, FontStyle.Bold);

        logoPictureBox.Image = AppResources.Logo;
        // Raises the logo above overlapping controls in the z-order.
        logoPictureBox.BringToFront();

        activationHelper.Closed += OnReset;
        activationHelper.Connected += OnPageOpened;
        activationHelper.PageLoaded += OnPageLoaded;
        activationHelper.StatusChanged2 += OnPageRemoved;
        activationHelper.LoadFailed += OnLoadFailed;
        activationHelper.TimeoutWarning += OnTimeoutWarning;
        activationHelper.Progress += OnPageProgress;
        activationHelper.Selected += OnPageSelected;
        activationHelper.Refreshed += OnRefreshRequested;
        activationHelper.Cleared += OnStopRequested;
        activationHelper.Added += OnPageAdded;
        activationHelper.Saved += OnSaved;
        activationHelper.SelectionChanged += OnSelectionChanged;

        _cPFeO2rd0UFLr6HMgyRdGH7Usti.Click += ActivateIfReady;
        exitButton.Click += OnLoadedAsync;
        closeButton2.Click += OnRefreshTickAsync;
        _l6tiDuWodr6JOpdFG5JE15DaqmM.Click += OnInstanceChangedAsync;
        disconnectButton.Click += OnClosingAsync;
        // These three buttons start disabled, so only the first button and exitButton respond to
        // clicks at first.
        closeButton2.Enabled = false;
        _l6tiDuWodr6JOpdFG5JE15DaqmM.Enabled = false;
        disconnectButton.Enabled = false;
    }
}
