/*
 * A Windows Forms dialog that lets the user pick an update channel, download that channel's
 * release package, verify it and install it in place. CheckForUpdates has to finish before the
 * form is shown, because OnLoad reads the release dictionary, the channel list and the current
 * release that it fills. The update button does two jobs, chosen by updateReady: first it
 * downloads on a pool thread, with Downloader callbacks that hop back to the UI thread. Once the
 * download is verified, it installs: the current work files are zipped, the package is extracted
 * to a staging folder, old files are moved to a per-version backup folder, staged files are moved
 * in, and the program restarts itself. A nested form renders the release notes as HTML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Markdig;
using Serilog;

public class MainForm2 : Form {
    /// <summary>
    /// Its UpdateChannel holds the chosen channel name and is written back when the user picks a
    /// channel, or when the saved channel is not on offer.
    /// </summary>
    readonly TtsSettings _updates;
    readonly ReleaseClient _client;
    readonly TokenStore2 _tokenStore;

    /// <summary>
    /// Set only after the downloaded file passes verification; from then on the update button
    /// installs instead of downloading.
    /// </summary>
    bool updateReady;
    /// <summary>
    /// True while a download runs, so Cancel signals the token instead of closing the form.
    /// </summary>
    bool downloading;
    /// <summary>
    /// While true, OnClosing refuses to close the window; ResetButtons clears it, or the install
    /// clears it just before restarting.
    /// </summary>
    bool busy;
    /// <summary>
    /// Keyed by channel name ("Stable", "Beta", "Alpha"); filled by CheckForUpdates.
    /// </summary>
    Dictionary<string, ActionDescriptor> _availableReleases;
    ActionDescriptor _currentRelease;
    /// <summary>
    /// A new source is made for each download, and the finished, failed and aborted handlers set it
    /// back to null.
    /// </summary>
    CancellationTokenSource _cancelTokenSource;

    public event EventHandler<string> ReleaseSelected;

    /// <summary>
    /// Holds the channel names shown in the combo box, in the order Stable, Beta, Alpha, built by
    /// CheckForUpdates and read in OnLoad.
    /// </summary>
    readonly List<string> _updateLog = new List<string>();

    private IContainer components = null;
    private Label statusLabel;
    private Label label1;
    private Label updatesLabel;
    private ProgressBar updatePercentage;
    private Button updateButton;
    private Button cancelButton;
    private Label progressLabel;
    private Label channelLabel;
    private ComboBox updateChannel;
    private LinkLabel releaseNotes;
    private TableLayoutPanel releasePanel;

    /// <summary>
    /// Staging folder for the extracted package; it is emptied before each extraction and deleted
    /// after a successful install.
    /// </summary>
    string ExtractDirectory => Path.Combine(FileArchiver.WorkDirectory, "update");

    /// <summary>
    /// One folder per running version, so a second install from the same version clears what the
    /// first one backed up.
    /// </summary>
    string BackupDirectory => Path.Combine(FileArchiver.WorkDirectory, string.Format("backup_{0}", Bootstrap.CurrentVersion));

    public MainForm2(TtsSettings updates, ReleaseClient client, TokenStore2 tokenStore) {
        _updates = updates;
        // Must run before the handlers below are attached, since it is what creates the controls.
        InitializeComponent();

        _client = client;
        _tokenStore = tokenStore;

        StartPosition = FormStartPosition.CenterParent;
        Owner = Bootstrap.MainForm;

        // The 0–100 range suits download percentages; each install phase later swaps Maximum for
        // its own file count.
        updatePercentage.Minimum = 0;
        updatePercentage.Maximum = 100;
        updatePercentage.Value = 0;

        updateButton.Click += UpdateButton_OnClick;
        cancelButton.Click += Cancel_OnClick;

        progressLabel.Text = string.Empty;
        updateChannel.SelectionChangeCommitted += ChannelOnSelectionChangeCommitted;
        label1.Text = $"Speaker.bot {Bootstrap.CurrentVersion} Updater";
        releaseNotes.LinkClicked += ReleaseNotesOnLinkClicked;
    }

    /// <summary>
    /// SelectionChangeCommitted fires only on a user's choice, not when OnLoad sets SelectedItem in
    /// code, so loading raises no ReleaseSelected event.
    /// </summary>
    void ChannelOnSelectionChangeCommitted(object sender, EventArgs eventArgs) {
        _updates.UpdateChannel = updateChannel.SelectedItem.ToString();

        _currentRelease = _availableReleases[_updates.UpdateChannel];
        updatesLabel.Text = $"Latest version: {_currentRelease.GetVersionName()} (released {_currentRelease.GetPublishedDate()})";

        if (_currentRelease.IsNewerThan(Bootstrap.CurrentVersion)) {
            statusLabel.Text = "There are updates available";
            Log.Information("Update available: " + _currentRelease.GetVersionName());
            updateButton.Enabled = true;
            // Listeners get the version name when the channel offers something newer than the
            // running build, and null otherwise.
            ReleaseSelected?.Invoke(this, _currentRelease.GetVersionName());
            return;
        }

        statusLabel.Text = "Select a release from the list and click Update";
        updateButton.Enabled = false;
        ReleaseSelected?.Invoke(this, null);
    }

    /// <summary>
    /// Returns false only when the client throws ReleaseCheckException; any other exception reaches
    /// the caller. After ConfigureAwait(false) the rest may run off the UI thread, which is why no
    /// control is touched here.
    /// </summary>
    public async Task<bool> CheckForUpdates(Action<string> log = null) {
        try {
            _availableReleases = await _client.GetActionsAsync().ConfigureAwait(false);
        } catch (ReleaseCheckException) {
            return false;
        }

        _updateLog.Add("Stable");

        if (_availableReleases.Keys.Contains("Beta")) {
            _updateLog.Add("Beta");
        }

        if (_availableReleases.Keys.Contains("Alpha")) {
            _updateLog.Add("Alpha");
        }

        // A saved channel that the server no longer offers falls back to Stable, both here and in
        // the persisted setting.
        if (!_availableReleases.Keys.Contains(_updates.UpdateChannel)) {
            _updates.UpdateChannel = "Stable";
        }

        _currentRelease = _availableReleases[_updates.UpdateChannel];

        // The log callback receives a version name only when that release is newer than the
        // running one; the ?. guards a null entry.
        if (log != null && _currentRelease?.IsNewerThan(Bootstrap.CurrentVersion) == true) {
            log(_currentRelease.GetVersionName());
        }

        return true;
    }

    protected override void OnLoad(EventArgs e) {
        base.OnLoad(e);

        updateChannel.Items.Clear();
        updateChannel.Items.AddRange(_updateLog.Cast<object>().ToArray());

        // If the saved channel is not in the list, index 0 is Stable, because Stable is always
        // added first.
        if (!_updateLog.Contains(_updates.UpdateChannel)) {
            updateChannel.SelectedIndex = 0;
            _updates.UpdateChannel = "Stable";
        } else {
            updateChannel.SelectedItem = _updates.UpdateChannel;
        }

        // With only Stable available, there is nothing to choose, so the combo box is disabled.
        if (updateChannel.Items.Count == 1) {
            updateChannel.Enabled = false;
        }

        updatesLabel.Text = $"Latest version: {_currentRelease.GetVersionName()} (released {_currentRelease.GetPublishedDate()})";
        // Puts the link 6 pixels past the label's right edge; with the designer's label (Left 0,
        // Width 109) that is 115.
        releaseNotes.Left = updatesLabel.Left + updatesLabel.Width + 6;
        releaseNotes.Visible = true;

        if (_currentRelease.IsNewerThan(Bootstrap.CurrentVersion)) {
            statusLabel.Text = "There are updates available";
            Log.Information("Update available: " + _currentRelease.GetVersionName());
            updateButton.Enabled = true;
            return;
        }

        statusLabel.Text = "Speaker.bot is up to date!";
        updateButton.Enabled = false;
    }

    protected override void OnClosing(CancelEventArgs e) {
        base.OnClosing(e);

        // Closing is blocked while a download or install is in progress, including the Close call
        // in Cancel_OnClick.
        if (busy) {
            e.Cancel = true;
        }
    }

    void Cancel_OnClick(object sender, EventArgs e) {
        cancelButton.Enabled = false;

        // During a download, the cancel is only signalled; the aborted or canceled path then
        // resets the buttons.
        if (downloading) {
            _cancelTokenSource?.Cancel();
            return;
        }

        Close();
    }

    void UpdateButton_OnClick(object sender, EventArgs e) {
        // Both buttons are disabled first so a second click cannot start a second download or
        // install.
        updateButton.Enabled = false;
        cancelButton.Enabled = false;

        if (!updateReady) {
            updateButton.Text = "Downloading...";
            downloading = true;
            cancelButton.Enabled = true;
            // Exceptions that escape DownloadUpdateAsync itself, such as a failure resolving the
            // URL, are logged and routed to OnDownloadFailed by this fault-only continuation.
            Task.Run(DownloadUpdateAsync).ContinueWith(t => {
                Log.Error("Failed to download the update: {Exception}", t.Exception);
                OnDownloadFailed();
            }, TaskContinuationOptions.OnlyOnFaulted);
        } else {
            updateButton.Text = "Installing...";
            Task.Run(InstallUpdateAsync);
        }
    }

    private void ReleaseNotesOnLinkClicked(object sender, LinkLabelLinkClickedEventArgs linkLabelLinkClickedEventArgs) {
        // A new window is built on each click and shown modally over this form.
        var form = new ReleaseNotesForm();
        form.ShowNotes(this, _currentRelease);
    }

    async Task DownloadUpdateAsync() {
        busy = true;
        _cancelTokenSource = new CancellationTokenSource();
        // A stale file from an earlier attempt is deleted so the download starts from an empty
        // target.
        var downloadFile = FileArchiver.CombineWithWork(_currentRelease.GetFileName());

        if (File.Exists(downloadFile)) {
            File.Delete(downloadFile);
        }

        // The asset name is turned into the download URL by the client before Downloader starts.
        var url = await _client.GetResponseTextAsync(_currentRelease.GetAssetName());

        using (var downloader = new Downloader(url, downloadFile, null, _cancelTokenSource.Token)) {
            // This runs on a pool thread, so the label must be set through Invoke.
            Invoke(new Action(() => progressLabel.Text = "Starting download..."));
            downloader.SetProgressHandler(new Downloader.ProgressHandler(OnDownloadProgress));
            downloader.SetFailureHandler(new Downloader.FailureHandler(OnDownloadFailed));
            downloader.SetCancelHandler(new Downloader.CancelHandler(OnDownloadAborted));
            downloader.SetCompletionHandler(new Downloader.CompletionHandler(OnDownloadFinished));

            try {
                await downloader.StartDownload();
            } catch (TaskCanceledException) {
                Log.Information("Update canceled");
                downloading = false;
                ResetButtons("Download");
            }
        }
    }

    void OnDownloadFinished() {
        // Downloader may call back from any thread, so the handler re-queues itself on the UI
        // thread and returns.
        if (InvokeRequired) {
            BeginInvoke(new Action(OnDownloadFinished));
            return;
        }

        cancelButton.Enabled = false;
        downloading = false;
        _cancelTokenSource = null;

        // Verification decides the next step: a failure resets the button to "Download" with
        // updateReady still false, and a pass switches the button to "Install".
        if (!_currentRelease.VerifyFile(FileArchiver.CombineWithWork(_currentRelease.GetFileName()))) {
            progressLabel.Text = "Download is invalid";
            MessageBox.Show("The downloaded update could not be verified, please try again.", "Update", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            updatePercentage.Value = 0;
            ResetButtons("Download");
            return;
        }

        ResetButtons("Install");
        updateReady = true;
    }

    void OnDownloadFailed() {
        if (InvokeRequired) {
            BeginInvoke(new Action(OnDownloadFailed));
            return;
        }

        cancelButton.Enabled = false;
        downloading = false;
        _cancelTokenSource = null;
        progressLabel.Text = "Download failed";
        MessageBox.Show("The update could not be downloaded, please try again.", "Update", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        updatePercentage.Value = 0;
        // updateReady stays false, so "Retry" starts a fresh download.
        ResetButtons("Retry");
    }

    void OnDownloadAborted() {
        if (InvokeRequired) {
            BeginInvoke(new Action(OnDownloadAborted));
            return;
        }

        cancelButton.Enabled = false;
        downloading = false;
        _cancelTokenSource = null;
        progressLabel.Text = "Download stopped";
        updatePercentage.Value = 0;
        ResetButtons("Retry");
    }

    void OnDownloadProgress(long? totalBytes, long receivedBytes, double? percent) {
        if (updatePercentage.InvokeRequired) {
            BeginInvoke(new Action(() => OnDownloadProgress(totalBytes, receivedBytes, percent)));
            return;
        }

        // A null percent converts to 0; other values round to the nearest integer, so 42.6 shows
        // as 43.
        updatePercentage.Value = Convert.ToInt32(percent);
    }

    /// <summary>
    /// Shared exit path for download and install outcomes: it clears busy and re-enables both
    /// buttons with the given caption.
    /// </summary>
    void ResetButtons(string buttonText) {
        if (InvokeRequired) {
            BeginInvoke(new Action(() => ResetButtons(buttonText)));
            return;
        }

        busy = false;
        progressLabel.Text = string.Empty;
        updateButton.Text = buttonText;
        updateButton.Enabled = true;
        cancelButton.Enabled = true;
    }

    async Task InstallUpdateAsync() {
        busy = true;
        var updateFile = _currentRelease.GetFileName();
        Log.Information(string.Format("Updating from {0} to {1}", Bootstrap.CurrentVersion, _currentRelease.GetSemVersion()));
        Log.Information("Update file: " + updateFile);

        // Without the package there is nothing to install, so the process exits instead of
        // resetting the dialog.
        if (!File.Exists(FileArchiver.CombineWithWork(updateFile))) {
            Log.Error("Update aborted: {Reason}", "update file not found");
            MessageBox.Show("The update file " + updateFile + " could not be found." + Environment.NewLine + Environment.NewLine + "Please restart " + Bootstrap.AssemblyName + " and try again.", "Update", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            Environment.Exit(0);
        }

        // FileMode.CreateNew fails if the name already exists; the second-resolution timestamp
        // keeps names apart between attempts.
        var archiveFile = Path.Combine(FileArchiver.ArchiveDirectory, string.Format("backup_{0}_{1:yyyyMMdd_HHmmss}.zip", Bootstrap.CurrentVersion, DateTime.Now));
        // Only top-level files are archived, and .zip files, including the downloaded package, are
        // left out.
        var filesToArchive = Directory.GetFiles(FileArchiver.WorkDirectory, "*").Where(f => !f.EndsWith(".zip")).ToList();

        // Invoke blocks until Maximum is set, so the BeginInvoke increments queued in the loop
        // cannot exceed the range.
        Invoke(new Action(() => {
            updatePercentage.Value = 0;
            updatePercentage.Maximum = filesToArchive.Count;
            progressLabel.Text = "Archiving current files...";
        }));
        Log.Information(string.Format("Archiving to {0} ({1} {2}, {3} files)", Path.GetFileName(archiveFile), Bootstrap.AssemblyName, Bootstrap.CurrentVersion, filesToArchive.Count));

        try {
            if (filesToArchive.Count > 0) {
                using (var stream = new FileStream(archiveFile, FileMode.CreateNew))
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create)) {
                    foreach (var file in filesToArchive.Select(f => new FileInfo(f))) {
                        Log.Verbose("Archiving " + file.Name);
                        archive.CreateEntryFromFile(file.FullName, file.Name);
                        BeginInvoke(new Action(() => updatePercentage.Value++));
                    }
                }
            }
        } catch (Exception ex) {
            Log.Error("Failed to archive the current files: {Exception}", ex);
            MessageBox.Show("The current files could not be archived, the update was stopped.", "Update failed", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            ResetButtons("Retry");
            return;
        }

        Log.Information("Preparing update files");

        // Leftover staging files are deleted because ExtractToFile without overwrite throws when
        // the target exists.
        if (!Directory.Exists(ExtractDirectory)) {
            Directory.CreateDirectory(ExtractDirectory);
        } else {
            foreach (var file in Directory.GetFiles(ExtractDirectory, "*").ToList()) {
                File.Delete(file);
            }
        }

        Log.Information("Extracting update to " + ExtractDirectory);

        try {
            using (var archive = ZipFile.OpenRead(FileArchiver.CombineWithWork(updateFile))) {
                var fileCount = archive.Entries.Count;
                Invoke(new Action(() => {
                    updatePercentage.Value = 0;
                    updatePercentage.Maximum = fileCount;
                    progressLabel.Text = "Extracting update...";
                }));

                foreach (var entry in archive.Entries) {
                    Log.Verbose("Extracting " + entry.Name);
                    // entry.Name drops any folder path, so every entry lands flat in the staging
                    // folder.
                    entry.ExtractToFile(Path.Combine(ExtractDirectory, entry.Name));
                    BeginInvoke(new Action(() => updatePercentage.Value++));
                }
            }
        } catch (Exception ex) {
            Log.Error("Failed to extract the update: {Exception}", ex);
            MessageBox.Show("The update could not be extracted, the update was stopped.", "Update failed", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            ResetButtons("Retry");
            return;
        }

        var stagedFiles = Directory.GetFiles(ExtractDirectory, "*").ToList();
        Log.Information(string.Format("Installing {0} files, backing up to {1}", stagedFiles.Count, BackupDirectory));

        // The backup folder is emptied so File.Move below does not fail on a file left by an
        // earlier install of this version.
        if (!Directory.Exists(BackupDirectory)) {
            Directory.CreateDirectory(BackupDirectory);
        } else {
            var oldBackups = Directory.GetFiles(BackupDirectory, "*").ToList();
            Log.Verbose("Clearing " + BackupDirectory);

            foreach (var file in oldBackups) {
                File.Delete(file);
            }
        }

        Invoke(new Action(() => {
            updatePercentage.Value = 0;
            updatePercentage.Maximum = stagedFiles.Count;
            progressLabel.Text = "Installing update...";
        }));

        try {
            // Each existing file is moved to backup before its staged replacement moves in. If a
            // step fails, files already handled are in the backup folder and the rest are
            // untouched.
            foreach (var stagedFile in stagedFiles) {
                var targetFile = Path.Combine(FileArchiver.WorkDirectory, Path.GetFileName(stagedFile));

                if (File.Exists(targetFile)) {
                    Log.Verbose("Backing up " + targetFile);
                    var backupFile = Path.Combine(BackupDirectory, Path.GetFileName(stagedFile));
                    File.Move(targetFile, backupFile);
                }

                Log.Verbose("Installing " + stagedFile);
                File.Move(stagedFile, targetFile);
                BeginInvoke(new Action(() => updatePercentage.Value++));
            }
        } catch (Exception ex) {
            Log.Error("Failed to install the update: {Exception}", ex);
            MessageBox.Show("The update could not be installed, the previous files are kept in the backup folder.", "Update failed", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            ResetButtons("Retry");
            return;
        }

        Invoke(new Action(() => progressLabel.Text = "Cleaning up..."));
        Log.Information("Removing temporary update files");
        // A non-recursive delete needs an empty folder; every staged file has been moved out by
        // this point.
        Directory.Delete(ExtractDirectory);

        Log.Information("Update installed");
        Log.Information("Restarting " + Bootstrap.AssemblyName + "...");
        Invoke(new Action(() => progressLabel.Text = "Restarting..."));
        // busy is cleared before Application.Exit so OnClosing does not cancel the shutdown.
        busy = false;

        // The short delay lets queued UI updates run before the process is replaced.
        await Task.Delay(200);

        var processId = Process.GetCurrentProcess().Id;
        // The new instance is told this process's id and the version it is replacing.
        var arguments = string.Format("--pid {0} --previous {1}", processId, Bootstrap.CurrentVersion);
        Log.Information("Starting " + Bootstrap.AssemblyName);
        Process.Start(Application.ExecutablePath, arguments);
        Application.Exit();
    }

    protected override void Dispose(bool disposing) {
        if (disposing && components != null) {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout; the texts of label1, progressLabel and updatesLabel are placeholders that
    /// the constructor and OnLoad overwrite.
    /// </summary>
    private void InitializeComponent() {
        var resources = new ComponentResourceManager(typeof(MainForm2));
        statusLabel = new Label();
        label1 = new Label();
        updatesLabel = new Label();
        updatePercentage = new ProgressBar();
        updateButton = new Button();
        cancelButton = new Button();
        progressLabel = new Label();
        channelLabel = new Label();
        updateChannel = new ComboBox();
        releaseNotes = new LinkLabel();
        releasePanel = new TableLayoutPanel();
        releasePanel.SuspendLayout();
        SuspendLayout();

        statusLabel.AutoSize = true;
        statusLabel.Location = new Point(12, 13);
        statusLabel.Name = "statusLabel";
        statusLabel.Size = new Size(59, 13);
        statusLabel.TabIndex = 0;
        statusLabel.Text = "Speaker.bot is up to date!";

        label1.AutoSize = true;
        label1.Location = new Point(12, 44);
        label1.Name = "label1";
        label1.Size = new Size(114, 13);
        label1.TabIndex = 0;
        label1.Text = "label1";

        updatesLabel.AutoSize = true;
        updatesLabel.Location = new Point(0, 0);
        updatesLabel.Margin = new Padding(0, 0, 3, 0);
        updatesLabel.Name = "updatesLabel";
        updatesLabel.Size = new Size(109, 13);
        updatesLabel.TabIndex = 0;
        updatesLabel.Text = "Latest version:";

        updatePercentage.Location = new Point(15, 87);
        updatePercentage.Name = "updatePercentage";
        updatePercentage.Size = new Size(435, 23);
        updatePercentage.TabIndex = 1;

        updateButton.Location = new Point(216, 125);
        updateButton.Name = "updateButton";
        updateButton.Size = new Size(114, 28);
        updateButton.TabIndex = 2;
        updateButton.Text = "Download";
        updateButton.UseVisualStyleBackColor = true;

        cancelButton.Location = new Point(336, 125);
        cancelButton.Name = "cancelButton";
        cancelButton.Size = new Size(114, 28);
        cancelButton.TabIndex = 2;
        cancelButton.Text = "Cancel";
        cancelButton.UseVisualStyleBackColor = true;

        progressLabel.AutoSize = true;
        progressLabel.Location = new Point(13, 133);
        progressLabel.Name = "progressLabel";
        progressLabel.Size = new Size(109, 13);
        progressLabel.TabIndex = 0;
        progressLabel.Text = "progressLabel";

        channelLabel.AutoSize = true;
        channelLabel.Location = new Point(273, 13);
        channelLabel.Name = "channelLabel";
        channelLabel.Size = new Size(84, 13);
        channelLabel.TabIndex = 0;
        channelLabel.Text = "Update channel:";

        updateChannel.DropDownStyle = ComboBoxStyle.DropDownList;
        updateChannel.FormattingEnabled = true;
        updateChannel.Location = new Point(363, 10);
        updateChannel.Name = "updateChannel";
        updateChannel.Size = new Size(87, 21);
        updateChannel.TabIndex = 3;

        releaseNotes.AutoSize = true;
        releaseNotes.Location = new Point(115, 0);
        releaseNotes.Name = "releaseNotes";
        releaseNotes.Size = new Size(61, 13);
        releaseNotes.TabIndex = 4;
        releaseNotes.TabStop = true;
        releaseNotes.Text = "View change log...";
        releaseNotes.Visible = false;

        releasePanel.ColumnCount = 2;
        releasePanel.ColumnStyles.Add(new ColumnStyle());
        releasePanel.ColumnStyles.Add(new ColumnStyle());
        releasePanel.Controls.Add(updatesLabel, 0, 0);
        releasePanel.Controls.Add(releaseNotes, 1, 0);
        releasePanel.Location = new Point(12, 64);
        releasePanel.Name = "releasePanel";
        releasePanel.RowCount = 1;
        releasePanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        releasePanel.Size = new Size(438, 13);
        releasePanel.TabIndex = 5;

        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(462, 165);
        Controls.Add(updateChannel);
        Controls.Add(releasePanel);
        Controls.Add(updatePercentage);
        Controls.Add(progressLabel);
        Controls.Add(channelLabel);
        Controls.Add(cancelButton);
        Controls.Add(updateButton);
        Controls.Add(label1);
        Controls.Add(statusLabel);
        FormBorderStyle = FormBorderStyle.FixedToolWindow;
        Icon = (Icon)resources.GetObject("$this.Icon");
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "MainForm2";
        ShowIcon = false;
        Text = "Speaker.bot Updater";
        releasePanel.ResumeLayout(false);
        releasePanel.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }

    /// <summary>
    /// Modal window that shows a release's notes, rendered from Markdown, in an embedded browser.
    /// </summary>
    private class ReleaseNotesForm : Form {
        private WebBrowser _wBrowser = new WebBrowser();

        public ReleaseNotesForm() {
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            this.Width = 600;
            this.Height = 250;
            _wBrowser.Dock = DockStyle.Fill;

            Controls.Add(_wBrowser);
        }

        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);

            // Centers on the owner and clamps at 0; an owner at (100,100) sized 470×200 gives x =
            // 100+235−300 = 35 and y = 100+100−125 = 75.
            var x = Owner.Location.X + Owner.Width / 2 - this.Width / 2;
            var y = Owner.Location.Y + Owner.Height / 2 - this.Height / 2;
            this.Location = new Point(Math.Max(0, x), Math.Max(0, y));
        }

        public void ShowNotes(Form owner, ActionDescriptor release) {
            Text = $"Changelog ({release.GetSemVersion()})";

            // The stylesheet comes from an embedded text resource and is inlined in the head.
            var style = "<style>" + AppResources.TextResource + "</style>";
            var pipeLine = new MarkdownPipelineBuilder().UseAdvancedExtensions().Build();
            var changes = Markdown.ToHtml(release.GetReleaseNotes(), pipeLine);
            var sb = new StringBuilder();

            sb.AppendLine("<html>");
            sb.AppendLine("<head>");
            sb.Append(style);
            sb.AppendLine("</head>");
            sb.AppendLine("<body>");
            sb.AppendLine($@"<h1>{release.GetSemVersion()}</h1>");
            sb.Append(changes);
            sb.AppendLine("</body>");
            sb.AppendLine("</html>");

            // Owner is set before ShowDialog because OnLoad reads it to position the window; the
            // call blocks until the notes are closed.
            _wBrowser.DocumentText = sb.ToString();
            Owner = owner;
            ShowDialog(owner);
        }
    }
}
