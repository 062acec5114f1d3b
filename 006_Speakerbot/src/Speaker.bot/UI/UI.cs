using System;
using System.Drawing;
using System.Windows.Forms;

public partial class MainForm : Form
{

    #region Front-End

    private void AddWordButtonClick(object o, EventArgs e)
    {
        string reward = GetControlText(filterTextBox);
        if (IsNullOrEmptyText(reward))
        {
            return;
        }
        AddListBoxItem(GetListBoxItems(wordListBox), reward);
        settings._TranslatedRedeems.Add(reward);
        settings.SaveTranslatedRedeems();
        SetText(filterTextBox, string.Empty);
        SetEnabled(applyFilterButton, false);
    }

    private void RemoveWordButtonClick(object o, EventArgs e)
    {
        if (GetSelectedIndex(wordListBox) < 0)
        {
            return;
        }
        var selected = GetSelectedListBoxItem(wordListBox) as string;
        RemoveListBoxItem(GetListBoxItems(wordListBox), selected);
        settings._TranslatedRedeems.Remove(selected);
        settings.SaveTranslatedRedeems();
        SetSelectedListBoxItem(wordListBox, null);
    }

    private void FilterModeChanged(object o, EventArgs e)
    {
       settings.BadWordFilter = (ProfanityFilterMode) GetSelectedIndex((ComboBox)o);
       settings.SaveTranslatedRedeems();
    }

    private void WordListSelectionChanged(object sender, EventArgs e)
    {
        SetEnabled(upButton, GetSelectedListBoxItem((ListBox)sender) != null);
    }

    #endregion

    #region General Subscriptions
    public void SubscribeToEvents()
    {
        AsyncService.ErrorRaised += OnErrorRaised;
        AsyncService.ConnectionChanged += OnConnectionChanged;
        AsyncService.Ready += OnReady;
        AsyncService.StatusTextChanged += OnStatusTextChanged;
        AsyncService.ServerDisconnected += OnServerDisconnected;
        AsyncService.LogUpdated += OnLogUpdated;
        AsyncService.LogPairReceived += LogPair;

        SetChecked(autoConnectCheckBox, settings.Settings.AutoConnect);
        SetChecked(autoReconnectCheckBox, settings.Settings.AutoReconnect);

        AddClickHandler(pauseButton, OnWordsLoadedAsync);
        AddClickHandler(resetButton, RefreshWhenReady);
        BindCheckedChanged(autoConnectCheckBox, AutoConnectCheckChanged);
        BindCheckedChanged(autoReconnectCheckBox, AutoReconnectCheckChanged);
    }

    public void UnsubscribeFromEvents()
    {
        AsyncService.ErrorRaised -= OnErrorRaised;
        AsyncService.ConnectionChanged -= OnConnectionChanged;
        AsyncService.Ready -= OnReady;
        AsyncService.StatusTextChanged -= OnStatusTextChanged;
        AsyncService.ServerDisconnected -= OnServerDisconnected;
        AsyncService.LogUpdated -= OnLogUpdated;
    }

    private void OnErrorRaised(object o, EventArgs e)
    {
        BeginInvokeDelegate(this, new Action(ShowErrorAndPause));
    }

    private void OnConnectionChanged(object o, EventArgs e)
    {
        BeginInvokeDelegate(this, new Action(ShowPausedState));
    }

    private void OnReady(object o, EventArgs e)
    {
        BeginInvokeDelegate(this, new Action(ShowReadyState));
    }

    private void OnStatusTextChanged(object o, EventArgs e)
    {
        BeginInvokeDelegate(this, new Action(ShowStoppedState));
    }

    private void OnServerDisconnected(object o, EventArgs e)
    {
        LogInformation("");
        BeginInvokeDelegate(this, new Action(ShowResumedState));
    }

    private void OnLogUpdated(object o, EventArgs e)
    {
        BeginInvokeDelegate(this, new Action(ShowSpeakingState));
    }

    private void RefreshWhenReady(object o, EventArgs e)
    {
        if (AsyncService.IsRunning)
        {
            return;
        }

        AsyncService.Reset();
        settings.SaveTranslatedRedeems();
    }

    #endregion

    #region Settings

    private void AutoConnectCheckChanged(object o, EventArgs e)
    {
        settings.Settings.AutoConnect = IsChecked((CheckBox)o);
    }

    private void AutoReconnectCheckChanged(object o, EventArgs e)
    {
        settings.Settings.AutoReconnect = IsChecked((CheckBox)o);

        if (!settings.Settings.AutoReconnect)
        {
            AsyncService.CancelReconnect();
        }
    }

    private void ConnectAtStartupChecked(object o, EventArgs e)
    {
        settings.StartupOptions.AutoConnect = IsChecked((CheckBox)o);
    }

    private void ReconnectAtStartupChecked(object o, EventArgs e)
    {
        settings.StartupOptions.AutoReconnect = IsChecked((CheckBox)o);

        if (!settings.StartupOptions.AutoReconnect)
        {
            JobRunner.CancelReconnect();
        }
    }

    #endregion

    #region Voices

    public void SubscribeToViewEvents()
    {
        ViewModel.StatusChanged += OnStatusChanged;
        ViewModel.ErrorRaised += OnErrorRaised2;

        SetPictureImage(logoPictureBox, AppResources.ImageAsset3);
        RefreshControl(logoPictureBox);
        SetControlFont(headerLabel, CreateFontWithStyle(GetFontFamily(GetMessageBoxFont()), 12f, FontStyle.Bold));
        AddClickHandler(clearButton, OnLayoutRequestedAsync);
        AddClickHandler(refreshButton, PollStatusUpdate);
    }

    public void UnsubscribeFromViewEvents()
    {
        ViewModel.StatusChanged -= OnStatusChanged;
        ViewModel.ErrorRaised -= OnErrorRaised2;
    }

    private void OnErrorRaised2(object o, StatusEventArgs e)
    {
        LogError(GetReportSourceLabel(e));
        ShowMessageBox(GetReportSourceLabel(e), GetReportSourceKey(e), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        BeginInvokeDelegate(this, new Action(EnableClearButton));
    }

    private void OnStatusChanged(object o, ConnectedEventArgs e)
    {
        var closure = new StatusDisplayClosure();
        closure.Host = this;
        closure.Item = e;
        BeginInvokeDelegate(this, new Action(closure.ShowVoiceDetails));
    }

    private void PollStatusUpdate(object o, EventArgs e)
    {
        if (ViewModel.IsBusy)
        {
            return;
        }

        ViewModel.UpdateStatus();
    }

    #endregion

    #region Connection

    public void SubscribeToConnectionEvents()
    {
        ChatMessage message;
        JobRunner.Connected += OnConnectedUi;
        JobRunner.Disconnected += OnDisconnectedUi;
        JobRunner.Reconnecting += OnReconnectingUi;
        JobRunner.LogPairReceived += LogPair;

        SetChecked(connectAtStartupCheckBox, settings.StartupOptions.AutoConnect);
        SetChecked(reconnectAtStartupCheckBox, settings.StartupOptions.AutoReconnect);

        if (KeyValueStore.TryGet(KnownGuids.ThirdId, out message) && !IsNullOrEmptyText(GetItemLabel(message)))
        {
            SetText(nameTextBox, GetItemLabel(message));
        }

        BindTextChanged(nameTextBox, OnAutoTaskRequestedAsync);
        AddClickHandler(startButton, OnWordListRefreshAsync);
        BindCheckedChanged(connectAtStartupCheckBox, ConnectAtStartupChecked);
        BindCheckedChanged(reconnectAtStartupCheckBox, ReconnectAtStartupChecked);
    }

    public void UnsubscribeFromConnectionEvents()
    {
        JobRunner.Connected -= OnConnectedUi;
        JobRunner.Disconnected -= OnDisconnectedUi;
        JobRunner.Reconnecting -= OnReconnectingUi;
    }

    private void OnConnectedUi(object o, EventArgs e)
    {
        BeginInvokeDelegate(this, new Action(EnableStartButton));
    }

    private void OnDisconnectedUi(object o, EventArgs e)
    {
        BeginInvokeDelegate(this, new Action(ShowDisconnectedState));
    }

    private void OnReconnectingUi(object o, EventArgs e)
    {
        BeginInvokeDelegate(this, new Action(EnableStartAndLockName));
    }

    #endregion

}
