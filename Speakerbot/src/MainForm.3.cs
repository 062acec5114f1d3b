/*
 * Nested helper classes of MainForm, each holding captured state so that a parameterless method
 * can act on it later. The relay classes store the owner form, a sender and event data, and their
 * Invoke passes those to the matching MainForm handler. The filter classes compare a stored id or
 * name against a list entry. ImageUpdater fills the license panel from an action's arguments, and
 * AsyncTextValidator reports whether a text box changed during a short wait. Every field must be
 * assigned before the method runs, because the fields are read only at call time.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;

public partial class MainForm : System.Windows.Forms.Form
{
	/// <summary>
	/// Matches an AudioSourceView against a stored nullable id.
	/// </summary>
	private sealed class DeviceSelectionContext
	{
		public System.Nullable<System.Guid> CachedId;
		public DeviceSelectionContext()
		{
		}
		internal bool Matches(AudioSourceView b)
		{
			// Under lifted nullable equality, a null CachedId never equals a non-null id, so an
			// unset cache matches no source that has an id.
			return CachedId == b.Id;
		}
	}
	/// <summary>
	/// Owner, Sender and Args are filled in first. Invoke then replays them into HandleShown,
	/// turning an event call into a parameterless callback.
	/// </summary>
	private sealed class FormEventRelay
	{
		public MainForm Owner;
		public object Sender;
		public System.EventArgs Args;
		public FormEventRelay()
		{
		}
		/// <summary>
		/// Reads the fields when called, not when they were assigned, so later changes to them are
		/// seen.
		/// </summary>
		internal void Invoke()
		{
			Owner.HandleShown(Sender, Args);
		}
	}
	private sealed class FormPayloadRelay
	{
		public MainForm Owner;
		public object Sender;
		public DataEventArgs Args;
		public FormPayloadRelay()
		{
		}
		internal void Invoke()
		{
			Owner.HandleEntryLogged(Sender, Args);
		}
	}
	private sealed class FormStateRelay
	{
		public MainForm Owner;
		public object Sender;
		public DataEventArgs Args;
		public FormStateRelay()
		{
		}
		internal void Invoke()
		{
			Owner.HandleEntryRemoved(Sender, Args);
		}
	}
	private sealed class FormActionRelay
	{
		public MainForm Owner;
		public object Sender;
		public DataEventArgs Args;
		public FormActionRelay()
		{
		}
		internal void Invoke()
		{
			Owner.HandleEntryActivated(Sender, Args);
		}
	}
	private sealed class TextUpdateRelay
	{
		public MainForm Owner;
		public object Sender;
		public string Text;
		public TextUpdateRelay()
		{
		}
		internal void Invoke()
		{
			Owner.HandleMessagePosted(Sender, Text);
		}
	}
	/// <summary>
	/// Selects the audio source whose Id equals the voice of the stored list item's model.
	/// </summary>
	private sealed class VoiceIdFilter
	{
		public VoiceListItem Item;
		public VoiceIdFilter()
		{
		}
		internal bool IsVoiceMatch(AudioSourceView b)
		{
			// Item and its Model must be non-null when this runs, since both are dereferenced on
			// every call.
			return Item.Model.Voice == b.Id;
		}
	}
	private sealed class NullableIdCheck
	{
		public ModelWrapper Target;
		public NullableIdCheck()
		{
		}
		internal bool IsIdMatch(NamedEntity b)
		{
			return b.Id == Target.Id;
		}
	}
	/// <summary>
	/// Matches entries by exact name.
	/// </summary>
	private sealed class NameFilter
	{
		public string Name;
		public NameFilter()
		{
		}
		internal bool Matches(NamedEntity b)
		{
			// The static string.Equals is ordinal and case-sensitive, and two null names count as
			// equal, so "Voice" does not match "voice".
			return string.Equals(b.Name, Name);
		}
	}
	private sealed class IdFilter
	{
		public System.Guid TargetId;
		public IdFilter()
		{
		}
		internal bool Matches(NamedEntity b)
		{
			return b.Id == TargetId;
		}
	}
	private sealed class FormDataRelay
	{
		public MainForm Owner;
		public object Sender;
		public AudioSource Data;
		public FormDataRelay()
		{
		}
		internal void Invoke()
		{
			Owner.HandleAudioSourceChanged(Sender, Data);
		}
	}
	private sealed class ConnectionErrorContext
	{
		public MainForm Owner;
		public object Sender;
		public System.EventArgs Args;
		public ConnectionErrorContext()
		{
		}
		internal void Invoke()
		{
			Owner.HandleConnectionFailed(Sender, Args);
		}
	}
	private sealed class ConnectionLostContext
	{
		public MainForm Owner;
		public object Sender;
		public System.EventArgs Args;
		public ConnectionLostContext()
		{
		}
		internal void Invoke()
		{
			Owner.HandleConnectionLost(Sender, Args);
		}
	}
	private sealed class ConnectionStatusContext
	{
		public MainForm Owner;
		public object Sender;
		public System.EventArgs Args;
		public ConnectionStatusContext()
		{
		}
		internal void Invoke()
		{
			Owner.HandleConnectionStatusChanged(Sender, Args);
		}
	}
	private sealed class FormEventArgsRelayD
	{
		public MainForm Owner;
		public object Sender;
		public System.EventArgs Args;
		public FormEventArgsRelayD()
		{
		}
		internal void Invoke()
		{
			Owner.HandleSessionEnded(Sender, Args);
		}
	}
	private sealed class ConnectedContext
	{
		public MainForm Owner;
		public object Sender;
		public System.EventArgs Args;
		public ConnectedContext()
		{
		}
		internal void Invoke()
		{
			Owner.HandleConnected(Sender, Args);
		}
	}
	private sealed class FormEventArgsRelayF
	{
		public MainForm Owner;
		public object Sender;
		public System.EventArgs Args;
		public FormEventArgsRelayF()
		{
		}
		internal void Invoke()
		{
			Owner.HandleClientEvent(Sender, Args);
		}
	}
	/// <summary>
	/// Fills the license panel from an action's source path and label text, then swaps which
	/// buttons are usable.
	/// </summary>
	private sealed class ImageUpdater
	{
		public MainForm Owner;
		public ActionEventArgs Source;
		public ImageUpdater()
		{
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void LoadImage()
		{
			// The log entry is added before any control changes.
			Owner.AddEntry(Module.s<string>(-1597641292), Module.t<string>(-486223200), null);
			System.Drawing.Bitmap b = Owner.LoadBitmap(Source.GetSourcePath());
			// Normal mode draws the bitmap unscaled from the top-left corner, so a large image is
			// clipped rather than shrunk.
			Owner.licenseImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Normal;
			Owner.licenseImage.Image = b;
			Owner.licenseTextLabel.Text = Source.GetLabelText();
			Owner.licenseDeclineButton.Text = Module.s<string>(1369671594);
			// The decline button is enabled and the connect button disabled together, leaving
			// decline as the available action while the license is shown.
			Owner.licenseDeclineButton.Enabled = true;
			Owner.connectButton.Enabled = false;
		}
	}
	private sealed class AsyncTextValidator
	{
		public System.Windows.Forms.TextBox Input;
		public AsyncTextValidator()
		{
		}
		/// <summary>
		/// Snapshots the text, waits 500 ms, then compares. For example, "ab" becoming "abc" during
		/// the delay returns true, meaning a newer edit arrived. Unchanged text returns false.
		/// </summary>
		internal async System.Threading.Tasks.Task<bool> ValidateAsync()
		{
			string inputText = Input.Text;
			// When started on the UI thread, the await resumes there, so the later Input.Text read
			// stays on that thread.
			await System.Threading.Tasks.Task.Delay(500);
			return inputText != Input.Text;
		}
	}
	private sealed class FormEventArgsRelayG
	{
		public MainForm Owner;
		public object Sender;
		public System.EventArgs Args;
		public FormEventArgsRelayG()
		{
		}
		internal void Invoke()
		{
			Owner.OnSignInRequested(Sender, Args);
		}
	}
	private sealed class FormEventArgsRelayH
	{
		public MainForm Owner;
		public object Sender;
		public System.EventArgs Args;
		public FormEventArgsRelayH()
		{
		}
		internal void Invoke()
		{
			Owner.OnConnectionChanged(Sender, Args);
		}
	}
	private sealed class DisconnectContext
	{
		public MainForm Owner;
		public object Sender;
		public System.EventArgs Args;
		public DisconnectContext()
		{
		}
		internal void Invoke()
		{
			Owner.OnDisconnected(Sender, Args);
		}
	}
}
