using Speaker.Enums;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows.Forms;

public partial class MainForm : Form
{
	private void RefreshPages(object sender, EventArgs e)
	{
		channelList.Clear();
		// A bool key sorts false before true, so devices whose IsNotHidden is false come first,
		// and each group is then ordered by GetHiddenText.
		channelCache.AddRange(bvq(pages).OrderBy<AudioDevice, bool>(ComparisonCache.Instance.IsNotHidden).ThenBy<AudioDevice, string>(ComparisonCache.Instance.GetHiddenText));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
	{
		// Only a close the user starts asks for confirmation; Exit sets isShuttingDown first, so a
		// close raised from there skips the prompt.
		if (!isShuttingDown && settings.Window.CloseConfirmation && bxy(e) == CloseReason.UserClosing)
		{
			MessageDialog dialog = new MessageDialog();
			bool dontAskAgain;
			if (dialog.ShowMessageWithCheckBox(this, bwf(Module.q<string>(750406698), bqp(this)), bwf(Module.q<string>(-1087482985), bqp(this)), Module.s<string>(305658019), MessageBoxIcon.Exclamation, out dontAskAgain) == DialogResult.Cancel)
			{
				// Returning here leaves every handler below still attached, which is consistent
				// with the close not going ahead.
				bxz(e, true);
				return;
			}
			// Ticking the box turns the prompt off for later closes; leaving it unticked keeps it
			// on.
			settings.Window.CloseConfirmation = !dontAskAgain;
		}
		bsc(Module.t<string>(1888439656));
		if (bya(pollTimer2))
		{
			byb(pollTimer2);
			// OnTimerElapsed is removed only when bya reports true for pollTimer2; otherwise
			// pollTimer2 is left as it is.
			byc(pollTimer2, new ElapsedEventHandler(OnTimerElapsed));
		}
		// Detached before the app and connection handlers below, so no log entry added during
		// teardown raises OnUsersChanged.
		userEntries.CollectionChanged -= OnUsersChanged;
		_2RX9QiTVF3NLomTnayoPeEBUjle();
		DetachPageEvents();
		appEvents.SpeechPlaying -= OnPageClicked;
		appEvents.SpeechFinished -= OnPageSelected;
		appEvents.SpeechFailed -= OnPageLoaded;
		appEvents.SpeechQueued -= OnPageAdded;
		appEvents.SpeechProcessed -= OnPageError;
		appEvents.StateChanged -= OnStateChanged;
		appEvents.ErrorOccurred -= OnStatusChanged;
		connection.LogEntryAdded -= OnLogEntryAdded;
		UnsubscribeEvents();
		UnsubscribeClientEvents();
		UnsubscribeNetworkEvents();
		bsc(Module.t<string>(-555438999));
	}

	internal void Exit(string reason)
	{
		// Set before the close starts, because MainForm_FormClosing reads it to decide whether to
		// ask.
		isShuttingDown = true;
		buj(this);
		byd(bwr(), reason);
	}

	private void OnPagesReloaded(object sender, EventArgs e)
	{
		RefreshLists2();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void RunOnUiThread(object sender, EventArgs e)
	{
		_8ibCTWAr8MowrMVAb8Pqt8MzTUi call = new _8ibCTWAr8MowrMVAb8Pqt8MzTUi();
		call.Owner = this;
		call.Sender = sender;
		call.Args = e;
		// When bpc() is true, the captured sender and args are posted through bpd and this call
		// returns. The logging below runs only when bpc() is false.
		if (bpc())
		{
			bpd(this, new Action(call.RaiseEvent));
			return;
		}
		LogMessage(Module.s<string>(1697122126), Module.r<string>(-1980101106));
	}

	private void OnStateChanged(object sender, State state)
	{
	}

	private void OnPageAdded(object sender, EventData e)
	{
		EventInvoker invoker = new EventInvoker();
		invoker.Owner = this;
		invoker.Sender = sender;
		invoker.Args = e;
		if (bpc())
		{
			bpd(this, new Action(invoker._p81MFIB72euwSNps24POtUS4QNg));
			return;
		}
		queueItems.Add(invoker.Args);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnPageError(object sender, EventData e)
	{
		DeferredVoiceCall call = new DeferredVoiceCall();
		call.Owner = this;
		call.Sender = sender;
		call.Args = e;
		if (bpc())
		{
			bpd(this, new Action(call.RunDeferred));
			return;
		}
		bye(pageList2);
		queueItems.Remove(e);
		// This stays empty unless the item is a SpeechRequest3, so every other kind reaches the
		// final call with an empty id.
		string voiceId = string.Empty;
		object item = byf(e);
		SpeechRequest3 request3 = item as SpeechRequest3;
		if (request3 != null)
		{
			request3._YpJFvTe1YM4vdQefrcHg9yP2hnD = e;
			voiceId = request3._kGnjqRHoynASkI2QkRtvGGhAac.Id;
			_Pl6L6aU3canj3voEJ7paCH1hHJN.Add(request3);
			LogMessage(Module.q<string>(105169147), byl(Module.s<string>(-1341397319), new object[] { byg(e), byh(e), byi(e), byj(e), byk(e) ? Module.t<string>(-1482354306) : string.Empty, request3._kGnjqRHoynASkI2QkRtvGGhAac.Display, request3._zGFnYboABTPSjgyMweh6jkRU9KJ }), request3);
		}
		else
		{
			// SpeechRequest2 is logged but, unlike the other matched kinds, is not added to
			// _Pl6L6aU3canj3voEJ7paCH1hHJN.
			SpeechRequest2 request2 = item as SpeechRequest2;
			if (request2 != null)
			{
				request2._YpJFvTe1YM4vdQefrcHg9yP2hnD = e;
				LogMessage(Module.s<string>(1697122126), byl(Module.p<string>(-1645490288), new object[] { byg(e), byh(e), byi(e), byj(e), byk(e) ? Module.p<string>(-1699308376) : string.Empty, request2._zGFnYboABTPSjgyMweh6jkRU9KJ }), request2);
			}
			else
			{
				SpeechRequest request = item as SpeechRequest;
				if (request != null)
				{
					request._YpJFvTe1YM4vdQefrcHg9yP2hnD = e;
					_Pl6L6aU3canj3voEJ7paCH1hHJN.Add(request);
					LogMessage(Module.p<string>(-80072248), byl(Module.q<string>(-1269650809), new object[] { byg(e), byh(e), byi(e), byj(e), byk(e) ? Module.s<string>(1308911278) : string.Empty, request.Id, request._zGFnYboABTPSjgyMweh6jkRU9KJ }), request);
				}
				else
				{
					_7tuPmEblLj9kteCPuMGAvxNtpeg voiceRequest = item as _7tuPmEblLj9kteCPuMGAvxNtpeg;
					if (voiceRequest != null)
					{
						voiceRequest._YpJFvTe1YM4vdQefrcHg9yP2hnD = e;
						_Pl6L6aU3canj3voEJ7paCH1hHJN.Add(voiceRequest);
						LogMessage(Module.p<string>(-80072248), byl(Module.t<string>(650395491), new object[] { byg(e), byh(e), byi(e), byj(e), byk(e) ? Module.r<string>(-953658628) : string.Empty, voiceRequest.Id, voiceRequest._zGFnYboABTPSjgyMweh6jkRU9KJ }), voiceRequest);
					}
					else
					{
						DeviceRequest deviceRequest = item as DeviceRequest;
						if (deviceRequest != null)
						{
							deviceRequest._YpJFvTe1YM4vdQefrcHg9yP2hnD = e;
							LogMessage(Module.s<string>(1697122126), byl(Module.r<string>(988748069), new object[] { byg(e), byh(e), byi(e), byj(e), byk(e) ? Module.p<string>(-1699308376) : string.Empty, deviceRequest._zGFnYboABTPSjgyMweh6jkRU9KJ }), deviceRequest);
							_Pl6L6aU3canj3voEJ7paCH1hHJN.Add(deviceRequest);
						}
						else
						{
							// No type matched, so the entry is logged with no item attached.
							LogMessage(Module.r<string>(-515018660), byl(Module.p<string>(1528960466), new object[] { byg(e), byh(e), byi(e), byj(e), byk(e) ? Module.r<string>(-953658628) : string.Empty }), null);
						}
					}
				}
			}
		}
		_eWxin90kaLe3HGsgCT4bLNCHapd._4Dt9mEeLQpKcbz2N9Hz47UMt6Xu(voiceId, e);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnPageLoaded(object sender, EventData e)
	{
		DeferredPageCall call = new DeferredPageCall();
		call.Owner = this;
		call.Sender = sender;
		call.Args = e;
		if (bpc())
		{
			bpd(this, new Action(call.RunDeferred));
			return;
		}
		LogMessage(Module.r<string>(-515018660), bwf(Module.p<string>(1261450571), bym(call.Args)));
	}

	private void OnPageSelected(object sender, EventData e)
	{
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnStatusChanged(object sender, string text)
	{
		DeferredTextCall call = new DeferredTextCall();
		call.Owner = this;
		call.Sender = sender;
		call.Text = text;
		if (bpc())
		{
			bpd(this, new Action(call.RunDeferred));
			return;
		}
		LogMessage(Module.r<string>(-515018660), call.Text);
	}

	private void OnPageClicked(object sender, EventData e)
	{
	}

	private void OnLogEntryAdded(object sender, Tuple<string, string> entry)
	{
		LogMessage(entry.Item1, entry.Item2);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void LogMessage(string source, string message, ItemCategory item = null)
	{
		// Each message is passed to byn and also added to userEntries, which raises
		// CollectionChanged until the form closes.
		byn(Module.q<string>(2050901750), new object[] { source, message });
		userEntries.Add(new LogEntry(source, message, item));
	}
}
