/*
 * Part of the main form: two async refresh routines and nested helper classes that supply delegate
 * bodies. The helpers include name comparisons, label and tree-node projections, device-info
 * predicates and menu click handlers that send text to the speech logger. The last three classes
 * capture the form plus a sender and node, so a parameterless method can later call back into the
 * form with them.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;

public partial class MainForm : System.Windows.Forms.Form {
	/// <summary>
	/// Completes when the connection service call, made with false, completes.
	/// </summary>
	private async Task RefreshConnectionAsync() {
		await this.connectionService._HmXU0SJ9FIebg46A3fhCoASAqVY(false);
	}

	/// <summary>
	/// The first awaited call finishes before reconnecting, and channels load only after the
	/// reconnect. Loading is skipped only when the version is prerelease and the flag on the same
	/// object is false.
	/// </summary>
	private async Task RefreshAsync() {
		await this._SrmolAs2a2S3Y0GEnW9zvavDOR._p3TchNkdp9pfxZqrxRrLSvSaEchA();
		await this.ReconnectAsync(true);
		if (!HeadlessServiceHost.AppVersion.IsPrerelease || this._SrmolAs2a2S3Y0GEnW9zvavDOR._26O1xiqyTzM3aCSXhCQCABCZ7Ik) {
			await this.LoadChannelsAsync();
		}
	}

	/// <summary>
	/// Holds no state, so the single shared Instance serves every delegate built from these
	/// methods.
	/// </summary>
	private sealed class Lambdas {
		public static readonly Lambdas Instance = new Lambdas();

		/// <summary>
		/// string.CompareTo is culture-sensitive, and a null b.Name throws. A non-null name
		/// compared with a null one returns 1, so null names sort first.
		/// </summary>
		internal int CompareNames(IListItem b, IListItem x) {
			return CompareStrings(b.Name, x.Name);
		}

		internal string GetCommandLabel(_nR1q6Ub7J8ReT2gsuQDhAolaPIj b) {
			return ToText(ToCommandLabel(b));
		}

		internal string GetCommandText(_nR1q6Ub7J8ReT2gsuQDhAolaPIj b) {
			return ToText(ToCommandLabel(b));
		}

		internal EventNode WrapEvent(Speaker.bot.Enums.EventString b) {
			return new EventNode(b);
		}

		/// <summary>
		/// A null voice id yields true; any Guid, Guid.Empty included, yields false.
		/// </summary>
		internal bool HasNoVoiceId(DeviceInfo b) {
			return !GetVoiceId(b).HasValue;
		}

		/// <summary>
		/// Lifted comparison: a null id differs from Guid.Empty, so null yields true and only
		/// Guid.Empty yields false.
		/// </summary>
		internal bool IsVoiceIdSet(DeviceInfo b) {
			return GetVoiceId(b) != Guid.Empty;
		}

		internal bool IsStableVersion(DeviceInfo b) {
			return !IsPrerelease(b);
		}

		internal string GetSpeakerName(DeviceInfo b) {
			return ReadSpeakerName(b);
		}

		internal bool HasNoSpeakerVoice(DeviceInfo b) {
			return !GetVoiceId(b).HasValue;
		}

		internal bool IsVoiceIdEmpty(DeviceInfo b) {
			return GetVoiceId(b) != Guid.Empty;
		}

		internal bool IsNotPrereleaseVersion(DeviceInfo b) {
			return !IsPrerelease(b);
		}

		internal string GetSpeakerLabel(DeviceInfo b) {
			return ReadSpeakerName(b);
		}

		internal TreeNode ToTreeNodeFromCommand(VoiceCommand b) {
			return CreateTreeNode(b.Command);
		}

		internal TreeNode ToTreeNodeFromSpeaker(DialogueChoice b) {
			return CreateTreeNode(b.Name);
		}

		internal TreeNode ToTreeNodeFromVoice(Chatter b) {
			return CreateTreeNode(b.Name);
		}

		internal bool IsReleasedVersion(DeviceInfo b) {
			return !IsPrerelease(b);
		}

		internal string GetVoiceLabel(DeviceInfo b) {
			return ReadSpeakerName(b);
		}

		/// <summary>
		/// The click handlers ignore sender and arguments; each passes one fixed string from the
		/// Module call to the speech logger.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnFirstItemClick(object b, EventArgs x) {
			LogSpeech(Module.q<string>(488351348));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnSecondItemClick(object b, EventArgs x) {
			LogSpeech(Module.p<string>(1735453069));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnThirdItemClick(object b, EventArgs x) {
			LogSpeech(Module.r<string>(-1143538698));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OnFourthItemClick(object b, EventArgs x) {
			LogSpeech(Module.t<string>(-211723500));
		}

		/// <summary>
		/// Reads the staging directory path at click time, not when the handler is attached.
		/// </summary>
		internal void OnStagingDirectoryClick(object b, EventArgs x) {
			LogSpeech(FileArchiver.StagingDirectory);
		}

		internal bool IsFinalVersion(DeviceInfo b) {
			return !IsPrerelease(b);
		}

		internal string GetVoiceDisplayName(DeviceInfo b) {
			return ReadSpeakerName(b);
		}

		internal string GetVoiceOptionText(NamedItem b) {
			return ReadVoiceOption(b);
		}

		/// <summary>
		/// Identity projection for use where a string-to-string selector is required.
		/// </summary>
		internal string PassThroughText(string b) {
			return b;
		}

		internal string PassThroughLabel(string b) {
			return b;
		}

		internal string GetOptionLabel(NamedItem b) {
			return ToStringValue(b);
		}


		/// <summary>
		/// Static helpers shared by the instance methods above, each forwarding to one call on its
		/// argument.
		/// </summary>
		internal static int CompareStrings(string b, string x) {
			return b.CompareTo(x);
		}

		internal static CommandLabel ToCommandLabel(_nR1q6Ub7J8ReT2gsuQDhAolaPIj b) {
			return b._bTVUrTe32KpwVraJqmz2c5pHYOq();
		}

		internal static string ToText(CommandLabel b) {
			return b._1A4COkNXDxXe6eGcldD01xkUeSyA();
		}

		internal static Guid? GetVoiceId(DeviceInfo b) {
			return b._Lz0YA0vfIVJoPGEc0h6gpNCrWTwA();
		}

		internal static bool IsPrerelease(DeviceInfo b) {
			return b._xZ0BGbaInVVe9270lVUQ6mACRNEb();
		}

		internal static string ReadSpeakerName(DeviceInfo b) {
			return b._jUylf2umd5dTGECPAHwUO2f0kHE();
		}

		internal static TreeNode CreateTreeNode(string b) {
			return new TreeNode(b);
		}

		internal static void LogSpeech(string b) {
			SpeechLogger._eA8ns3fZbMPHd2ElofyWbWYeZRY(b);
		}

		internal static string ReadVoiceOption(NamedItem b) {
			return b._KMO7YuZHHZZVCzOjEX7aelbOtVh();
		}

		/// <summary>
		/// Throws if b is null.
		/// </summary>
		internal static string ToStringValue(object b) {
			return b.ToString();
		}
	}

	/// <summary>
	/// Captures the speaker for a filter. Both ids null compares equal, and one null compares
	/// unequal. Speaker must be set first.
	/// </summary>
	private sealed class SelectionContext {
		public CharacterListItem Speaker;

		internal bool IsSameVoice(AudioSourceView b) {
			Guid? x = Speaker.Model.Voice;
			Guid? y = b.Id;
			return x == y;
		}
	}

	/// <summary>
	/// Owner, Sender and Node must be assigned before RunNodeAction runs, since it reads them only
	/// then.
	/// </summary>
	private sealed class AddItemState {
		public MainForm Owner;

		public object Sender;

		public DialogueChoice Node;

		internal void RunNodeAction() {
			Owner._MKcO5rbbAzNMrnkJP8VLsceNasE(Sender, Node);
		}
	}

	/// <summary>
	/// Same captured shape as AddItemState, but it forwards to the form's node-event method.
	/// </summary>
	private sealed class NodeEventContext {
		public MainForm Owner;

		public object Sender;

		public DialogueChoice Node;

		internal void RaiseNodeEvent() {
			Owner._6TeaMabL0VIvUH35LG8UqMHZBnO(Sender, Node);
		}
	}
}
