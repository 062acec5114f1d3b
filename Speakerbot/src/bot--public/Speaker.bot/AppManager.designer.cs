using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Speaker.Enums;

public partial class MainForm2 : Form
{
	private sealed partial class CollectionChangeContext
	{
		internal void BuildTreeNodes()
		{
			if (GetAction(ChangeArgs) != NotifyCollectionChangedAction.Add)
			{
				return;
			}
			System.Collections.IEnumerator enumerator = GetEnumeratorOf(GetNewItems(ChangeArgs));
			try
			{
				while (MoveToNextItem(enumerator))
				{
					TreeNode node = CreateTreeNode(((LogEntry)GetCurrentItem(enumerator)).DisplayLabel);
					SetBackColor(node, GetNodeCount(GetRootNodes(Owner.logTreeView)) % 2 == 1 ? MainForm2.AlternateRowColor : GetBackColor(node));
					AddTreeNode(GetRootNodes(Owner.logTreeView), node);
					EnsureNodeVisible(node);
				}
			}
			finally
			{
				IDisposable disposable = enumerator as IDisposable;
				if (disposable != null)
				{
					DisposeEnumerator(disposable);
				}
			}
		}

		internal static NotifyCollectionChangedAction GetAction(NotifyCollectionChangedEventArgs b)
		{
			return b.Action;
		}

		internal static System.Collections.IList GetNewItems(NotifyCollectionChangedEventArgs b)
		{
			return b.NewItems;
		}

		internal static System.Collections.IEnumerator GetEnumeratorOf(System.Collections.IEnumerable b)
		{
			return b.GetEnumerator();
		}

		internal static object GetCurrentItem(System.Collections.IEnumerator b)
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

		internal static Color GetBackColor(TreeNode b)
		{
			return b.BackColor;
		}

		internal static void SetBackColor(TreeNode b, Color x)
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

		internal static bool MoveToNextItem(System.Collections.IEnumerator b)
		{
			return b.MoveNext();
		}

		internal static void DisposeEnumerator(IDisposable b)
		{
			b.Dispose();
		}
	}

	private sealed class PropertyChangedRelay
	{
		public MainForm2 Owner;

		public object Sender;

		public PropertyChangedEventArgs ChangeArgs;

		public PropertyChangedRelay()
		{
		}

		internal void RelayPropertyChanged()
		{
			Owner.OnSourcePropertyChanged(Sender, ChangeArgs);
		}

		internal bool MatchesIgnoredProfile(SourceProxy b)
		{
			Guid? ignoredProfile = Owner.settings.IgnoredVoicesProfile;
			Guid? profileId = b.Id;
			return ignoredProfile == profileId;
		}
	}

	private sealed class GuidMatcher
	{
		public Guid? VoiceId;

		public GuidMatcher()
		{
		}

		internal bool MatchesVoiceId(ProfileWrapper b)
		{
			return VoiceId == b.DeviceId;
		}
	}

	private sealed class VoiceToggleRelay
	{
		public MainForm2 Owner;

		public object Sender;

		public EventArgs Args;

		public VoiceToggleRelay()
		{
		}

		internal void RelayEvent()
		{
			Owner.OnVoiceToggleClicked(Sender, Args);
		}

		internal void DisableVoiceType(VoiceType b)
		{
			Owner.voiceTypes.Add(b);
			SetControlEnabled(Owner.voiceTypeControls[b], false);
		}

		internal static void SetControlEnabled(Control b, bool x)
		{
			b.Enabled = x;
		}
	}

	private sealed class ListAddAction
	{
		public MainForm2 Owner;

		public MeasurementItem Item;

		public ListAddAction()
		{
		}

		internal void AddToVoiceList()
		{
			Owner.listeners.Add(Item);
		}
	}

	private sealed class SourceAddClosure
	{
		public MainForm2 Owner;

		public MeasurementItem Source;

		public SourceAddClosure()
		{
		}

		internal void BuildVoiceTree()
		{
			Owner.AttachSource(Source);
			string voiceId = string.Empty;
			SpeechContext speech = GetSourceItem(Source) as SpeechContext;
			if (speech != null)
			{
				voiceId = speech.Voice.Id;
				speech.Source = Source;
				Owner.channels.Add(speech);
				Owner.sourceRegistry.Register(voiceId, Source);
				return;
			}
			VoiceContext voice = GetSourceItem(Source) as VoiceContext;
			if (voice != null)
			{
				voice.Source = Source;
				Owner.channels.Add(voice);
			}
		}

		internal static object GetSourceItem(MeasurementItem b)
		{
			return b.GetContext();
		}
	}

	private sealed class ListBoxLogger
	{
		public MainForm2 Owner;

		public MeasurementItem Source;

		public ListBoxLogger()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void LogVoiceSelection()
		{
			ClearListSelection(Owner.sourceListBox);
			Owner.listeners.Remove(Source);
			SpeechContext speech = GetItem(Source) as SpeechContext;
			if (speech != null)
			{
				Owner.AddLogEntry("Speaker.bot\\VoiceSettings", FormatMessage("Setting Voice Lexicon {0} Modifiers: Speed {1} Pitch {2} Volume {3} Ignored {4} Display Voice {5} {6}", new object[] { GetItemName(Source), GetPitchValue(Source), GetSpeedValue(Source), GetGainValue(Source), HasDescription(Source) ? "Source" : string.Empty, speech.Voice.Display, speech.Language }), speech);
				return;
			}
			EventContext eventContext = GetItem(Source) as EventContext;
			if (eventContext != null)
			{
				Owner.AddLogEntry("Speaker.bot\\SpeechContext", FormatMessage("Setting Voice Lexicon {0} Modifiers: Speed {1} Pitch {2} Volume {3} Ignored {4} Voice Language {5}", new object[] { GetItemName(Source), GetPitchValue(Source), GetSpeedValue(Source), GetGainValue(Source), HasDescription(Source) ? "Source" : string.Empty, eventContext.Language }), eventContext);
				return;
			}
			VoiceContext voice = GetItem(Source) as VoiceContext;
			if (voice != null)
			{
				Owner.AddLogEntry("Speaker.bot\\VoiceContext", FormatMessage("Setting Voice Lexicon {0} Modifiers: Speed {1} Pitch {2} Volume {3} Ignored {4} {5} {6}", new object[] { GetItemName(Source), GetPitchValue(Source), GetSpeedValue(Source), GetGainValue(Source), HasDescription(Source) ? "Source" : string.Empty, voice.Description, voice.Language }), voice);
			}
		}

		internal static void ClearListSelection(ListBox b)
		{
			b.ClearSelected();
		}

		internal static object GetItem(MeasurementItem b)
		{
			return b.GetContext();
		}

		internal static string GetItemName(MeasurementItem b)
		{
			return b.GetName();
		}

		internal static double GetPitchValue(MeasurementItem b)
		{
			return b.GetSpeed();
		}

		internal static double GetSpeedValue(MeasurementItem b)
		{
			return b.GetPitch();
		}

		internal static float GetGainValue(MeasurementItem b)
		{
			return b.GetVolume();
		}

		internal static bool HasDescription(MeasurementItem b)
		{
			return b.IsIgnored();
		}

		internal static string FormatMessage(string b, object[] x)
		{
			return string.Format(b, x);
		}
	}

	private sealed class VoiceIdComparer
	{
		public VoiceListItem Config;

		public VoiceIdComparer()
		{
		}

		internal bool IsSameVoice(ProfileWrapper b)
		{
			return Config.Model.Voice == b.DeviceId;
		}
	}

	private sealed class ProfileHolder
	{
		public SourceProxy Profile;

		public ProfileHolder()
		{
		}

		internal bool MatchesProfileId(VoiceProfile b)
		{
			return b.Id == Profile.Id;
		}
	}

	private sealed class NameHolder
	{
		public string Name;

		public NameHolder()
		{
		}

		internal bool MatchesName(VoiceProfile b)
		{
			return NamesEqual(b.Name, Name);
		}

		internal static bool NamesEqual(string b, string x)
		{
			return string.Equals(b, x);
		}
	}

	private sealed class IdMatcher
	{
		public Guid ExpectedId;

		public IdMatcher()
		{
		}

		internal bool MatchesId(VoiceProfile b)
		{
			return b.Id == ExpectedId;
		}
	}

	private sealed class ActivationState
	{
		public MainForm2 Owner;

		public object Sender;

		public SpeechProfile Args;

		public ActivationState()
		{
		}

		internal void NotifySelectionChanged()
		{
			Owner.OnProfileActivated(Sender, Args);
		}
	}

	private sealed class MessageReceivedClosure
	{
		public MainForm2 Owner;

		public ConnectedArgs Preview;

		public MessageReceivedClosure()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void ShowOverlayRequest()
		{
			Owner.AddLogEntry("Speaker.bot\\MainForm2", "OvrLayRequestReceived", null);
			Bitmap icon = Owner.FetchIcon(GetImagePath(Preview));
			SetPictureSizeMode(Owner.previewPictureBox, PictureBoxSizeMode.Normal);
			SetPictureImage(Owner.previewPictureBox, icon);
			SetControlText(Owner.previewLabel, GetCaption(Preview));
			SetControlText(Owner.cancelButton, "Add Request to Overlay");
			SetControlEnabledState(Owner.cancelButton, true);
			SetControlEnabledState(Owner.declineButton, false);
		}

		internal static string GetImagePath(ConnectedArgs b)
		{
			return b.GetImageUrl();
		}

		internal static void SetPictureSizeMode(PictureBox b, PictureBoxSizeMode x)
		{
			b.SizeMode = x;
		}

		internal static void SetPictureImage(PictureBox b, Image x)
		{
			b.Image = x;
		}

		internal static string GetCaption(ConnectedArgs b)
		{
			return b.GetTitle();
		}

		internal static void SetControlText(Control b, string x)
		{
			b.Text = x;
		}

		internal static void SetControlEnabledState(Control b, bool x)
		{
			b.Enabled = x;
		}
	}

	private sealed partial class SearchContext
	{
		public TextBox NameBox;

		public SearchContext()
		{
		}
	}
}
