/*
 * Small helper classes each hold the form and the values one callback needs, then act on them when
 * invoked: forwarding thumbnail add or remove calls, filtering weighted events by type, filling
 * the Twitch account panel, and arming the PubSub reconnect countdown. The form-level async
 * routine runs an update check through an UpdateForm, with a MessageNotifier relaying its
 * messages.
 */
using Speaker.bot.Enums;
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

public partial class MainForm : Form
{
    private sealed partial class TextChangeWatcher
    {
        /// <summary>
        /// True only if the text differs after 500 ms; text edited and then restored within that
        /// time counts as unchanged.
        /// </summary>
        internal async Task<bool> WaitForTextChange()
        {
            string textBefore = InputBox.Text;
            await Task.Delay(500);
            return textBefore != InputBox.Text;
        }
    }

    private sealed class EventTypeFilter
    {
        public EventString eventKind;
        public Func<WeightedEvent, bool> matchesEventKindPredicate;

        /// <summary>
        /// Equality test against the stored eventKind; the matchesEventKindPredicate field is not
        /// assigned here.
        /// </summary>
        internal bool MatchesEventKind(WeightedEvent phrase)
        {
            return phrase.Type == eventKind;
        }
    }

    private sealed class ItemAddState
    {
        public MainForm form;
        public object state;
        public Character target;

        /// <summary>
        /// Passes the stored state and target unchanged to the form's handler.
        /// </summary>
        internal void Execute()
        {
            form.OnThumbnailAdded(state, target);
        }
    }

    private sealed class ItemRemoveState
    {
        public MainForm form;
        public object state;
        public Character target;

        internal void Execute()
        {
            form.RemoveThumbnailItem(state, target);
        }
    }

    private sealed class ImageLoader
    {
        public MainForm form;
        public Account source;

        internal void LoadImage()
        {
            form.Log("", "", null);

            Bitmap image = AppResources.ImageAsset3;
            form.previewBox.SizeMode = PictureBoxSizeMode.Normal;
            form.previewBox.Image = image;
            form.titleLabel.Text = source.Display;

            string detail = "";
            // A source that is not a ChatMessage2 yields null here, so neither branch matches and
            // detail keeps its initial value.
            if ((source as ChatMessage2)?.BroadcasterType == "partner")
            {
                detail = "";
            }

            if ((source as ChatMessage2)?.BroadcasterType == "affiliate")
            {
                detail = "";
            }

            form.detailLabel.Text = detail;
            form.twitchConnectButton.Text = "Disconnect";
            form.twitchConnectButton.Enabled = true;
            form.twitchLogOutButton.Enabled = true;
        }
    }

    private sealed class ProgressState
    {
        public PageLoader.SpeakerStatus config;
        public MainForm owner;

        internal void ShowPubSubClosed()
        {
            // The old countdown is stopped first so two timers never tick at once; the new one
            // starts from ReconnectSeconds and ticks once per 1000 ms.
            if (config.WillReconnect)
            {
                owner.StopPubSubCountdown();
                owner.pubSubCountdownSeconds = config.ReconnectSeconds;
                owner.pubSubCountdownTimer = new Timer();
                owner.pubSubCountdownTimer.Interval = 1000;
                owner.pubSubCountdownTimer.Tick += owner.OnPubSubCountdownTick;
                owner.pubSubCountdownTimer.Start();
                owner.pubSubCountdownRunning = true;
                owner.pubSubReconnectButton.Text = string.Format("", owner.pubSubCountdownSeconds);
            }
            else
            {
                owner.pubSubReconnectButton.Text = "";
            }

            // Applied in both branches, so the button is usable only while the source reports
            // ready.
            owner.pubSubReconnectButton.Enabled = owner.source.IsReady;
        }
    }

    private async Task ShowSettingsDialogAsync(bool isEnabled)
    {
        var notifier = new MessageNotifier();
        notifier.Owner = this;
        notifier.IsMuted = isEnabled;
        notifier.OptionsDialog = new UpdateForm(settings, streamerBotClient, tokenStore);
        notifier.OptionsDialog.UpdateChannelChanged += AddStatusLabel;

        await notifier.OptionsDialog.CheckForPatches(notifier.ShowMessage);

        // Unsubscribing after the check keeps repeated calls from stacking handlers on the dialog.
        notifier.OptionsDialog.UpdateChannelChanged -= AddStatusLabel;
        // The dialog is disposed only when hidden; a visible one is still in use.
        if (!notifier.OptionsDialog.Visible)
        {
            notifier.OptionsDialog.Dispose();
        }
    }

    private async void ReloadVoices()
    {
        // Passes true, which becomes the notifier's IsMuted; being async void, callers cannot
        // await this.
        await ShowSettingsDialogAsync(true);
    }
}
