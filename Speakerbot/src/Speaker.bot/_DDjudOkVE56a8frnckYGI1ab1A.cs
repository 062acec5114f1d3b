/*
 * Refreshes the page loader. It loads channel options from the settings store, or creates
 * defaults, and applies the label and value. It then authorizes or validates, fetches the current
 * page and raises PageLoaded. Finally it awaits the background loop, runs three follow-up loads
 * together and starts a five-minute refresh timer.
 */
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Timer = System.Timers.Timer;
using System.Timers;

public partial class PageLoader
{
	private async Task RefreshAsync(bool silent)
	{
		isDisposed = false;
		if (!settingsStore.TryGet(WellKnownIds.ChannelOptions, out options))
		{
			options = new ChannelInfo2();
		}
		options.SetLabel(settings.Label);
		options.SetValue(settings.Value);
		if (string.IsNullOrEmpty(options.GetText()))
		{
			// If the text is empty during a silent refresh, the method returns without attempting
			// authorization.
			if (silent || !await AuthorizeAsync())
			{
				return;
			}
		}
		else if (!await ValidateAsync(false))
		{
			return;
		}
		Log.Information(StringTable.s<string>(396315393));
		PageQueue info = (await ExecuteAsync<PageQueue>(FetchPageAsync).ConfigureAwait(continueOnCapturedContext: false));
		currentPage = info;
		Log.Information(StringTable.t<string>(-1414496552) + currentPage.GetIdentifier() + StringTable.q<string>(2136240044));
		isInitialized = true;
		this.PageLoaded?.Invoke(this, currentPage);
		// The loop task is created only once, so later refreshes await the same task.
		if (loopTask == null)
		{
			loopTask = Task.Run(RunLoopAsync);
		}
		await loopTask;
		await Task.WhenAll(LoadStateAsync(), StopAsync(), LoadExtrasAsync()).ConfigureAwait(continueOnCapturedContext: false);
		refreshTimer = new Timer();
		Timer obj = refreshTimer;
		TimeSpan timeSpan = TimeSpan.FromMinutes(5.0);
		// Five minutes sets an Interval of 300000 milliseconds.
		obj.Interval = timeSpan.TotalMilliseconds;
		refreshTimer.Elapsed += OnRefreshTimerElapsed;
		refreshTimer.Start();
	}
}
