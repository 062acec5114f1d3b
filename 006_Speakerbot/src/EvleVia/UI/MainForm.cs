using Speaker.bot.Enums;
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

public partial class MainForm : Form
{
    private sealed partial class TextChangeWatcher
    {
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

            Bitmap image = form.DownloadThumbnail(source.GetName());
            form.previewBox.SizeMode = PictureBoxSizeMode.Normal;
            form.previewBox.Image = image;
            form.titleLabel.Text = source.GetText();

            string detail = "";
            if (source.IsReady())
            {
                detail = "";
            }

            if (source.IsEmpty())
            {
                detail = "";
            }

            form.detailLabel.Text = detail;
            form.closeButton.Text = "";
            form.closeButton.Enabled = true;
            form.cancelButton.Enabled = false;
        }
    }

    private sealed class ProgressState
    {
        public PageLoader.SpeakerStatus config;
        public MainForm owner;

        internal void RunStatusSequence()
        {
            if (config.IsActive)
            {
                owner.StopCountdownTimer();
                owner.retryCount = config.Priority;
                owner.countdownTimer = new Timer();
                owner.countdownTimer.Interval = 1000;
                owner.countdownTimer.Tick += owner.OnPendingCountChanged;
                owner.countdownTimer.Start();
                owner.isLoaded = true;
                owner.saveButton2.Text = string.Format("", owner.retryCount);
            }
            else
            {
                owner.saveButton2.Text = "";
            }

            owner.saveButton2.Enabled = owner.source.IsEditable;
        }
    }

    private async Task ShowSettingsDialogAsync(bool isEnabled)
    {
        var notifier = new MessageNotifier();
        notifier.Owner = this;
        notifier.IsMuted = isEnabled;
        notifier.OptionsDialog = new MainForm2(settings, appState, appServices);
        notifier.OptionsDialog.ReleaseSelected += AddStatusLabel;

        await notifier.OptionsDialog.RunAsync(notifier.ShowMessage);

        notifier.OptionsDialog.ReleaseSelected -= AddStatusLabel;
        notifier.OptionsDialog.Dispose();
    }

    private async void ReloadVoices()
    {
        await LoadVoicesAsync(true);
    }
}
