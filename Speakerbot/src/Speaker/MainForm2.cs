/*
 * Partial MainForm2 code that turns UI events and login or exit stages into settings changes and
 * button updates. The checkbox handlers copy a checkbox's state straight into `settings`. Each
 * stage handler writes a log entry through `AddLogEntry` and then sets one button's caption and
 * enabled flag, so the button shows the most recent stage reached. `OnLogLevelChanged` hands the
 * chosen Serilog level to both level switches and to `settings`. `OnPlayClicked`, `ConnectAsync`
 * and `DisconnectAsync` start async state machines, and the static helpers at the end each wrap a
 * single WinForms member access.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Serilog;

public partial class MainForm2 : Form
{
	/// <summary>
	/// Opaque light gray, with red, green and blue all set to 232.
	/// </summary>
	private static readonly Color lightGrayColor = Color.FromArgb(232, 232, 232);
	/// <summary>
	/// `DateTime.UtcNow.Millisecond` is only 0–999, so `ug` gets at most 1000 distinct arguments at
	/// type initialization.
	/// </summary>
	private static Random random = ug(DateTime.UtcNow.Millisecond);

	private void OnSpeakCheckedChanged(object b, EventArgs x)
	{
		// The handler reads the checkbox at event time, so `settings` follows every toggle,
		// including ones made in code.
		settings.events.Speak = IsChecked(speakCheckBox);
	}

	private void OnEnabledCheckedChanged(object b, EventArgs x)
	{
		settings.Enabled = IsChecked(enableCheckBox2);
	}

	private void OnStickyVoiceCheckedChanged(object b, EventArgs x)
	{
		settings.StickyRandomVoice = IsChecked(stickyVoiceCheckBox);
	}

	/// <summary>
	/// NoInlining stops the JIT from inlining this method, so each stage handler keeps its own
	/// stack frame.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnSubscriptionExpired()
	{
		AddLogEntry("", "User-login 'subscription' has expired or lacks required scopes", null);
		hs("Please go to 'Application' tab and sign-in.", "Credential expired", MessageBoxButtons.OK, MessageBoxIcon.Hand);
		// Leaves `connectButton2` enabled so the user can start sign-in again after the expiry.
		SetText(connectButton2, "application-tab");
		SetEnabled(connectButton2, true);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnLoggedIn()
	{
		AddLogEntry("", "enough-logged-in", null);
		SetText(connectButton2, "application-tab");
		SetEnabled(connectButton2, true);
		// Unlike the pre-existing, cached and new login stages, this one leaves `disconnectButton`
		// disabled.
		SetEnabled(disconnectButton, false);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnSessionPreexisting()
	{
		AddLogEntry("", "session-preexisting", null);
		SetText(connectButton2, "application-tab");
		SetEnabled(connectButton2, true);
		SetEnabled(disconnectButton, true);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnInitialLogin()
	{
		AddLogEntry("", "initial-login", null);
		SetText(connectButton2, "invalid-creds");
		// Both buttons are disabled for the length of this stage, so no connect or disconnect can
		// start while it runs.
		SetEnabled(connectButton2, false);
		SetEnabled(disconnectButton, false);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnCachedLogin()
	{
		AddLogEntry("", "cached-login", null);
		SetText(connectButton2, "application-tab");
		SetEnabled(connectButton2, true);
		SetEnabled(disconnectButton, true);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnNewLogin()
	{
		AddLogEntry("", "new-login", null);
		SetText(connectButton2, "application-tab");
		SetEnabled(connectButton2, true);
		SetEnabled(disconnectButton, true);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnLoggingOut()
	{
		SetText(cancelButton, "Logging out...");
		SetEnabled(cancelButton, true);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnAuthenticating()
	{
		AddLogEntry("", "authenticating", null);
		SetText(startButton, "Working on it...");
		SetEnabled(startButton, true);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnReturningToLogin()
	{
		AddLogEntry("", "returning-to-login", null);
		SetText(startButton, "Sign in");
		SetEnabled(startButton, false);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnEnteringPasscode()
	{
		AddLogEntry("", "entering-passcode", null);
		SetText(startButton, "Continue");
		SetEnabled(startButton, true);
		// `searchTextBox` is passed to `sg` with false while the passcode is being entered.
		sg(searchTextBox, false);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnResendAvailable()
	{
		SetText(helpButton, "Resend");
		SetEnabled(helpButton, true);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnExitingApplication()
	{
		AddLogEntry("", "exiting-application", null);
		// The countdown handler is detached before the button text changes and the timer is torn
		// down.
		DetachCountdownHandler();
		SetText(playButton, "☠");
		SetEnabled(playButton, true);
		isStopping = false;
		// The null check and the reset to null afterwards mean a second call skips the timer
		// block, so `iy` and `iz` run at most once per timer instance.
		if (speechTimer != null)
		{
			iy(speechTimer);
			iz(speechTimer);
			speechTimer = null;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnExitReady()
	{
		isStopping = false;
		SetText(playButton, "Eggzit!");
		SetEnabled(playButton, false);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnVerifyingCredentials()
	{
		AddLogEntry("", "verifying-credentials", null);
		DetachRetryHandler();
		SetText(disconnectButton2, "Verifying tokens...");
		SetEnabled(disconnectButton2, true);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnVerificationFailed()
	{
		SetText(disconnectButton2, "Retry login to sign-in");
		SetEnabled(disconnectButton2, false);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnEnteringAccountsTab()
	{
		AddLogEntry("", "entering-accounts-tab", null);
		DetachPollHandler();
		SetText(connectButton, "users-tab");
		SetEnabled(connectButton, true);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnLeavingAccountsTab()
	{
		SetText(connectButton, "Accounts tab");
		SetEnabled(connectButton, false);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnLogLevelChanged(object b, EventArgs x)
	{
		// The selected combo item is cast straight to LogEventLevel, so the combo must hold
		// LogEventLevel values; any other object makes the cast throw.
		var serilog_LogEventLevel_ = (Serilog.Events.LogEventLevel)GetSelectedComboItem(logLevelComboBox);
		Log.Information("Setting log level to {logLevel}.", serilog_LogEventLevel_);
		uh(Program.ConsoleLevelSwitch, serilog_LogEventLevel_);
		// Verbose is lowered to Debug for the file switch only. Choosing Verbose gives Verbose on
		// the console and Debug in the file, while choosing Warning gives Warning on both.
		uh(Program.FileLevelSwitch, (serilog_LogEventLevel_ == Serilog.Events.LogEventLevel.Verbose) ? Serilog.Events.LogEventLevel.Debug : serilog_LogEventLevel_);
		settings.LogLevel = serilog_LogEventLevel_;
	}

	private bool IsSelectedDevice(AudioDeviceSource b)
	{
		Guid? nullable = lf(b);
		// Lifted equality on Guid? is true when both sides are null and false when only one side
		// is null.
		return nullable == settings.textToSpeech.DeviceGuid;
	}

	[AsyncStateMachine(typeof(MainForm2.PlayClickStateMachine))]
	private void OnPlayClicked(object b, EventArgs x)
	{
		// State -1 marks the machine as not yet started. `Start` runs the body on the calling
		// thread until its first incomplete await.
		MainForm2.PlayClickStateMachine stateMachine = default;
		// AsyncVoidMethodBuilder returns no Task to the caller, so a failure is not observed by
		// whoever raised the click.
		stateMachine.builder = AsyncVoidMethodBuilder.Create();
		stateMachine.owner = this;
		stateMachine.state = -1;
		stateMachine.builder.Start<MainForm2.PlayClickStateMachine>(ref stateMachine);
	}

	private void BindAllViewers()
	{
		object obj = syncLock;
		bool lockTaken = false;
		try
		{
			jr(obj, ref lockTaken);
			// Every viewer returned by `catalog.GetAllViewers` is bound while `syncLock` is held
			// through `jr`.
			foreach (ChatUser current in catalog.GetAllViewers())
			{
				BindViewerRow(current);
			}
		}
		finally
		{
			// `lockTaken` is set by reference through `jr`, and `jt` runs in finally only when it
			// became true, so an exception before the lock is taken skips `jt`.
			if (lockTaken)
			{
				jt(obj);
			}
		}
	}

	[AsyncStateMachine(typeof(MainForm2.ConnectStateMachine3))]
	private Task ConnectAsync()
	{
		MainForm2.ConnectStateMachine3 stateMachine = default;
		stateMachine._U5Pl8v8sbLRn0Feunf8fRKeOOCg = AsyncTaskMethodBuilder.Create();
		stateMachine.owner = this;
		stateMachine.state = -1;
		stateMachine._U5Pl8v8sbLRn0Feunf8fRKeOOCg.Start<MainForm2.ConnectStateMachine3>(ref stateMachine);
		// The caller gets the builder's Task, which completes when the state machine finishes.
		return stateMachine._U5Pl8v8sbLRn0Feunf8fRKeOOCg.Task;
	}

	private void TriggerRefreshServers()
	{
		// Calls the handler directly as if `startButton` had raised it, with empty event args.
		RefreshServersAsync(startButton, EventArgs.Empty);
	}

	private void TriggerConnect()
	{
		OnConnectClickedAsync(connectButton2, EventArgs.Empty);
	}

	[AsyncStateMachine(typeof(MainForm2.DisconnectStateMachine))]
	private Task DisconnectAsync()
	{
		MainForm2.DisconnectStateMachine stateMachine = default;
		stateMachine.Builder = AsyncTaskMethodBuilder.Create();
		stateMachine.Host = this;
		stateMachine.State = -1;
		stateMachine.Builder.Start<MainForm2.DisconnectStateMachine>(ref stateMachine);
		return stateMachine.Builder.Task;
	}

	private bool IsIgnoredVoicesProfile(SourceProxy b)
	{
		var ignoredVoicesProfile = settings.IgnoredVoicesProfile;
		Guid? deviceGuid = b.Id;
		// Lifted Guid? equality also applies here: a null `Id` matches only a null profile.
		return ignoredVoicesProfile == deviceGuid;
	}

	/// <summary>
	/// Each static helper below performs exactly one property access or method call on its argument
	/// and adds no checks.
	/// </summary>
	internal static void SetText(Control _, string __)
	{
		_.Text = __;
	}

	internal static void SetChecked(CheckBox _, bool __)
	{
		_.Checked = __;
	}

	internal static void SetEnabled(Control _, bool __)
	{
		_.Enabled = __;
	}

	internal static ListView.SelectedListViewItemCollection GetSelectedItems(ListView _)
	{
		return _.SelectedItems;
	}

	internal static int GetCount(ListView.SelectedListViewItemCollection _)
	{
		return _.Count;
	}

	internal static ListViewItem GetItem(ListViewItemSelectionChangedEventArgs _)
	{
		return _.Item;
	}

	internal static ArgumentException CreateArgumentException(string _)
	{
		return new ArgumentException(_);
	}

	internal static ListView.ListViewItemCollection GetItems(ListView _)
	{
		return _.Items;
	}

	internal static IEnumerator GetItemsEnumerator(ListView.ListViewItemCollection _)
	{
		return _.GetEnumerator();
	}

	internal static object GetCurrent(IEnumerator _)
	{
		return _.Current;
	}

	internal static bool MoveNextItem(IEnumerator _)
	{
		return _.MoveNext();
	}

	internal static void DisposeObject(IDisposable _)
	{
		_.Dispose();
	}

	internal static void ClearItems(ListView.ListViewItemCollection _)
	{
		_.Clear();
	}

	internal static void AddItems(ListView.ListViewItemCollection _, ListViewItem[] __)
	{
		_.AddRange(__);
	}

	internal static void SetSelectedIndex(ListControl _, int __)
	{
		_.SelectedIndex = __;
	}

	internal static ListViewItem GetSelectedItem(ListView.SelectedListViewItemCollection _, int __)
	{
		return _[__];
	}

	internal static object GetSelectedComboItem(ComboBox _)
	{
		return _.SelectedItem;
	}

	internal static int GetIndex(ListViewItem _)
	{
		return _.Index;
	}

	internal static void RemoveItemAt(ListView.ListViewItemCollection _, int __)
	{
		_.RemoveAt(__);
	}

	internal static bool IsChecked(CheckBox _)
	{
		return _.Checked;
	}

	internal static void AddClickHandler(Control _, EventHandler __)
	{
		// Adding the same delegate twice makes it run twice per click.
		_.Click += __;
	}
}
