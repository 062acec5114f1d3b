/*
 * Nested helpers for MainForm2: an async state machine that awaits a Task<bool> from a host member
 * and then the Task from host._RkGaqjoBwAmgfOWxHmvtNJZsmFy(true); a singleton of small delegate
 * targets that read AudioDeviceSource values or build TreeNode and EventNode objects; two closures
 * that start a one-second Windows Forms timer and relabel a button; and a closure that binds a
 * ChatUser row under the form's lock. Each helper reaches the form through its Owner or Host
 * field, and Model supplies the flag and count that choose which branch runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Threading;

using Timer = System.Windows.Forms.Timer;

public partial class MainForm2 : Form
{
	private partial struct DisconnectStateMachine : IAsyncStateMachine
	{
		/// <summary>
		/// Resumes from State: -1 on first entry starts the Task&lt;bool&gt; call, 0 resumes after
		/// it, and 1 resumes after the second Task; -2 marks the machine finished. The second call
		/// starts only after the first result is read, so a fault in the first task skips it and
		/// goes to SetException.
		/// </summary>
		void IAsyncStateMachine.MoveNext()
		{
			int num = State;
			MainForm2 host = Host;
			try
			{
				TaskAwaiter awaiter;
				if (num == 1)
				{
					awaiter = _etF9w6m53CDIDi3JQ5XOzzvIASP;
					// The stored awaiter is reset before use so the struct keeps no reference to
					// the finished task.
					_etF9w6m53CDIDi3JQ5XOzzvIASP = default(TaskAwaiter);
					State = -1;
				}
				else
				{
					TaskAwaiter<bool> boolAwaiter;
					if (num == 0)
					{
						boolAwaiter = BoolAwaiter;
						BoolAwaiter = default(TaskAwaiter<bool>);
						State = -1;
					}
					else
					{
						boolAwaiter = host._9LjdPcke2QVsYK6TeuYL2d24sSF._ZnkLUbXAtqHemLA0aDmvUiNi7Z7().GetAwaiter();
						if (!boolAwaiter.IsCompleted)
						{
							State = 0;
							BoolAwaiter = boolAwaiter;
							// Suspends here; the builder calls MoveNext again when the task
							// completes, and State 0 routes that call to the resume branch above.
							Builder.AwaitUnsafeOnCompleted(ref boolAwaiter, ref this);
							return;
						}
					}
					// The bool value is discarded, but GetResult still rethrows any exception the
					// task ended with.
					boolAwaiter.GetResult();
					awaiter = GetTaskAwaiter(host._RkGaqjoBwAmgfOWxHmvtNJZsmFy(true));
					if (!awaiter.IsCompleted)
					{
						State = 1;
						_etF9w6m53CDIDi3JQ5XOzzvIASP = awaiter;
						Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
						return;
					}
				}
				awaiter.GetResult();
			}
			catch (Exception exception)
			{
				// Set to -2 on both the exception and success paths, so a completed machine is
				// never resumed.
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
			Builder.SetStateMachine(stateMachine);
		}

		internal static TaskAwaiter GetTaskAwaiter(Task b)
		{
			return b.GetAwaiter();
		}
	}

	/// <summary>
	/// Singleton whose instance methods match the signatures of the static delegate fields below,
	/// so any field can point at a method on Instance.
	/// </summary>
	[Serializable]
	private sealed class DelegateCache
	{
		public static readonly DelegateCache Instance = new DelegateCache();

		public static Func<Speaker.bot.Enums.EventString, EventNode> ToEventWrapper;

		public static Func<AudioDeviceSource, bool> IsIdMissing;

		public static Func<AudioDeviceSource, bool> IsFlagClear;

		public static Func<AudioDeviceSource, bool> IsFlagSet;

		public static Func<AudioDeviceSource, string> GetItemTag;

		public static Func<AudioDeviceSource, bool> IsDisabledItem;

		public static Func<AudioDeviceSource, bool> IsHiddenItem;

		public static Func<AudioDeviceSource, bool> IsMarkedItem;

		public static Func<AudioDeviceSource, string> GetItemLabel;

		public static Func<VoiceCommand, TreeNode> CommandNodeSelector;

		public static Func<Character, TreeNode> NameNodeSelector;

		public static Func<ChatUser, TreeNode> NamedNodeSelector;

		public static Func<AudioDeviceSource, bool> IsPlainItem;

		public static Func<AudioDeviceSource, string> GetItemDisplay;

		public static EventHandler StartClickedHandler;

		public static EventHandler StopClickedHandler;

		public static EventHandler RefreshClickedHandler;

		public static EventHandler SaveClickedHandler;

		public static EventHandler ExitClickedHandler;

		public static Func<AudioDeviceSource, bool> IsPendingItem;

		public static Func<AudioDeviceSource, string> GetPendingLabel;

		public static Func<CatalogEntry, string> GetCaption;

		public static Func<string, string> GetKeyText;

		public static Func<string, string> GetValueText;

		public static Func<CatalogEntry, string> GetNodeCaption;

		internal EventNode CreateEventWrapper(Speaker.bot.Enums.EventString b)
		{
			return new EventNode(b);
		}

		/// <summary>
		/// True only when the device source returns no id at all.
		/// </summary>
		internal bool LacksOptionalId(AudioDeviceSource b)
		{
			return !GetOptionalId(b).HasValue;
		}

		/// <summary>
		/// True for null as well as for any non-empty Guid, because comparing a null Guid? with
		/// Guid.Empty is unequal.
		/// </summary>
		internal bool HasEmptyGuidId(AudioDeviceSource b)
		{
			return GetOptionalId(b) != Guid.Empty;
		}

		/// <summary>
		/// Negates the device-source marker read through ReadMarker.
		/// </summary>
		internal bool HasNoFlag(AudioDeviceSource b)
		{
			return !ReadMarker(b);
		}

		internal string GetIdText(AudioDeviceSource b)
		{
			return ReadLabel(b);
		}

		internal bool HasNoIdentifier(AudioDeviceSource b)
		{
			return !GetOptionalId(b).HasValue;
		}

		/// <summary>
		/// Same result as HasEmptyGuidId: null or any non-empty Guid gives true.
		/// </summary>
		internal bool HasNonEmptyGuid(AudioDeviceSource b)
		{
			return GetOptionalId(b) != Guid.Empty;
		}

		internal bool HasNoMarker(AudioDeviceSource b)
		{
			return !ReadMarker(b);
		}

		internal string GetIdentifierText(AudioDeviceSource b)
		{
			return ReadLabel(b);
		}

		/// <summary>
		/// Builds a TreeNode whose text is the command string; GetNameNode and GetNamedNode do the
		/// same with Name.
		/// </summary>
		internal TreeNode GetCommandNode(VoiceCommand b)
		{
			return CreateTreeNode(b.Command);
		}

		internal TreeNode GetNameNode(Character b)
		{
			return CreateTreeNode(b.Name);
		}

		internal TreeNode GetNamedNode(ChatUser b)
		{
			return CreateTreeNode(b.Name);
		}

		internal bool LacksMarkerItem(AudioDeviceSource b)
		{
			return !ReadMarker(b);
		}

		internal string GetItemName(AudioDeviceSource b)
		{
			return ReadLabel(b);
		}

		/// <summary>
		/// Each click handler ignores sender and args and only forwards a fixed message through
		/// ShowMessage to Logger2.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnStartClicked(object b, EventArgs x)
		{
			ShowMessage(Module.p<string>(1996421190));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnStopClicked(object b, EventArgs x)
		{
			ShowMessage(Module.r<string>(844122784));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnRefreshClicked(object b, EventArgs x)
		{
			ShowMessage(Module.p<string>(1646709412));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnSaveClicked(object b, EventArgs x)
		{
			ShowMessage(Module.p<string>(1621812871));
		}

		internal void OnExitClicked(object b, EventArgs x)
		{
			ShowMessage(ArchiveBuilder._kt0BG5KNYUmayM5LC1wAkOXEXsj);
		}

		internal bool LacksMarkerEntry(AudioDeviceSource b)
		{
			return !ReadMarker(b);
		}

		internal string GetEntryName(AudioDeviceSource b)
		{
			return ReadLabel(b);
		}

		internal string GetWrapperText(CatalogEntry b)
		{
			return ReadWrapperText(b);
		}

		/// <summary>
		/// Identity function; EchoText below does the same.
		/// </summary>
		internal string PassThroughText(string b)
		{
			return b;
		}

		internal string EchoText(string b)
		{
			return b;
		}

		/// <summary>
		/// Uses the entry's own ToString, not the text read by ReadWrapperText.
		/// </summary>
		internal string GetWrapperValue(CatalogEntry b)
		{
			return ToText(b);
		}

		internal static Guid? GetOptionalId(AudioDeviceSource b)
		{
			return b._2S7B6PKXQu8MEVrJ0ql8y5xTHbq();
		}

		internal static bool ReadMarker(AudioDeviceSource b)
		{
			return b._GPXoaTIDrzcFCryYkHSLnmNXUcr();
		}

		internal static string ReadLabel(AudioDeviceSource b)
		{
			return b._ASCE7PIulmRFTAdAlFh7GlxsBhI();
		}

		internal static TreeNode CreateTreeNode(string b)
		{
			return new TreeNode(b);
		}

		internal static void ShowMessage(string b)
		{
			Logger2._ZOOCLeJj76otxrlL8ogPdNEM3vW(b);
		}

		internal static string ReadWrapperText(CatalogEntry b)
		{
			return b._xSjmuQj9hpxXP6dbVNByTvhMNvd();
		}

		/// <summary>
		/// Calls ToString directly, so a null argument throws NullReferenceException.
		/// </summary>
		internal static string ToText(object b)
		{
			return b.ToString();
		}
	}

	private sealed class EventSelection
	{
		public VoiceItem Owner;

		/// <summary>
		/// Lifted Guid? equality: true when both values are null or both hold the same Guid, false
		/// when only one is null.
		/// </summary>
		internal bool MatchesVoice(ProfileWrapper b)
		{
			Guid? voice = Owner._e4oTPxaRKEP4uK8zBcDsh3PWLmB.Voice;
			Guid? deviceId = b.DeviceId;
			return voice == deviceId;
		}
	}

	private sealed class SelectionState
	{
		public PageLoader._ritkdtarRvft3iM7fj07KUlljmc Model;

		public MainForm2 Owner;

		/// <summary>
		/// When the model flag is set, detaches the retry handler, copies the model count into
		/// retryCount, creates and starts a timer that calls OnRetryTick, and shows the count on
		/// disconnectButton2; otherwise the button gets a fixed text.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void RunStatusSequence()
		{
			if (Model._hYMNeg3aMtwCFlTWxZutbrcYn1e)
			{
				Owner.DetachRetryHandler();
				Owner.retryCount = Model._lDYdrV6Z2QxJ9D4nx4gyBD80Ex;
				Owner._eQ34PHWCvIEfeJtbfIFbRlluZHuA = true;
				// A new Timer object is stored in the form field on every call that takes this
				// branch.
				Owner._90vUBiNJtlSOfYw1ezUJtj4fy9I = CreateTimer();
				// Interval is in milliseconds, so OnRetryTick fires about once per second on the
				// UI thread.
				SetTimerInterval(Owner._90vUBiNJtlSOfYw1ezUJtj4fy9I, 1000);
				AddTimerTick(Owner._90vUBiNJtlSOfYw1ezUJtj4fy9I, Owner.OnRetryTick);
				StartTimer(Owner._90vUBiNJtlSOfYw1ezUJtj4fy9I);
				// The format string receives retryCount as its single argument, for example a
				// count of 5 fills the first placeholder with 5.
				SetControlText(Owner.disconnectButton2, FormatText(Module.p<string>(2117955540), Owner.retryCount));
			}
			else
			{
				SetControlText(Owner.disconnectButton2, Module.s<string>(-1369388344));
			}
			// Runs on both branches, so the button's enabled state follows the connection client's
			// flag whatever the model says.
			SetControlEnabled(Owner.disconnectButton2, Owner.connectionClient._ZlQNQcL9pb8lYG2viTVyINEw9Fi);
		}

		internal static Timer CreateTimer()
		{
			return new Timer();
		}

		internal static void SetTimerInterval(Timer b, int x)
		{
			b.Interval = x;
		}

		internal static void AddTimerTick(Timer b, EventHandler x)
		{
			b.Tick += x;
		}

		internal static void StartTimer(Timer b)
		{
			b.Start();
		}

		internal static string FormatText(string b, object x)
		{
			return string.Format(b, x);
		}

		internal static void SetControlText(Control b, string x)
		{
			b.Text = x;
		}

		internal static void SetControlEnabled(Control b, bool x)
		{
			b.Enabled = x;
		}
	}

	private sealed class RowActivationState
	{
		public PageLoader._ritkdtarRvft3iM7fj07KUlljmc Model;

		public MainForm2 Owner;

		/// <summary>
		/// Same sequence as RunStatusSequence, but applied to connectButton, selectedVolume, the
		/// poll handler and OnPollTick.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void RunSecondaryStatusSequence()
		{
			if (Model._hYMNeg3aMtwCFlTWxZutbrcYn1e)
			{
				Owner.DetachPollHandler();
				// The model count becomes selectedVolume, which is then shown in the button text
				// below.
				Owner.selectedVolume = Model._lDYdrV6Z2QxJ9D4nx4gyBD80Ex;
				Owner._ScTjrjeAaDJLnUw6ihbpU84ULb3 = true;
				Owner._33Asv5nafqaYfTEmmGUFMmH6v5A = CreateTimer();
				SetTimerInterval(Owner._33Asv5nafqaYfTEmmGUFMmH6v5A, 1000);
				AddTimerTick(Owner._33Asv5nafqaYfTEmmGUFMmH6v5A, Owner.OnPollTick);
				StartTimer(Owner._33Asv5nafqaYfTEmmGUFMmH6v5A);
				SetControlText(Owner.connectButton, FormatText(Module.s<string>(-1253631963), Owner.selectedVolume));
			}
			else
			{
				SetControlText(Owner.connectButton, Module.r<string>(-1562114645));
			}
			// Enabled is set after either branch, from the same connection client flag used for
			// disconnectButton2.
			SetControlEnabled(Owner.connectButton, Owner.connectionClient._ZlQNQcL9pb8lYG2viTVyINEw9Fi);
		}

		internal static Timer CreateTimer()
		{
			return new Timer();
		}

		internal static void SetTimerInterval(Timer b, int x)
		{
			b.Interval = x;
		}

		internal static void AddTimerTick(Timer b, EventHandler x)
		{
			b.Tick += x;
		}

		internal static void StartTimer(Timer b)
		{
			b.Start();
		}

		internal static string FormatText(string b, object x)
		{
			return string.Format(b, x);
		}

		internal static void SetControlText(Control b, string x)
		{
			b.Text = x;
		}

		internal static void SetControlEnabled(Control b, bool x)
		{
			b.Enabled = x;
		}
	}

	private sealed class _PpE9aX5h76HKsIdx2QpxTrsXoBo
	{
		public MainForm2 Owner;

		public ChatUser Node;

		/// <summary>
		/// Binds the captured ChatUser row while holding the form's syncLock, so it cannot run
		/// alongside other code that holds the same lock.
		/// </summary>
		internal void RunLockedAction()
		{
			object syncLock = Owner.syncLock;
			bool lockTaken = false;
			try
			{
				// lockTaken records whether the monitor was acquired, and the finally block
				// releases it only in that case, even if BindViewerRow throws.
				Monitor.Enter(syncLock, ref lockTaken);
				Owner.BindViewerRow(Node);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(syncLock);
				}
			}
		}
	}

	private sealed partial class LockedItemsApplier
	{
		/// <summary>
		/// Form whose state the applier works on.
		/// </summary>
		public MainForm2 Owner;

		/// <summary>
		/// ChatUser items held for the applier.
		/// </summary>
		public IList<ChatUser> Items;
	}
}
