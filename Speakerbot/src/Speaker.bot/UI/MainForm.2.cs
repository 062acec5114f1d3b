/*
 * Nested helper types that each capture an owning MainForm and call arguments, so that a form
 * method can be run later through a parameterless call. Most Deferred and Context classes store
 * Owner, Sender and Args, and their RunDeferred simply forwards them to one MainForm handler. The
 * filter classes expose single-argument Matches predicates that compare a stored id or name
 * against a profile. PictureLoader applies a loaded thumbnail and title to the form's controls,
 * and TextBoxHolder reports whether a text box changed during a short wait.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

public partial class MainForm : Form
{
    /// <summary>
    /// Holds the values for a later OnPageError call; the class name does not determine which
    /// handler is invoked.
    /// </summary>
    private sealed class DeferredVoiceCall
    {
        public MainForm Owner;

        public object Sender;

        public EventData Args;

        /// <summary>
        /// Takes no parameters, so it can be used wherever a parameterless delegate is expected;
        /// Owner must be assigned first, or the call throws a NullReferenceException.
        /// </summary>
        internal void RunDeferred()
        {
            Owner.OnPageError(Sender, Args);
        }
    }

    private sealed class DeferredPageCall
    {
        public MainForm Owner;

        public object Sender;

        public EventData Args;

        internal void RunDeferred()
        {
            Owner.OnPageLoaded(Sender, Args);
        }
    }

    private sealed class DeferredTextCall
    {
        public MainForm Owner;

        public object Sender;

        public string Text;

        internal void RunDeferred()
        {
            // Text is passed to OnStatusChanged unchanged, including when it is null.
            Owner.OnStatusChanged(Sender, Text);
        }
    }

    private sealed class VoiceMatchFilter2
    {
        public VoiceItemView Owner;

        internal bool Matches(ProfileSnapshot profile)
        {
            // True only when the view's Voice.Voice value equals the profile's Id; Owner and its
            // Voice must be set before this runs.
            return Owner.Voice.Voice == profile.Id;
        }
    }

    private sealed class DeviceSelection
    {
        public ItemViewModel Owner;

        internal bool Matches(VoiceProfile profile)
        {
            return profile.Id == Owner.Id;
        }
    }

    private sealed class NameMatchFilter
    {
        public string Name2;

        internal bool Matches(VoiceProfile profile)
        {
            // The static string.Equals compares ordinally and is case-sensitive, so "Voice" and
            // "voice" do not match; two nulls count as equal.
            return string.Equals(profile.Name, Name2);
        }
    }

    private sealed class GuidMatchFilter
    {
        public Guid Id2;

        internal bool Matches(VoiceProfile profile)
        {
            // Guid equality compares values, so any two Guid instances with the same value match.
            return profile.Id == Id2;
        }
    }

    private sealed class ClosePopupState
    {
        public MainForm Owner;

        public object Sender;

        public VoiceProfile2 Args;

        internal void RunDeferred()
        {
            // Forwards the stored VoiceProfile2 to ShowVoicePopup as its second argument.
            Owner.ShowVoicePopup(Sender, Args);
        }
    }

    private sealed class ConnectionLostContext
    {
        public MainForm Owner;

        public object Sender;

        public EventArgs Args;

        internal void RunDeferred()
        {
            Owner.HandleConnectionLost(Sender, Args);
        }
    }

    private sealed class ConnectedContext
    {
        public MainForm Owner;

        public object Sender;

        public EventArgs Args;

        internal void RunDeferred()
        {
            Owner.HandleStatusChanged(Sender, Args);
        }
    }

    private sealed class ConnectErrorContext
    {
        public MainForm Owner;

        public object Sender;

        public EventArgs Args;

        internal void RunDeferred()
        {
            Owner.OnConnectError(Sender, Args);
        }
    }

    private sealed class DeferredStartEvent
    {
        public MainForm Owner;

        public object Sender;

        public EventArgs Args;

        internal void RunDeferred()
        {
            Owner.HandleReconnecting(Sender, Args);
        }
    }

    private sealed class DeferredStopEvent
    {
        public MainForm Owner;

        public object Sender;

        public EventArgs Args;

        internal void RunDeferred()
        {
            Owner.HandleReconnectFailed(Sender, Args);
        }
    }

    private sealed class DeferredResizeEvent
    {
        public MainForm Owner;

        public object Sender;

        public EventArgs Args;

        internal void RunDeferred()
        {
            Owner.OnFormResized(Sender, Args);
        }
    }

    private sealed class PictureLoader
    {
        public MainForm Owner;

        public ConnectionStateEventArgs Item;

        internal void LoadPicture()
        {
            // Step order matters: the message is logged, the thumbnail is loaded from the item's
            // name, and only then are the controls updated.
            Owner.LogMessage("", "", null);

            Bitmap thumbnail = Owner.LoadThumbnail(Item.GetName());

            // In Normal mode the image is drawn unscaled at the top-left corner, so a thumbnail
            // larger than the box is clipped.
            Owner.logoPictureBox2.SizeMode = PictureBoxSizeMode.Normal;
            Owner.logoPictureBox2.Image = thumbnail;
            Owner.titleLabel.Text = Item.GetTitle();

            // The action button is enabled and the close button is disabled, which leaves the
            // action button as the only one of the two the user can press.
            Owner.actionButton.Text = "";
            Owner.actionButton.Enabled = true;

            Owner.closeButton.Enabled = false;
        }
    }

    private sealed class TextBoxHolder
    {
        public TextBox InputBox;

        internal async Task<bool> CheckInputAsync()
        {
            // Compares the text before and after a 500 ms wait; typing "ab" then "abc" returns
            // true, while a change that is reverted within the window returns false.
            string previousText = InputBox.Text;
            await Task.Delay(500);
            return previousText != InputBox.Text;
        }
    }

    private sealed class DeferredClickEvent
    {
        public MainForm Owner;

        public object Sender;

        public EventArgs Args;

        internal void RunDeferred()
        {
            // Forwards to OnConnectRequested with the stored sender and arguments.
            Owner.OnConnectRequested(Sender, Args);
        }
    }

    private sealed class DeferredFormEvent
    {
        public MainForm Owner;

        public object Sender;

        public EventArgs Args;

        internal void RunDeferred()
        {
            Owner.OnDisconnected(Sender, Args);
        }
    }

    private sealed class DeferredStartupEvent
    {
        public MainForm Owner;

        public object Sender;

        public EventArgs Args;

        internal void RunDeferred()
        {
            Owner.OnConnecting(Sender, Args);
        }
    }

    private sealed class DeferredShownEvent
    {
        public MainForm Owner;

        public object Sender;

        public EventArgs Args;

        internal void RunDeferred()
        {
            // Forwards to OnSessionError; as with the other holders, all fields must be set before
            // the call.
            Owner.OnSessionError(Sender, Args);
        }
    }
}
