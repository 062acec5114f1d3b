/*
 * Compares the stored last-run version with the current one and, on an upgrade, looks up a
 * matching entry and applies its settings on the UI thread. It also opens the update dialog with
 * its events wired to this form, and drains the viewer channel into the UI one batch at a time.
 */
using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using Semver;

public partial class MainForm : Form
{
	private async Task CheckLastVersionAsync()
	{
		SettingsApplier applier = new SettingsApplier();
		applier.Owner = this;
		try
		{
			SemVersion lastVersion;
			if (string.IsNullOrEmpty(settings.LastVersion))
			{
				lastVersion = SemVersion.Parse(Module.q<string>(-706570101), SemVersionStyles.Strict);
			}
			else
			{
				lastVersion = SemVersion.Parse(settings.LastVersion, SemVersionStyles.Strict);
			}
			// A negative precedence comparison means the stored version is older, for example
			// 1.2.0 against 1.3.0.
			if (lastVersion.ComparePrecedenceTo(Program.CurrentVersion) < 0)
			{
				ActionEntry resultFromUpdate = await versionActions.FindAsync(Program.CurrentVersion.ToString()).ConfigureAwait(continueOnCapturedContext: false);
				applier.Entry = resultFromUpdate;
				if (applier.Entry != null && !string.IsNullOrEmpty(applier.Entry.GetDisplayName()))
				{
					// BeginInvoke is used because the awaited lookup used ConfigureAwait(false),
					// so this code may not be on the UI thread.
					BeginInvoke(new Action(applier.ApplySettings));
				}
			}
			// This is skipped when parsing or the lookup throws, since the exception jumps past
			// it.
			settings.LastVersion = Program.CurrentVersion.ToString();
		}
		catch (VersionParseException)
		{
		}
		catch (ChannelException)
		{
		}
	}

	private async Task OpenUpdateFormAsync(bool showOnStart)
	{
		StatusUpdater self = new StatusUpdater();
		self.Owner = this;
		self.IsEnabled = showOnStart;
		IValueSource<UpdateForm> requiredService = Program.Services.GetRequiredService<IValueSource<UpdateForm>>();
		self.Dialog = requiredService.Resolve();
		self.Dialog.ChannelChanged += OnChannelChanged;
		self.Dialog.FormClosed += OnFormClosed;
		await self.Dialog.LoadChannelsAsync(new Action<string>(self.UpdateStatus)).ConfigureAwait(continueOnCapturedContext: false);
	}

	private async Task ReadViewersAsync()
	{
		while (await viewerChannel.Reader.WaitToReadAsync(default(CancellationToken)))
		{
			ChannelState self = new ChannelState();
			self.Owner = this;
			// TryRead writes each batch straight into the Participants field of the one
			// ChannelState created per wake-up.
			while (viewerChannel.Reader.TryRead(out self.Participants))
			{
				Invoke(new Action(self.SynchronizeRows));
				Application.DoEvents();
			}
		}
	}

	private async void RequestRefresh()
	{
		await RefreshAsync(true);
	}
}
