/*
 * Turns bot, authentication and lifecycle events of the main window into log entries, and handles
 * closing and restarting it. Most bot handlers first re-queue themselves on the UI thread with
 * BeginInvoke, then pass a level and message to AddEntry. AddEntry writes each entry to Serilog
 * and appends a LogEntry to the rooms collection. On closing, the form may ask for confirmation,
 * then stops the poll timer and detaches every handler it subscribed before releasing resources.
 * Shutdown relies on HandleFormClosing reading hasPendingChanges, so the restart path never shows
 * the confirmation dialog.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Serilog;
using Speaker.Enums;

public partial class MainForm : Form
{
	/// <summary>
	/// Appends the records from entryProvider sorted by the IsFinalVersion key first and then by
	/// GetVoiceDisplayName; for a bool key, OrderBy puts false before true.
	/// </summary>
	private void RefreshEntries(object sender, EventArgs e)
	{
		this.participantSnapshot.Clear();
		this.activeParticipants.AddRange(GetProfileRecords(this.entryProvider)
			.OrderBy(IsFinalVersion)
			.ThenBy(GetVoiceDisplayName));
	}

	private void HandleFormClosing(object sender, FormClosingEventArgs e)
	{
		// The dialog appears only when the user closes the window, the setting is on and no
		// restart is pending; closes started by Shutdown or by Windows skip it.
		if (!this.hasPendingChanges && this.settings.WindowSettings.CloseConfirmation && e.CloseReason == CloseReason.UserClosing)
		{
			bool flag;
			if (new MessageDialog().ShowCloseDialog(this, Module.t<string>(-430367492) + this.Text, Module.r<string>(-398770678) + this.Text, Module.t<string>(1031788240), MessageBoxIcon.Exclamation, out flag) == DialogResult.Cancel)
			{
				// Returning here leaves the timer and all subscriptions in place, so the form
				// keeps running normally.
				e.Cancel = true;
				return;
			}
			// The dialog's out flag means "don't ask again", so it is stored inverted in the
			// setting.
			this.settings.WindowSettings.CloseConfirmation = !flag;
		}
		Log.Information(Module.t<string>(415085249));
		if (this.pollTimer.Enabled)
		{
			this.pollTimer.Stop();
			this.pollTimer.Elapsed -= OnPollTimerElapsed;
		}
		// Handlers are detached before ReleaseResources, so events raised while resources are
		// being released no longer reach this form.
		this.rooms.CollectionChanged -= OnRoomsChanged;
		UnsubscribeAndComplete();
		UnsubscribeHandlers();
		this.botState.SpeechPlaying -= HandleEntryUpdated;
		this.botState.SpeechFinished -= HandleEntrySelected;
		this.botState.SpeechError -= HandleEntryActivated;
		this.botState.SpeechStarted -= HandleEntryLogged;
		this.botState.SpeechRemoved -= HandleEntryRemoved;
		this.botState.StateChanged -= HandleSpeakerStateChanged;
		this.botState.ErrorOccurred -= HandleMessagePosted;
		this.authService.LogMessageReceived -= HandleMessageReceived;
		DetachAuthEvents();
		UnbindConnectionEvents();
		ReleaseResources();
		Log.Information(Module.q<string>(-1615507605));
	}

	/// <summary>
	/// Setting hasPendingChanges first makes HandleFormClosing skip the confirmation, so Close
	/// cannot be cancelled before a new instance of the same executable starts with the given
	/// arguments.
	/// </summary>
	internal void Shutdown(string arguments)
	{
		this.hasPendingChanges = true;
		Close();
		Process.Start(Application.ExecutablePath, arguments);
	}

	private void HandleRefreshClick(object sender, EventArgs e)
	{
		RefreshView();
	}

	private void HandleShown(object sender, EventArgs e)
	{
		// BeginInvoke queues the same call on the UI thread and returns without waiting; the other
		// bot handlers follow this pattern.
		if (InvokeRequired)
		{
			BeginInvoke(new Action(() => HandleShown(sender, e)));
			return;
		}
		AddEntry(Module.p<string>(612716919), Module.r<string>(1473496168), null);
	}

	private void HandleSpeakerStateChanged(object sender, State e)
	{
	}

	private void HandleEntryLogged(object sender, DataEventArgs e)
	{
		if (InvokeRequired)
		{
			BeginInvoke(new Action(() => HandleEntryLogged(sender, e)));
			return;
		}
		this.logEntries2.Add(e);
	}

	private void HandleEntryRemoved(object sender, DataEventArgs e)
	{
		if (InvokeRequired)
		{
			BeginInvoke(new Action(() => HandleEntryRemoved(sender, e)));
			return;
		}
		// Clearing the selection before removing e keeps the list box from holding a selection on
		// an entry that is gone.
		this.entryListBox.ClearSelected();
		this.logEntries2.Remove(e);
		string styleId;
		// Only the first matching type is used. Each match sets its ValueSource to e. Every match
		// except NamedEventInfo also goes into chatMessages. Data of no listed type is logged with
		// no attached report.
		object data = GetReportItemData(e);
		DisplayReport displayReport = data as DisplayReport;
		if (displayReport != null)
		{
			displayReport.ValueSource = e;
			styleId = displayReport.Style.Id;
			this.chatMessages.Add(displayReport);
			AddEntry(Module.s<string>(-1892665417), string.Format(Module.q<string>(-1352014305), GetReportItemTitle(e), GetReportItemWidth(e), GetReportItemHeight(e), GetReportItemScale(e), IsReportItemVisible(e) ? Module.t<string>(-1899735521) : string.Empty, displayReport.Style.Display, displayReport.Label), displayReport);
		}
		else
		{
			// Only a DisplayReport supplies a style id; every other branch records usage under an
			// empty string.
			styleId = string.Empty;
			NamedEventInfo namedEvent = data as NamedEventInfo;
			if (namedEvent != null)
			{
				namedEvent.ValueSource = e;
				AddEntry(Module.t<string>(1555465413), string.Format(Module.q<string>(1246734018), GetReportItemTitle(e), GetReportItemWidth(e), GetReportItemHeight(e), GetReportItemScale(e), IsReportItemVisible(e) ? Module.q<string>(384180778) : string.Empty, namedEvent.Label), namedEvent);
			}
			else
			{
				IdentifiedReport identifiedReport = data as IdentifiedReport;
				if (identifiedReport != null)
				{
					identifiedReport.ValueSource = e;
					this.chatMessages.Add(identifiedReport);
					AddEntry(Module.s<string>(-1892665417), string.Format(Module.p<string>(1353738105), GetReportItemTitle(e), GetReportItemWidth(e), GetReportItemHeight(e), GetReportItemScale(e), IsReportItemVisible(e) ? Module.t<string>(-1899735521) : string.Empty, identifiedReport.Id, identifiedReport.Label), identifiedReport);
				}
				else
				{
					KeyedReport keyedReport = data as KeyedReport;
					if (keyedReport != null)
					{
						keyedReport.ValueSource = e;
						this.chatMessages.Add(keyedReport);
						AddEntry(Module.r<string>(917435928), string.Format(Module.q<string>(-1069262667), GetReportItemTitle(e), GetReportItemWidth(e), GetReportItemHeight(e), GetReportItemScale(e), IsReportItemVisible(e) ? Module.s<string>(981652197) : string.Empty, keyedReport.Id, keyedReport.Label), keyedReport);
					}
					else
					{
						ValueReport valueReport = data as ValueReport;
						if (valueReport != null)
						{
							valueReport.ValueSource = e;
							this.chatMessages.Add(valueReport);
							AddEntry(Module.p<string>(612716919), string.Format(Module.q<string>(-1190650431), GetReportItemTitle(e), GetReportItemWidth(e), GetReportItemHeight(e), GetReportItemScale(e), IsReportItemVisible(e) ? Module.t<string>(-1899735521) : string.Empty, valueReport.Label), valueReport);
						}
						else
						{
							AddEntry(Module.s<string>(-1892665417), string.Format(Module.r<string>(-307784664), GetReportItemTitle(e), GetReportItemWidth(e), GetReportItemHeight(e), GetReportItemScale(e), IsReportItemVisible(e) ? Module.q<string>(384180778) : string.Empty), null);
						}
					}
				}
			}
		}
		// This runs for every removed entry, whichever branch matched above.
		this.formatter.RecordUsage(styleId, e);
	}

	private void HandleEntryActivated(object sender, DataEventArgs e)
	{
		if (InvokeRequired)
		{
			BeginInvoke(new Action(() => HandleEntryActivated(sender, e)));
			return;
		}
		AddEntry(Module.s<string>(-1892665417), Module.r<string>(1217776369) + GetReportItemText(e), null);
	}

	private void HandleEntrySelected(object sender, DataEventArgs e)
	{
	}

	private void HandleMessagePosted(object sender, string e)
	{
		if (InvokeRequired)
		{
			BeginInvoke(new Action(() => HandleMessagePosted(sender, e)));
			return;
		}
		AddEntry(Module.s<string>(-1892665417), e, null);
	}

	private void HandleEntryUpdated(object sender, DataEventArgs e)
	{
	}

	private void HandleMessageReceived(object sender, Tuple<string, string> e)
	{
		// Item1 becomes the level and Item2 the message; unlike the bot handlers, this one calls
		// AddEntry on the raising thread.
		AddEntry(e.Item1, e.Item2, null);
	}

	private void AddEntry(string level, string message, ReportBase param = null)
	{
		// Level and message are passed as Serilog template arguments. Adding to rooms raises its
		// CollectionChanged, which OnRoomsChanged handles until the form closes.
		Log.Information(Module.r<string>(1204778367), level, message);
		this.rooms.Add(new LogEntry(level, message, param));
	}

	private void HandleContextMenuOpening(object sender, EventArgs e)
	{
		// The menu must be tagged with a Chatter before opening; otherwise an exception is thrown.
		// The chatter is enabled when that control is unchecked, and disabled when it is checked.
		Chatter chatter = this.contextMenu.Tag as Chatter;
		if (chatter == null)
		{
			throw new ArgumentNullException(Module.r<string>(-1191926079));
		}
		this.catalog.SetEnabled(chatter, !_EmIUo8pEKvvewleGLLyupJBcLiM.Checked);
	}
}
