/*
 * Code-behind for one form that filters message text through configured rules, keeps a bad-word
 * list in sync with saved settings, and wires up server, session and discovery events. Each
 * Subscribe method pairs with an Unsubscribe method that detaches the handlers the source objects
 * hold. Most source events are passed to InvokeOnUiThread, so the Handle methods do the control
 * work while the Raise and On methods only forward. Checkbox handlers write into shared settings,
 * which are saved by other actions.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public partial class MainForm2 : Form
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void FilterMessageText()
	{
		string text = GetText(commentTextBox);
		// Empty input clears the output box and skips every rule.
		if (IsEmpty(text))
		{
			SetText(filteredTextBox, string.Empty);
			return;
		}
		// Each enabled rule works on the text left by the rules before it, so the order of
		// settings.Filters changes the result.
		foreach (FilterRule value in settings.Filters)
		{
			if (value.Enabled)
			{
				try
				{
					text = ReplacePattern(text, value.Replace, value.With);
				}
				catch (ArgumentException ex)
				{
					// A rule that throws ArgumentException is logged and skipped, and the text
					// keeps the result of the earlier rules.
					LogError(Concat(Module.q<string>(1836676439), value.Replace, Module.s<string>(1900508419), GetExceptionMessage(ex)));
				}
			}
		}
		SetText(filteredTextBox, text);
	}

	private void OnApplyFilterClicked(object sender, EventArgs e)
	{
		FilterMessageText();
	}

	private void OnMessageTextChanged(object sender, EventArgs e)
	{
		// The button is enabled only while the pattern box holds text.
		SetEnabled(deleteWordButton, !IsEmpty(GetText(patternTextBox)));
	}

	private void OnAddWordClicked(object sender, EventArgs e)
	{
		string text = GetText(patternTextBox);
		if (IsEmpty(text))
		{
			return;
		}
		// The list box and settings.BadWords are updated together and then saved. Nothing here
		// rejects a word that is already in the list.
		AddItem(GetItems(badWordsListBox), text);
		settings.BadWords.Add(text);
		settings.Save();
		SetText(patternTextBox, string.Empty);
		SetEnabled(deleteWordButton, false);
	}

	private void OnRemoveWordClicked(object sender, EventArgs e)
	{
		// An index of -1 means nothing is selected, so there is nothing to remove.
		if (GetSelectedIndex(badWordsListBox) < 0)
		{
			return;
		}
		// The "as" cast yields null if the selected item is not a string.
		string text = GetSelectedItem(badWordsListBox) as string;
		RemoveItem(GetItems(badWordsListBox), text);
		settings.BadWords.Remove(text);
		settings.Save();
		SetSelectedItem(badWordsListBox, null);
	}

	private void OnFilterSelectionChanged(object sender, EventArgs e)
	{
		// The combo index is cast straight to the enum, so the item order must match the enum
		// values. For example, index 0 maps to the enum value 0.
		settings.BadWordFilter = (ProfanityFilterMode)GetSelectedIndex((ComboBox)sender);
		settings.Save();
	}

	private void OnWordListSelectionChanged(object sender, EventArgs e)
	{
		SetEnabled(removeWordButton, GetSelectedItem((ListBox)sender) != null);
	}

	public void SubscribeChatEvents()
	{
		server.ConnectRequested += RaiseConnectRequested;
		server.DisconnectRequested += RaiseDisconnectRequested;
		server.RefreshRequested += RaiseRefreshRequested;
		server.ClearRequested += RaiseClearRequested;
		server.Stopped += OnServerStopped;
		server.StatusChanged += RaiseStatusChanged;
		server.LogMessage += LogTupleMessage;
		// Checkbox states are loaded before the CheckedChanged handlers are attached, so loading
		// settings does not fire them.
		SetChecked(autoConnectCheckBox, settings.ServerSettings.AutoConnect);
		SetChecked(autoReconnectCheckBox, settings.ServerSettings.AutoReconnect);
		AddClick(connectButton2, OnConnectClickedAsync);
		AddClick(disconnectButton, OnConnectionCheck);
		AddCheckedChanged(autoConnectCheckBox, OnAutoConnectChanged);
		AddCheckedChanged(autoReconnectCheckBox, OnAutoReconnectChanged);
	}

	public void UnsubscribeChatEvents()
	{
		server.ConnectRequested -= RaiseConnectRequested;
		server.DisconnectRequested -= RaiseDisconnectRequested;
		server.RefreshRequested -= RaiseRefreshRequested;
		server.ClearRequested -= RaiseClearRequested;
		server.Stopped -= OnServerStopped;
		server.StatusChanged -= RaiseStatusChanged;
	}

	/// <summary>
	/// Server events may arrive off the UI thread, so the handler work is marshalled through
	/// InvokeOnUiThread.
	/// </summary>
	private void RaiseConnectRequested(object sender, EventArgs e)
	{
		InvokeOnUiThread(this, HandleConnectRequested);
	}

	private void RaiseDisconnectRequested(object sender, EventArgs e)
	{
		InvokeOnUiThread(this, HandleDisconnectRequested);
	}

	private void RaiseRefreshRequested(object sender, EventArgs e)
	{
		InvokeOnUiThread(this, HandleRefreshRequested);
	}

	private void RaiseClearRequested(object sender, EventArgs e)
	{
		InvokeOnUiThread(this, HandleClearRequested);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnServerStopped(object sender, EventArgs e)
	{
		// The log entry is written on the raising thread, before the UI handler is queued.
		LogInfo(Module.t<string>(-584453558));
		InvokeOnUiThread(this, HandleServerStopped);
	}

	private void RaiseStatusChanged(object sender, EventArgs e)
	{
		InvokeOnUiThread(this, HandleStatusChanged);
	}

	private void OnAutoConnectChanged(object sender, EventArgs e)
	{
		// This change is not saved here. It is saved when OnConnectionCheck starts the server.
		settings.ServerSettings.AutoConnect = GetChecked((CheckBox)sender);
	}

	private void OnAutoReconnectChanged(object sender, EventArgs e)
	{
		settings.ServerSettings.AutoReconnect = GetChecked((CheckBox)sender);
		if (!settings.ServerSettings.AutoReconnect)
		{
			// Turning auto-reconnect off also cancels any reconnect the server has pending.
			server.CancelReconnect();
		}
	}

	private void OnConnectionCheck(object sender, EventArgs e)
	{
		// A running server is left alone, and settings are saved only after a start.
		if (!server.IsRunning)
		{
			server.Start();
			settings.Save();
		}
	}

	public void SubscribeSessionEvents()
	{
		session.Connected += OnMessageReceived;
		session.ErrorReceived += OnErrorReceived;
		SetImage(logoPictureBox, ImageResources.Logo);
		ShowControl(logoPictureBox);
		AddClick(sessionConnectButton, OnServerIdleCheck);
		AddClick(cancelButton, OnFontSaveClickedAsync);
		SetFont(titleLabel, CreateFont(GetFontFamily(GetDefaultFont()), 12f, FontStyle.Bold));
	}

	private void OnErrorReceived(object sender, ChatMessage e)
	{
		// The error is logged and shown before the UI handler is queued.
		LogError(GetErrorText(e));
		ShowMessageBox(GetErrorText(e), GetErrorCaption(e), MessageBoxButtons.OK, MessageBoxIcon.Hand);
		InvokeOnUiThread(this, HandleErrorReceived);
	}

	public void UnsubscribeSessionEvents()
	{
		session.Connected -= OnMessageReceived;
		session.ErrorReceived -= OnErrorReceived;
	}

	private void OnMessageReceived(object sender, ConnectedArgs e)
	{
		// The closure carries the form and the event args so that Show can use them on the UI
		// thread.
		MessageReceivedClosure closure = new MessageReceivedClosure();
		closure.Owner = this;
		closure.Preview = e;
		InvokeOnUiThread(this, closure.Show);
	}

	private void OnServerIdleCheck(object sender, EventArgs e)
	{
		// A connect is attempted only when the session is not already connected.
		if (!session.IsConnected)
		{
			session.Connect();
		}
	}

	public void SubscribeLoginEvents()
	{
		ChannelInfo2 channel = default(ChannelInfo2);
		discovery.SessionReady += RaiseSessionReady;
		discovery.Connected += OnConnectClicked;
		discovery.Disconnected += OnDisconnectClicked;
		discovery.LogMessage += LogTupleMessage;
		SetChecked(loginAutoConnectCheckBox, settings.LoginSettings.AutoConnect);
		SetChecked(loginAutoReconnectCheckBox, settings.LoginSettings.AutoReconnect);
		// The search box is pre-filled only when the lookup succeeds and the channel name is
		// non-empty.
		if (Notifier.TryGetChannel(WellKnownIds.ServiceId, out channel) && !IsEmpty(GetChannelName(channel)))
		{
			SetText(searchTextBox, GetChannelName(channel));
		}
		AddDoubleClick(searchTextBox, OnLoginClickedAsync);
		AddClick(startButton, RefreshServersAsync);
		AddCheckedChanged(loginAutoConnectCheckBox, AutoConnectChanged);
		AddCheckedChanged(loginAutoReconnectCheckBox, AutoReconnectChanged);
	}

	public void UnsubscribeLoginEvents()
	{
		discovery.SessionReady -= RaiseSessionReady;
		discovery.Connected -= OnConnectClicked;
		discovery.Disconnected -= OnDisconnectClicked;
	}

	private void RaiseSessionReady(object sender, EventArgs e)
	{
		InvokeOnUiThread(this, HandleSessionReady);
	}
}
