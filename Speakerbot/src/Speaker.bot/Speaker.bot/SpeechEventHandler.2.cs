/*
 * Raises a status event and starts a periodic timer, sends a set of speech items built from the
 * active viewer's text, and speaks a templated announcement for a community goal contribution.
 * RunAsync raises pageLoadedHandler before its closed and paused checks, so listeners get the
 * state even when the timer stays off. Goal announcements pass three settings checks, queue and
 * log the message, then choose a voice and device before speaking.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Serilog;
using Speaker.bot.Enums;
using Twitch.Common.Enums;

public partial class SpeechEventHandler
{
	public async void RunAsync()
	{
		// Reading the handler once means the null check and the call use the same delegate.
		EventHandler<DisconnectedEventArgs> eventHandler = this.pageLoadedHandler;
		if (eventHandler != null) {
			SpeechEventHandler sender = this;
			DisconnectedEventArgs args = new DisconnectedEventArgs() {
				IsRunning = !this.isPaused
			};
			TimeSpan timeSpan = TimeSpan.FromMilliseconds(this.pingTimer.Interval);
			// The timer interval is in milliseconds, so 30000 gives 30; any fractional second is
			// truncated by the cast.
			args.IntervalSeconds = (int)timeSpan.TotalSeconds;
			eventHandler(sender, args);
		}
		Log.Information("timer start elapsed!");
		if (this.isClosed) {
			return;
		}
		if (this.isPaused) {
			return;
		}
		// When the timer is already running, the handler is detached first so re-adding it below
		// leaves a single Elapsed subscription.
		if (this.pingTimer.Enabled) {
			this.pingTimer.Elapsed -= this.OnPrimaryElapsedAsync;
			this.pingTimer.Stop();
		}
		this.pingTimer.Elapsed += this.OnPrimaryElapsedAsync;
		this.pingTimer.Start();
	}

	private async void SendClosingSummary()
	{
		List<SpeechItem> items = new List<SpeechItem>();
		// Every item below is built from this same string.
		string text = this.activeViewer.GetText().ToString();
		items.Add(new HeaderPair(text, text));
		items.Add(new LabelItem(text));
		items.Add(new NameItem(text));
		items.Add(new ValueItem(text));
		items.Add(new StatusItem(text));
		items.Add(new SummaryItem(text));
		items.Add(new DetailItem(text));
		items.Add(new HeaderItem(text));
		items.Add(new FooterItem(text));
		await this.eventStream.SendItemsAsync(items);
	}

	private async void AnnounceGoalContribution(GoalInfo goal)
	{
		if (!this.settings.Enabled) {
			return;
		}
		if (!this.settings.Events.Speak) {
			return;
		}
		if (!this.settings.Events.CommunityGoal) {
			return;
		}
		// With ConfigureAwait(false), the rest of this method may run on a thread-pool thread.
		Viewer viewer = await this.QueueMessageAsync(goal.GetTitle(), goal.GetDescription(), goal.GetCategory(), default(ViewerRole), default(bool?), true).ConfigureAwait(false);
		this.LogActivity("GoalTTS", string.Format("{0} {1} {2}", goal.GetUrl(), goal.GetCategory(), (object)goal.GetAmount()));
		CampaignSummary<string, string, string, int, int, string> summary = new CampaignSummary<string, string, string, int, int, string>(
			this.GetViewerName(viewer),
			string.Format("{0}", (object)goal.GetAmount()),
			goal.GetUrl(),
			goal.GetTarget(),
			goal.GetProgress(),
			string.Format("{0}", (object)((decimal)goal.GetTotal() / (decimal)goal.GetDivisor())));
		string text = TemplateFormatter.Format(this.settings.Events.GetMessage(EventString.GoalContribution), new object[] { summary });
		VoiceProfile2 voices = this.connectionState.FindVoices(this.settings.Events.Voice, new Guid?[] { this.settings.DefaultVoice });
		if (voices == null) {
			return;
		}
		VoiceProfile3 voice = voices.PickRandomVoice();
		if (VoiceProfile3.AreRoutesEqual(voice, null)) {
			return;
		}
		Guid? deviceGuid = RandomTokenGenerator.CoalesceGuid(voices.AudioDevice, this.settings.OutputDevice.DeviceGuid);
		SpeechRequest2 request = new SpeechRequest2() {
			Name = "Goal " + goal.GetUrl(),
			source = goal,
			voice = voice,
			text = text
		};
		try {
			this.speechEngine.Speak(text, voice, deviceGuid, request, false);
		} catch (SpeechException) {
			Log.Debug(voice.Name + ": FailTTS: " + viewer.Display);
			this.LogActivity("TTSError", voice.Name + ": FailTTS: " + viewer.Display);
		}
	}
}
