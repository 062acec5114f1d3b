/*
 * Nested helpers of MainForm that hold captured state for callbacks: predicates that compare a
 * stored Guid with a voice or device id, relays that pass a saved sender and event args on to a
 * form handler, and actions that show dialogs or update the window. UiMarshalHelper.Marshal posts
 * a StatusUpdateContext to the form's UI thread. ApplyStatus then logs the text, swaps the status
 * label on the main tool strip, may show a modal dialog, and starts the poll timer.
 * RoomsChangeContext.SyncNodes turns added log entries into tree nodes with alternating shading.
 * Each helper's fields must be set before its method runs.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Serilog;
using Timer = System.Timers.Timer;

public partial class MainForm : Form {
	/// <summary>
	/// Predicate that checks whether the held profile's voice is the given view's source.
	/// </summary>
	private sealed class RecordHolder {
		public Chatter Profile;

		internal bool ProfileMatchesView(AudioSourceView b)
		{
			// Comparison is on Guid?, so two nulls are equal and a single null is unequal.
			return ((Guid?)Profile.VoiceId) == b.Id;
		}
	}

	/// <summary>
	/// Three predicates share one Owner, so a caller can find the voice commands, dialogue choices
	/// and chatters that point at the same audio source; Owner must be set first or the calls
	/// throw.
	/// </summary>
	private sealed class VoiceMatchContext {
		
		public AudioSource Owner;

		public VoiceMatchContext()
		{
			
		}

		internal bool VoiceMatchesOwner(VoiceCommand b)
		{
			return ((Guid?)b.Voice) == Owner.Id;
		}

		internal bool VoiceMatchesOwnerDevice(DialogueChoice b)
		{
			return ((Guid?)b.Voice) == Owner.Id;
		}

		internal bool ProfileMatchesOwner(Chatter b)
		{
			return ((Guid?)b.VoiceId) == Owner.Id;
		}
	}

	/// <summary>
	/// Same matching as VoiceMatchContext but against a bare DeviceId, plus a check of a device's
	/// audio id against the selected list item's source.
	/// </summary>
	private sealed class DeviceMatchContext {
		
		public Guid DeviceId;

		
		public AudioSourceListItem SourceItem;

		public DeviceMatchContext()
		{
			
		}

		internal bool VoiceMatchesDevice(VoiceCommand b)
		{
			return ((Guid?)b.Voice) == DeviceId;
		}

		internal bool VoiceMatchesDeviceOther(DialogueChoice b)
		{
			return ((Guid?)b.Voice) == DeviceId;
		}

		internal bool ProfileMatchesDevice(Chatter b)
		{
			return ((Guid?)b.VoiceId) == DeviceId;
		}

		internal bool DeviceAudioMatches(DeviceInfo b)
		{
			// Both sides are Guid?, so a device with no id matches a source with no audio device.
			Guid? x = ExtractProfileId(b);
			Guid? y = SourceItem.Source.AudioDevice;
			return x == y;
		}

		internal static Guid? ExtractProfileId(DeviceInfo b)
		{
			return b.GetAudioDeviceId();
		}
	}

	/// <summary>
	/// Captures sender and args so the form handler can be called later as a parameterless
	/// delegate.
	/// </summary>
	private sealed class SenderEventRelay {
		
		public MainForm Form;

		
		public object Sender;

		
		public EventArgs Args;

		public SenderEventRelay()
		{
			
		}

		internal void Relay()
		{
			Form.OnRelayedEvent(Sender, Args);
		}
	}

	private sealed class SenderEventDispatcher {
		
		public MainForm Form;

		
		public object Sender;

		
		public EventArgs Args;

		public SenderEventDispatcher()
		{
			
		}

		internal void Dispatch()
		{
			Form.OnDispatchedEvent(Sender, Args);
		}
	}

	private sealed class SenderEventForwarder {
		
		public MainForm Form;

		
		public object Sender;

		
		public EventArgs Args;

		public SenderEventForwarder()
		{
			
		}

		internal void Forward()
		{
			Form.OnForwardedEvent(Sender, Args);
		}
	}

	/// <summary>
	/// MatchesType keeps only events whose Type equals ExpectedType.
	/// </summary>
	private sealed class EventTypeFilter {
		
		public Speaker.bot.Enums.EventString ExpectedType;

		
		public Func<WeightedEvent, bool> Predicate;

		public EventTypeFilter()
		{
			
		}

		internal bool MatchesType(WeightedEvent b)
		{
			return b.Type == ExpectedType;
		}
	}

	private sealed class DialogShower {
		
		public UpdateForm Target;

		public DialogShower()
		{
			
		}

		/// <summary>
		/// ShowDialog blocks until Target closes; the result is discarded.
		/// </summary>
		internal void ShowTarget()
		{
			ShowDialogOf(Target);
		}

		internal static DialogResult ShowDialogOf(Form b)
		{
			return b.ShowDialog();
		}
	}

	private sealed class ProcessingStarter {
		
		public MainForm Owner;

		
		public MarkdownContent Processor;

		public ProcessingStarter()
		{
			
		}

		internal void Start()
		{
			// A new preview form is created on every call, with the owner form and content passed
			// to RenderDocument.
			MarkdownPreviewForm b = new MarkdownPreviewForm();
			b.RenderDocument(Owner, Processor);
		}
	}

	private sealed class UiMarshalHelper {
		
		public MainForm Owner;

		
		public bool IsFlagged;

		
		public UpdateForm Dialog;

		public UiMarshalHelper()
		{
			
		}

		/// <summary>
		/// Copies the text into a fresh context per call, so each queued update keeps its own
		/// string even if Marshal runs again before the first one executes.
		/// </summary>
		internal void Marshal(string b)
		{
			MainForm.StatusUpdateContext x = new MainForm.StatusUpdateContext();
			
			x.Helper = this;
			x.Text = b;
			// BeginInvoke queues ApplyStatus on the form's UI thread and returns without waiting.
			BeginInvokeOn(Owner, new Action(x.ApplyStatus));
		}

		internal static IAsyncResult BeginInvokeOn(Control b, Delegate x)
		{
			return b.BeginInvoke(x);
		}
	}

	private sealed class StatusUpdateContext {
		
		public string Text;

		
		public MainForm.UiMarshalHelper Helper;

		public StatusUpdateContext()
		{
			
		}

		
		[MethodImpl(MethodImplOptions.NoInlining)]
internal void ApplyStatus()
		{
			// Runs on the UI thread, so it can touch the tool strip directly.
			Helper.Owner.AddEntry(Module.s<string>(1031210137), Concat(Module.t<string>(1387682082), Text), null);
			LogInformation(Concat(Module.p<string>(-454990180), Text));
			// Removing the previous label first keeps at most one status label on the strip; on
			// the first call the field is still null.
			if (Helper.Owner.statusLabel != null)
			{
				RemoveStripItem(GetStripItems(Helper.Owner.mainToolStrip), Helper.Owner.statusLabel);
			}
			Helper.Owner.statusLabel = CreateStripLabel(Concat(Module.q<string>(882570726), Text));
			SetItemAlignment(Helper.Owner.statusLabel, ToolStripItemAlignment.Right);
			// Right-aligned with 10 pixels of right padding so the label doesn't touch the strip
			// edge.
			SetItemPadding(Helper.Owner.statusLabel, new Padding(0, 0, 10, 0));
			AddStripItem(GetStripItems(Helper.Owner.mainToolStrip), Helper.Owner.statusLabel);
			if (Helper.IsFlagged)
			{
				// Modal, so the timer check below waits until this dialog is closed.
				ShowForm(Helper.Dialog);
			}
			// The timer is only started when it is stopped.
			if (!IsTimerEnabled(Helper.Owner.pollTimer))
			{
				StartTimer(Helper.Owner.pollTimer);
			}
		}

		internal static string Concat(string b, string x)
		{
			return b + x;
		}

		internal static void LogInformation(string b)
		{
			Log.Information(b);
		}

		internal static ToolStripItemCollection GetStripItems(ToolStrip b)
		{
			return b.Items;
		}

		internal static void RemoveStripItem(ToolStripItemCollection b, ToolStripItem x)
		{
			b.Remove(x);
		}

		internal static ToolStripLabel CreateStripLabel(string b)
		{
			return new ToolStripLabel(b);
		}

		internal static void SetItemAlignment(ToolStripItem b, ToolStripItemAlignment x)
		{
			b.Alignment = x;
		}

		internal static void SetItemPadding(ToolStripItem b, Padding x)
		{
			b.Padding = x;
		}

		internal static int AddStripItem(ToolStripItemCollection b, ToolStripItem x)
		{
			return b.Add(x);
		}

		internal static DialogResult ShowForm(Form b)
		{
			return b.ShowDialog();
		}

		internal static bool IsTimerEnabled(Timer b)
		{
			return b.Enabled;
		}

		internal static void StartTimer(Timer b)
		{
			b.Start();
		}
	}

	private sealed class RoomsChangeContext {
		
		public NotifyCollectionChangedEventArgs ChangeArgs;

		
		public MainForm Form;

		public RoomsChangeContext()
		{
			
		}

		internal void SyncNodes()
		{
			TreeNode x = default(TreeNode);
			IEnumerator b;
			IDisposable y;
			// Only Add notifications create nodes; every other action is ignored.
			if (GetChangeAction(ChangeArgs) == NotifyCollectionChangedAction.Add)
			{
				b = GetItemsEnumerator(GetNewItems(ChangeArgs));
				try
				{
					while (MoveToNextItem(b))
					{
						x = CreateTreeNode(((LogEntry)GetCurrentItem(b)).FormattedLine);
						// Shading depends on the count before the add: with 3 root nodes the
						// fourth node gets activeColor, with 2 the third keeps its default, so
						// every second row is shaded.
						SetNodeBackColor(x, GetNodeCount(GetRootNodes(Form.channelTree)) % 2 == 1 ? activeColor : GetNodeBackColor(x));
						AddTreeNode(GetRootNodes(Form.channelTree), x);
						// Scrolls the tree so the newest entry is in view.
						EnsureNodeVisible(x);
					}
				}
				finally
				{
					// Disposes the enumerator when it supports it, matching what foreach does.
					y = b as IDisposable;
					if (y != null)
					{
						DisposeItem(y);
					}
				}
			}
		}

		internal static NotifyCollectionChangedAction GetChangeAction(NotifyCollectionChangedEventArgs b)
		{
			return b.Action;
		}

		internal static IList GetNewItems(NotifyCollectionChangedEventArgs b)
		{
			return b.NewItems;
		}

		internal static IEnumerator GetItemsEnumerator(IEnumerable b)
		{
			return b.GetEnumerator();
		}

		internal static object GetCurrentItem(IEnumerator b)
		{
			return b.Current;
		}

		internal static TreeNode CreateTreeNode(string b)
		{
			return new TreeNode(b);
		}

		internal static TreeNodeCollection GetRootNodes(TreeView b)
		{
			return b.Nodes;
		}

		internal static int GetNodeCount(TreeNodeCollection b)
		{
			return b.Count;
		}

		internal static Color GetNodeBackColor(TreeNode b)
		{
			return b.BackColor;
		}

		internal static void SetNodeBackColor(TreeNode b, Color x)
		{
			b.BackColor = x;
		}

		internal static int AddTreeNode(TreeNodeCollection b, TreeNode x)
		{
			return b.Add(x);
		}

		internal static void EnsureNodeVisible(TreeNode b)
		{
			b.EnsureVisible();
		}

		internal static bool MoveToNextItem(IEnumerator b)
		{
			return b.MoveNext();
		}

		internal static void DisposeItem(IDisposable b)
		{
			b.Dispose();
		}
	}

	private sealed class ParticipantChangeContext {
		
		public MainForm Form;

		
		public object Sender;

		
		public PropertyChangedEventArgs Args;

		public ParticipantChangeContext()
		{
			
		}

		internal void Relay()
		{
			Form.OnParticipantPropertyChanged(Sender, Args);
		}

		internal bool IsIgnoredVoice(ModelWrapper b)
		{
			// True when the wrapped model is the voice profile set as ignored in settings.
			return ((Guid?)Form.settings.IgnoredVoicesProfile) == b.Id;
		}
	}
}
