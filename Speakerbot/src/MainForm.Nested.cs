using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Speaker.bot.Enums;

public partial class MainForm : Form
{
	private partial struct AsyncWorkflow : IAsyncStateMachine
	{
		/// <summary>
		/// Drives an async sequence as a resumable state machine: it first awaits
		/// streamerBotClient.ReceiveAsync(), then awaits ShowSettingsDialogAsync(isEnabled: true).
		/// State 0 means it is resuming after the first await and state 1 after the second. Any
		/// other value starts from the top. When an await is still pending, the awaiter is parked
		/// in a field and Builder schedules MoveNext to run again. State -2 marks completion or
		/// failure.
		/// </summary>
		void IAsyncStateMachine.MoveNext()
		{
			int state = State;
			MainForm owner = Owner;
			try
			{
				if (state != 1)
				{
					TaskAwaiter<bool> initAwaiter;
					// Reaching here with state 0 skips the ReceiveAsync call, so the client is
					// only asked to receive once per run.
					if (state != 0)
					{
						initAwaiter = owner.streamerBotClient.ReceiveAsync().GetAwaiter();
						if (!initAwaiter.IsCompleted)
						{
							State = 0;
							boolAwaiter = initAwaiter;
							Builder.AwaitUnsafeOnCompleted(ref initAwaiter, ref this);
							return;
						}
					}
					else
					{
						// Restore the parked awaiter, clear its field, and reset State to -1 so
						// that a later MoveNext does not resume the same await a second time.
						initAwaiter = boolAwaiter;
						boolAwaiter = default(TaskAwaiter<bool>);
						State = -1;
					}
					// GetResult rethrows any failure from ReceiveAsync into the catch below; the
					// bool it yields is discarded, so the settings dialog opens whatever the
					// result.
					initAwaiter.GetResult();
					TaskAwaiter loadAwaiter = GetTaskAwaiter(owner.ShowSettingsDialogAsync(isEnabled: true));
					if (!loadAwaiter.IsCompleted)
					{
						State = 1;
						taskAwaiter = loadAwaiter;
						Builder.AwaitUnsafeOnCompleted(ref loadAwaiter, ref this);
						return;
					}
					loadAwaiter.GetResult();
				}
				else
				{
					TaskAwaiter loadAwaiter = taskAwaiter;
					taskAwaiter = default(TaskAwaiter);
					State = -1;
					loadAwaiter.GetResult();
				}
			}
			catch (Exception exception)
			{
				// Both this path and normal completion set -2 before touching Builder, so the
				// machine cannot be resumed once its task is settled.
				State = -2;
				Builder.SetException(exception);
				return;
			}
			State = -2;
			Builder.SetResult();
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			// Hands the builder the boxed copy of this struct, so later resumptions update that
			// copy and not a stale one.
			Builder.SetStateMachine(stateMachine);
		}

		internal static TaskAwaiter GetTaskAwaiter(Task b)
		{
			return b.GetAwaiter();
		}
	}

	[Serializable]
	private sealed class DelegateCache
	{
		/// <summary>
		/// One shared instance whose methods back the static delegate fields declared below.
		/// </summary>
		public static readonly DelegateCache Instance = new DelegateCache();

		public static Func<EventString, EventTreeNode> EventWrapperSelector;

		public static Func<NamedItem, bool> HasNoGuidFilter;

		public static Func<NamedItem, bool> IsNotDisabledFilter;

		public static Func<NamedItem, bool> IsNotHiddenFilter;

		public static Func<NamedItem, string> NameTextSelector;

		public static Func<NamedItem, bool> HasNoIdentifierFilter;

		public static Func<NamedItem, bool> IsNotVisibleFilter;

		public static Func<NamedItem, bool> IsNotLockedFilter;

		public static Func<NamedItem, string> LabelSelector;

		public static Func<VoiceCommand, TreeNode> CommandNodeSelector;

		public static Func<Character, TreeNode> NameNodeSelector;

		public static Func<Viewer, TreeNode> EntryNodeSelector;

		public static Func<NamedItem, bool> IsNotSelectedFilter;

		public static Func<NamedItem, string> TitleSelector;

		public static EventHandler OnStartHandler;

		public static EventHandler OnStopHandler;

		public static EventHandler OnTickHandler;

		public static EventHandler OnClosedHandler;

		public static EventHandler OnLoadHandler;

		public static Func<NamedItem, bool> IsNotMutedFilter;

		public static Func<NamedItem, string> CaptionSelector;

		public static Func<VoiceInfo, string> ItemTextSelector;

		public static Func<string, string> FirstIdentity;

		public static Func<string, string> SecondIdentity;

		public static Func<VoiceInfo, string> DisplayTextSelector;

		internal EventTreeNode CreateEventNode(EventString eventString)
		{
			return new EventTreeNode(eventString);
		}

		/// <summary>
		/// True only when Id holds no value.
		/// </summary>
		internal bool HasNoDeviceId(NamedItem device)
		{
			return !device.Id.HasValue;
		}

		/// <summary>
		/// Id is compared through a lifted comparison, so a null Id is also reported as not equal
		/// and returns true.
		/// </summary>
		internal bool HasNonEmptyDeviceId(NamedItem device)
		{
			return device.Id != Guid.Empty;
		}

		/// <summary>
		/// Returns the SuppressSuffix flag unchanged; the numbered variants below do the same.
		/// </summary>
		internal bool IsDeviceEnabled(NamedItem device)
		{
			return device.SuppressSuffix;
		}

		internal string GetDeviceName(NamedItem device)
		{
			return device.Name;
		}

		internal bool HasNoDeviceId2(NamedItem device)
		{
			return !device.Id.HasValue;
		}

		internal bool HasNonEmptyDeviceId2(NamedItem device)
		{
			return device.Id != Guid.Empty;
		}

		internal bool IsDeviceEnabled2(NamedItem device)
		{
			return device.SuppressSuffix;
		}

		internal string GetDeviceName2(NamedItem device)
		{
			return device.Name;
		}

		internal TreeNode CreateCommandNode(VoiceCommand command)
		{
			// Each node builder labels a new TreeNode with one text field of its item and sets
			// nothing else on it.
			return new TreeNode(command.Command);
		}

		internal TreeNode CreateCharacterNode(Character character)
		{
			return new TreeNode(character.Name);
		}

		internal TreeNode CreateViewerNode(Viewer viewer)
		{
			return new TreeNode(viewer.Name);
		}

		internal bool IsDeviceEnabled3(NamedItem device)
		{
			return device.SuppressSuffix;
		}

		internal string GetDeviceName3(NamedItem device)
		{
			return device.Name;
		}

		/// <summary>
		/// Passes a string fetched from Module to StartProcess with no second argument. The four
		/// link handlers differ only in which entry they fetch.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OpenFirstLink(object sender, EventArgs e)
		{
			StartProcess(Module.s<string>(1914839808), null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OpenSecondLink(object sender, EventArgs e)
		{
			StartProcess(Module.p<string>(-1546167382), null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OpenThirdLink(object sender, EventArgs e)
		{
			StartProcess(Module.t<string>(-1644928634), null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OpenFourthLink(object sender, EventArgs e)
		{
			StartProcess(Module.q<string>(183782761), null);
		}

		internal void OpenSourceDirectory(object sender, EventArgs e)
		{
			// Sends FileArchiver.SourceDirectory through the same StartProcess call as the link
			// handlers.
			StartProcess(FileArchiver.SourceDirectory, null);
		}

		internal bool IsDeviceEnabled4(NamedItem device)
		{
			return device.SuppressSuffix;
		}

		internal string GetDeviceName4(NamedItem device)
		{
			return device.Name;
		}

		internal string GetVoiceName(VoiceInfo voice)
		{
			return voice.Name;
		}

		/// <summary>
		/// Identity projection; the value comes back untouched.
		/// </summary>
		internal string ReturnFirst(string value)
		{
			return value;
		}

		internal string ReturnSecond(string value)
		{
			return value;
		}

		internal string GetVoiceText(VoiceInfo voice)
		{
			// Uses VoiceInfo.ToString(), unlike GetVoiceName, which reads Name.
			return voice.ToString();
		}
	}

	private sealed class SelectionContext
	{
		public SpeechListViewItem Context;

		internal bool MatchesSnapshot(SelectedSpeakerSettings snapshot)
		{
			// Compares the selected entry's Voice with the snapshot's SnapshotAudioDevice. Context
			// must be assigned before this runs.
			return Context.Entry.Voice == snapshot.SnapshotAudioDevice;
		}
	}

	private sealed class SaveState
	{
		public PageLoader.SpeakerStatus Source;

		public MainForm Form;

		/// <summary>
		/// Updates the EventSub reconnect button after that connection closes. With WillReconnect
		/// set, any running countdown is stopped first, so only one timer ticks at a time. A new
		/// one-second timer then counts down from ReconnectSeconds, for example 5, through
		/// OnEventSubCountdownTick. The button shows that count through a format string. Otherwise
		/// it gets fixed text. In both cases the button's Enabled state follows source.IsReady.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void ShowEventSubClosed()
		{
			if (Source.WillReconnect)
			{
				Form.StopEventSubCountdown();
				Form.eventSubCountdownSeconds = Source.ReconnectSeconds;
				Form.eventSubCountdownRunning = true;
				Form.eventSubCountdownTimer = new System.Windows.Forms.Timer();
				Form.eventSubCountdownTimer.Interval = 1000;
				Form.eventSubCountdownTimer.Tick += Form.OnEventSubCountdownTick;
				Form.eventSubCountdownTimer.Start();
				Form.eventSubReconnectButton.Text = string.Format(Module.p<string>(-1175434589), Form.eventSubCountdownSeconds);
			}
			else
			{
				Form.eventSubReconnectButton.Text = Module.q<string>(1824293085);
			}
			Form.eventSubReconnectButton.Enabled = Form.source.IsReady;
		}
	}

	private sealed class SecondTimerSetup
	{
		public PageLoader.SpeakerStatus Source;

		public MainForm Form;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void ShowChatClosed()
		{
			if (Source.WillReconnect)
			{
				Form.StopChatCountdown();
				Form.chatCountdownSeconds = Source.ReconnectSeconds;
				Form.chatCountdownRunning = true;
				Form.chatCountdownTimer = new System.Windows.Forms.Timer();
				Form.chatCountdownTimer.Interval = 1000;
				Form.chatCountdownTimer.Tick += Form.OnChatCountdownTick;
				Form.chatCountdownTimer.Start();
				Form.chatReconnectButton.Text = string.Format(Module.p<string>(-1175434589), Form.chatCountdownSeconds);
			}
			else
			{
				Form.chatReconnectButton.Text = Module.q<string>(1824293085);
			}
			Form.chatReconnectButton.Enabled = Form.source.IsReady;
		}
	}

	private sealed class LockedAction
	{
		public MainForm Form;

		public Viewer Item;

		internal void ShowDetails()
		{
			// Holding the pendingSelection lock means ShowViewerDetails runs one at a time with
			// any other code that locks that same object.
			lock (Form.pendingSelection)
			{
				Form.ShowViewerDetails(Item);
			}
		}
	}

	private sealed partial class ViewerListClosure
	{
		public MainForm Form;

		public IList<Viewer> Items;
	}
}
