/*
 * Connects a main window to a controller's events and routes each event's data onto the UI thread
 * before any control is touched. Most handlers copy their arguments into a small state object. If
 * the call arrives off the UI thread, they post that object's method with BeginInvoke. Otherwise
 * they update the page list, the dialog or the buttons directly. SubscribeHandlers and
 * UnsubscribeHandlers attach and detach the same fourteen controller handlers. LoadImage downloads
 * an image and renders it as a 48x48 circular bitmap, falling back to a bundled bitmap on any
 * failure.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Net;
using System.Windows.Forms;
using GraphicsUnit = System.Drawing.GraphicsUnit;

public partial class MainForm : Form
{
    /// <summary>
    /// Attaches the controller handlers, then sets the initial state of the about and help
    /// controls.
    /// </summary>
    private void SubscribeHandlers()
    {
        controller.MessageReceived += HandleMessageReceived;
        controller.Faulted += OnChoiceAdded;
        controller.DisplayChanged += OnDisplayChanged;
        controller.ProgressChanged += OnProgressChanged;
        controller.Started += OnStarted;
        controller.Stopped += OnStopped;
        controller.ValueChanged += OnValueChanged;
        controller.Reset += OnControllerReset;
        controller.Completed2 += OnResumeClicked;
        controller.Updated += OnPageChanged;
        controller.ChoiceUpdated += OnChoiceUpdated;
        controller.Faulted2 += OnStartClicked;
        controller.Closed += OnPauseClicked;
        controller.StatusChanged += OnItemActivated;

        //setup userinterface
        aboutOkButton.Enabled = false;
        aboutUpdateButton.Enabled = false;
        aboutSupportButton.Enabled = false;

        helpImage.Image = LocalizedResources.BitmapResource3;
        helpImage.Refresh();

        // Both fonts take the system message-box font family, so they follow the OS font, at 12pt
        // bold and 8pt.
        headerLabel.Font = new Font(SystemFonts.MessageBoxFont.FontFamily, 12f, FontStyle.Bold);
        helpTitleLabel.Font = new Font(SystemFonts.MessageBoxFont.FontFamily, 8f);

        // Each call adds these click handlers again, so calling SubscribeHandlers twice runs each
        // handler twice per click.
        aboutOkButton.Click += SaveSettingsAsync;
        aboutUpdateButton.Click += StartCheckingAsync;
        aboutSupportButton.Click += RefreshInstancesAsync;
        aboutCloseButton.Click += RunRefreshAsync;
        aboutLinkButton.Click += OnAboutLinkClicked;
    }

    /// <summary>
    /// Removes exactly the fourteen controller handlers added in SubscribeHandlers; the order of
    /// the -= lines does not matter.
    /// </summary>
    private void UnsubscribeHandlers()
    {
        controller.MessageReceived -= HandleMessageReceived;
        controller.Faulted -= OnChoiceAdded;
        controller.Faulted2 -= OnStartClicked;
        controller.ProgressChanged -= OnProgressChanged;
        controller.Started -= OnStarted;
        controller.Stopped -= OnStopped;
        controller.ValueChanged -= OnValueChanged;
        controller.Closed -= OnPauseClicked;
        controller.StatusChanged -= OnItemActivated;
        controller.ChoiceUpdated -= OnChoiceUpdated;
        controller.Reset -= OnControllerReset;
        controller.Updated -= OnPageChanged;
        controller.Completed2 -= OnResumeClicked;
        controller.DisplayChanged -= OnDisplayChanged;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private Bitmap LoadImage(string fileUri)
    {
        // Ends as either the rendered circle or the fallback bitmap from the catch block.
        var resultImage = (Bitmap)null;

        try
        {
            var webRequest = WebRequest.Create(fileUri);
            using (var webResponse = webRequest.GetResponse())
            using (var stream = webResponse.GetResponseStream())
            {
                var backupImage = Image.FromStream(stream);

                // The size is fixed regardless of the source. A 200x100 source is stretched into
                // 48x48, because the full source rectangle is drawn into destRect without keeping
                // the aspect ratio.
                var imageWidth = 48;
                var imageHeight = 48;

                var destRect = new Rectangle(0, 0, imageWidth, imageHeight);
                resultImage = new Bitmap(imageWidth, imageHeight, PixelFormat.Format32bppArgb);
                // Copies the source DPI so the pixel-unit drawing below maps one to one.
                resultImage.SetResolution(backupImage.HorizontalResolution, backupImage.VerticalResolution);

                using (var graphics = Graphics.FromImage(resultImage))
                {
                    using (var path = new GraphicsPath())
                    {
                        graphics.SmoothingMode = SmoothingMode.HighQuality;
                        graphics.InterpolationMode = InterpolationMode.HighQualityBilinear;
                        graphics.CompositingQuality = CompositingQuality.HighQuality;

                        // An ellipse inside a square is a circle. Clipping to it leaves the
                        // corners of the new 32bpp ARGB bitmap transparent.
                        path.AddEllipse(0, 0, imageWidth, imageHeight);
                        graphics.SetClip(path, CombineMode.Replace);

                        using (var wrapMode = new ImageAttributes())
                        {
                            // Mirrored tiling gives the scaler real edge pixels to sample, so the
                            // border does not blend with transparent black.
                            wrapMode.SetWrapMode(WrapMode.TileFlipXY);

                            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

                            graphics.DrawImage(backupImage, destRect, 0, 0, backupImage.Width, backupImage.Height,
                                GraphicsUnit.Pixel, wrapMode);
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
            // Any failure, whether network, decoding or drawing, is logged and replaced by the
            // bundled bitmap.
            LogError(Module.t<string>(-1112931406));
            resultImage = LocalizedResources.BitmapResource3;
        }

        return resultImage;
    }

    /// <summary>
    /// Hooked to the controller's Faulted event. The state object carries the arguments so the
    /// posted delegate can replay them on the UI thread.
    /// </summary>
    private void OnChoiceAdded(object sender, DialogueChoice choice)
    {
        var state = new AddItemState();
        state.Owner = this;
        state.Sender = sender;
        state.Node = choice;

        if (RequiresInvoke())
        {
            BeginInvoke(new Action(state.RunNodeAction));
            // Returns right after posting, so pageList is never touched from a worker thread.
            return;
        }

        var listItem = new CharacterListItem(state.Node);
        pageList.Items.Add(listItem);
    }

    private void OnChoiceUpdated(object sender, DialogueChoice choice)
    {
        var context = new NodeEventContext();
        context.Owner = this;
        context.Sender = sender;
        context.Node = choice;

        if (RequiresInvoke())
        {
            BeginInvoke(new Action(context.RaiseNodeEvent));
            return;
        }

        // Scans the items in order and passes only the first item whose Model matches the choice
        // to AddListItem. If nothing matches, nothing changes.
        foreach (CharacterListItem listItem in pageList.Items)
        {
            if (listItem.Model != context.Node)
            {
                continue;
            }

            AddListItem(listItem, true);
            return;
        }
    }

    private void OnDisplayChanged(object sender, DisplayUpdateEventArgs e)
    {
        var updater = new DisplayUpdater();
        updater.Host = this;
        updater.Source = e;
        // Always posts, even on the UI thread, so the display update runs later from the message
        // loop.
        BeginInvoke(new Action(updater.UpdateDisplay));
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void OnProgressChanged(object sender, StatusEventArgs e)
    {
        var state = new ProgressChangedState();
        state.Host = this;
        state.Items = sender;
        state.Binder = e;

        if (RequiresInvoke())
        {
            BeginInvoke(new Action(state.BindItems));
            return;
        }

        // Logs the primary text before the enabled check, so every status is logged, including
        // ones that show no dialog.
        LogError(GetTextPrimary(state.Binder));

        if (!IsSourceEnabled(state.Binder))
        {
            return;
        }

        // A dialog is shown only while layoutState is null, so a second status arriving during a
        // countdown skips the dialog.
        if (layoutState == null)
        {
            layoutState = new MessageDialog();
            layoutState.ShowCountdownMessage(this, GetTextSecondary(state.Binder), GetTextPrimary(state.Binder),
                MessageBoxIcon.Hand, 10);
            layoutState = null;
        }

        // After any dialog, the close button is re-enabled with new text.
        aboutCloseButton.Text = Module.q<string>(919337113);
        aboutCloseButton.Enabled = true;
    }

    private void OnStarted(object sender, EventArgs e)
    {
        // Started and Stopped are always posted, not checked with RequiresInvoke.
        BeginInvoke(new Action(StopSpeaking));
    }

    private void OnStopped(object sender, EventArgs e)
    {
        BeginInvoke(new Action(ResetSkipButton));
    }

    private void OnValueChanged(object sender, ChatCommandHandler.CountdownEventArgs e)
    {
        var state = new PageChangedState();
        state.RunState = e;
        state.Host = this;
        // Passes the countdown arguments into the state object and runs its timer method on the UI
        // thread.
        BeginInvoke(new Action(state.RunStatusTimer));
    }
}
