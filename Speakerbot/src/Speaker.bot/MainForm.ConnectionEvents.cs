/*
 * Wires the main form to the StreamElements, Streamlabs and cloud clients and to the bad-word
 * filter controls. Each subscribe method attaches client event handlers, fills the checkboxes or
 * token box from settings, and only then attaches the control handlers. Because of that order, the
 * initial values do not fire the handlers added here. Client events can arrive on any thread, so
 * their handlers queue UI work on the form through BeginInvokeDelegate. Word-list, filter-mode and
 * log-out changes call settings.Save at once, while the auto-connect checkbox handlers only change
 * settings in memory.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

public partial class MainForm : Form
{

    #region Front-End

    private void AddWordButtonClick(object o, EventArgs e)
    {
        // Empty text returns before the list box or settings change. No duplicate check is made
        // here, so a repeated word is added again.
        string reward = GetControlText(filterTextBox);
        if (IsTextEmpty(reward))
        {
            return;
        }
        AddListBoxItem(GetListBoxItems(wordListBox), reward);
        settings.badWords.Add(reward);
        settings.Save();
        // Clearing the box and disabling the add button leave the form ready for the next entry.
        SetText(filterTextBox, string.Empty);
        SetEnabled(addBadWordButton, false);
    }

    private void RemoveWordButtonClick(object o, EventArgs e)
    {
        // A negative index means nothing is selected, so there is nothing to remove.
        if (GetSelectedIndex(wordListBox) < 0)
        {
            return;
        }
        var selected = GetListBoxSelectedItem(wordListBox) as string;
        RemoveListBoxItem(GetListBoxItems(wordListBox), selected);
        // The word is taken out of both the list box and the settings list, so the two stay in
        // step.
        settings.badWords.Remove(selected);
        settings.Save();
        SetListBoxSelectedItem(wordListBox, null);
    }

    private void FilterModeChanged(object o, EventArgs e)
    {
       // The combo box index is cast straight to the enum, so the item order must match the enum
       // order. For example, index 2 becomes (ProfanityFilterMode)2.
       settings.BadWordFilter = (ProfanityFilterMode) GetSelectedIndex((ComboBox)o);
       settings.Save();
    }

    private void WordListSelectionChanged(object sender, EventArgs e)
    {
        // The remove button is enabled only while a list item is selected.
        SetEnabled(removeBadWordButton, GetListBoxSelectedItem((ListBox)sender) != null);
    }

    #endregion

    #region General Subscriptions
    public void SubscribeToStreamElementsEvents()
    {
        streamElementsClient.Closed += OnStreamElementsClosed;
        streamElementsClient.Connecting += OnStreamElementsConnecting;
        streamElementsClient.Ready += OnStreamElementsReady;
        streamElementsClient.ConnectFailed += OnStreamElementsConnectFailed;
        streamElementsClient.SessionReady += OnStreamElementsSessionReady;
        streamElementsClient.LogRaised += OnStreamElementsLogRaised;
        streamElementsClient.LogEntryAdded += LogPair;

        // Checkbox states are set before their CheckedChanged handlers are attached below, so this
        // seeding does not write to settings.
        SetChecked(autoConnectCheckBox, settings.StreamElements.AutoConnect);
        SetChecked(autoReconnectCheckBox, settings.StreamElements.AutoReconnect);

        AddClickHandler(streamElementsConnectButton, OnStreamElementsConnectClickAsync);
        AddClickHandler(streamElementsLogOutButton, OnStreamElementsLogOutClick);
        AddCheckBoxCheckedChanged(autoConnectCheckBox, AutoConnectCheckChanged);
        AddCheckBoxCheckedChanged(autoReconnectCheckBox, AutoReconnectCheckChanged);
    }

    /// <summary>
    /// Detaches only the client event handlers; the button and checkbox handlers stay attached.
    /// </summary>
    public void UnsubscribeFromStreamElementsEvents()
    {
        streamElementsClient.Closed -= OnStreamElementsClosed;
        streamElementsClient.Connecting -= OnStreamElementsConnecting;
        streamElementsClient.Ready -= OnStreamElementsReady;
        streamElementsClient.ConnectFailed -= OnStreamElementsConnectFailed;
        streamElementsClient.SessionReady -= OnStreamElementsSessionReady;
        streamElementsClient.LogRaised -= OnStreamElementsLogRaised;
        streamElementsClient.LogEntryAdded -= LogPair;
    }

    private void OnStreamElementsClosed(object o, EventArgs e)
    {
        // BeginInvokeDelegate queues the UI update on the form's thread without blocking the
        // client thread that raised the event.
        BeginInvokeDelegate(this, new Action(ShowConnectError));
    }

    private void OnStreamElementsConnecting(object o, EventArgs e)
    {
        BeginInvokeDelegate(this, new Action(ShowConnectingState));
    }

    private void OnStreamElementsReady(object o, EventArgs e)
    {
        BeginInvokeDelegate(this, new Action(ShowReadyState));
    }

    private void OnStreamElementsConnectFailed(object o, EventArgs e)
    {
        BeginInvokeDelegate(this, new Action(ShowStoppedState));
    }

    private void OnStreamElementsSessionReady(object o, EventArgs e)
    {
        LogInformation("");
        BeginInvokeDelegate(this, new Action(ShowResumedState));
    }

    private void OnStreamElementsLogRaised(object o, EventArgs e)
    {
        BeginInvokeDelegate(this, new Action(ShowSessionStartedState));
    }

    private void OnStreamElementsLogOutClick(object o, EventArgs e)
    {
        // Log-out does nothing unless the client reports it is connected.
        if (!streamElementsClient.IsConnected)
        {
            return;
        }

        streamElementsClient.LogOut();
        settings.Save();
    }

    #endregion

    #region StreamElements

    private void AutoConnectCheckChanged(object o, EventArgs e)
    {
        settings.StreamElements.AutoConnect = IsChecked((CheckBox)o);
    }

    private void AutoReconnectCheckChanged(object o, EventArgs e)
    {
        settings.StreamElements.AutoReconnect = IsChecked((CheckBox)o);

        // Unchecking also stops any reconnect already under way. Checking the box does not start
        // one.
        if (!settings.StreamElements.AutoReconnect)
        {
            streamElementsClient.StopReconnect();
        }
    }

    private void ConnectAtStartupChecked(object o, EventArgs e)
    {
        settings.streamlabs.AutoConnect = IsChecked((CheckBox)o);
    }

    private void ReconnectAtStartupChecked(object o, EventArgs e)
    {
        settings.streamlabs.AutoReconnect = IsChecked((CheckBox)o);

        // This is the Streamlabs counterpart of the StreamElements handler. Turning auto reconnect
        // off stops a pending reconnect on that client.
        if (!settings.streamlabs.AutoReconnect)
        {
            streamlabsClient.StopReconnect();
        }
    }

    #endregion

    #region Voices

    public void SubscribeToCloudEvents()
    {
        streamerBotClient.ConnectionStateChanged += OnCloudConnectionStateChanged;
        streamerBotClient.LogRaised += OnCloudErrorRaised;

        SetPictureBoxImage(logoPictureBox, AppResources.ImageAsset3);
        RefreshControl(logoPictureBox);
        SetControlFont(headerLabel, CreateFontWithStyle(GetFontFamily(GetMessageBoxFont()), 12f, FontStyle.Bold));
        AddClickHandler(cloudLoginButton, OnCloudLoginClickAsync);
        AddClickHandler(cloudRefreshButton, OnCloudRefreshClick);
    }

    public void UnsubscribeFromCloudEvents()
    {
        streamerBotClient.ConnectionStateChanged -= OnCloudConnectionStateChanged;
        streamerBotClient.LogRaised -= OnCloudErrorRaised;
    }

    private void OnCloudErrorRaised(object o, LogMessage e)
    {
        // When called off the UI thread, the handler reposts itself with the same arguments and
        // returns. The queued second call then does the work on the UI thread.
        if (NeedsInvoke())
        {
            BeginInvokeDelegate(this, new EventHandler<LogMessage>(OnCloudErrorRaised), o, e);
            return;
        }
        LogError(e.Message);
        // The message box is modal, so the login button is re-enabled only after the user closes
        // it.
        ShowMessageBox(e.Message, e.Source, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        BeginInvokeDelegate(this, new Action(EnableCloudLoginButton));
    }

    private void OnCloudConnectionStateChanged(object o, ConnectionStateEventArgs e)
    {
        // The closure holds this event's arguments, so the queued action shows the state from this
        // event even if later events follow.
        var closure = new StatusDisplayClosure();
        closure.Host = this;
        closure.Item = e;
        BeginInvokeDelegate(this, new Action(closure.ShowCloudConnectionState));
    }

    private void OnCloudRefreshClick(object o, EventArgs e)
    {
        // A refresh is requested only while the client is not authenticated.
        if (streamerBotClient.IsAuthenticated)
        {
            return;
        }

        // The returned task is discarded, so the click handler returns without waiting for the
        // receive to finish.
        _ = streamerBotClient.ReceiveAsync(true);
    }

    #endregion

    #region Connection

    public void SubscribeToStreamlabsEvents()
    {
        Speaker.bot.Models.OAuthTokens message;
        streamlabsClient.Connected += OnStreamlabsConnected;
        streamlabsClient.Closed += OnStreamlabsClosed;
        streamlabsClient.Connecting += OnStreamlabsConnecting;
        streamlabsClient.LogEntryAdded += LogPair;

        SetChecked(connectAtStartupCheckBox, settings.streamlabs.AutoConnect);
        SetChecked(reconnectAtStartupCheckBox, settings.streamlabs.AutoReconnect);

        // The token box is filled only when a stored token exists and its access token is
        // non-empty. The TextChanged handler is attached afterwards, so filling the box does not
        // trigger it.
        if (tokenStore.TryGetToken(KnownGuids.ThirdId, out message) && !IsTextEmpty(GetAccessToken(message)))
        {
            SetText(streamlabsTokenTextBox, GetAccessToken(message));
        }

        AddControlTextChanged(streamlabsTokenTextBox, OnStreamlabsTokenChanged);
        AddClickHandler(startButton, OnStreamlabsConnectClickAsync);
        AddCheckBoxCheckedChanged(connectAtStartupCheckBox, ConnectAtStartupChecked);
        AddCheckBoxCheckedChanged(reconnectAtStartupCheckBox, ReconnectAtStartupChecked);
    }

    public void UnsubscribeFromStreamlabsEvents()
    {
        streamlabsClient.Connected -= OnStreamlabsConnected;
        streamlabsClient.Closed -= OnStreamlabsClosed;
        streamlabsClient.Connecting -= OnStreamlabsConnecting;
    }

    private void OnStreamlabsConnected(object o, EventArgs e)
    {
        BeginInvokeDelegate(this, new Action(EnableStartButton));
    }

    private void OnStreamlabsConnecting(object o, EventArgs e)
    {
        // The start button stays disabled while connecting. It is re-enabled when the connection
        // succeeds or closes.
        BeginInvokeDelegate(this, new Action(DisableStartButton));
    }

    private void OnStreamlabsClosed(object o, EventArgs e)
    {
        // Closing also unlocks the token box so that a different token can be entered.
        BeginInvokeDelegate(this, new Action(EnableStartButtonAndUnlockTokenBox));
    }

    #endregion

}
