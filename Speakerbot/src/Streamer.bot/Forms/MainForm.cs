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

public class MainForm : Form
{
    #region Properties

    private bool downloadCompleted;
    private bool downloadStarted;
    private bool isBusy;
    private Dictionary<string, ActionInfo> updates;
    private ActionInfo selectedUpdate;
    private readonly AppSettings _settings;
    private readonly StreamerBotClient _botClient;
    private readonly TokenStore _tokenStore;
    private CancellationTokenSource cancellationTokenSource;
    private IContainer components;
    private Label titleLabel;
    private Label versionLabel;
    private Label releaseNotes;
    private ProgressBar progressBar;
    private Button updateButton;
    private Button cancelButton;
    private Label statusText;
    private Label channelLabel;
    private ComboBox channelComboBox;
    private LinkLabel releasePageLink;

    private string updateDirectory => Path.Combine(
        ArchiveBuilder.RootPath,
        "update"
    );
    private string previousVersionDirectory => Path.Combine(
        ArchiveBuilder.RootPath,
        string.Format("previous_{0}", Program.AppVersion)
    );

    public event EventHandler<string> ChannelChanged;

    private List<string> channels = new List<string>();
    #endregion

    public MainForm(
        AppSettings settings,
        StreamerBotClient botClient,
        TokenStore tokenStore)
    {
        _settings = settings;
        _botClient = botClient;
        _tokenStore = tokenStore;

        InitializeComponent();

        StartPosition = FormStartPosition.CenterParent;
        Owner = Program.MainForm;

        progressBar.Minimum = 0;
        progressBar.Maximum = 100;
        progressBar.Value = 0;

        updateButton.Click += UpdateButtonClicked;
        cancelButton.Click += CancelButtonClicked;
        statusText.Text = string.Empty;
        channelComboBox.SelectionChangeCommitted += ChannelComboBox_SelectionChangeCommitted;
        versionLabel.Text = $"Plugin Version {Program.AppVersion}";
        releasePageLink.LinkClicked += ReleasePageLinkClicked;
    }

    private void ChannelComboBox_SelectionChangeCommitted(object sender, EventArgs e)
    {
        _settings.UpdateChannel = channelComboBox.SelectedItem.ToString();

        selectedUpdate = updates[_settings.UpdateChannel];

        releaseNotes.Text = string.Concat("Latest ", selectedUpdate.GetName(), " release (", selectedUpdate.GetVersionText(), ")");

        if (selectedUpdate.IsNewerThan(Program.AppVersion))
        {
            titleLabel.Text = "A new version is available!";
            Log.Information("Update available on channel " + selectedUpdate.GetName());
            updateButton.Enabled = true;

            var handler = ChannelChanged;
            if (handler == null)
            {
                return;
            }
            handler.Invoke(this, selectedUpdate.GetName());
            return;
        }

        titleLabel.Text = "You are up to date.";
        updateButton.Enabled = false;

        ChannelChanged?.Invoke(this, null);
    }

    public async Task<bool> LoadChannelsAsync(Action<string> log = null)
    {
        try
        {
            updates = await _botClient.GetActionsAsync().ConfigureAwait(false);
        }
        catch (ApiException)
        {
            return false;
        }

        channels.Add("latest");

        if (updates.Keys.Contains("beta"))
        {
            channels.Add("beta");
        }

        if (updates.Keys.Contains("alpha"))
        {
            channels.Add("alpha");
        }

        if (!updates.Keys.Contains(_settings.UpdateChannel))
        {
            _settings.UpdateChannel = "latest";
        }

        selectedUpdate = updates[_settings.UpdateChannel];

        if (log != null &&
            selectedUpdate != null &&
            selectedUpdate.IsNewerThan(Program.AppVersion))
        {
            log.Invoke(selectedUpdate.GetName());
        }

        return true;
    }

    #region Overridden Methods

    protected override void OnLoad(
        EventArgs e)
    {
        base.OnLoad(e);

        channelComboBox.Items.Clear();
        channelComboBox.Items.AddRange(channels.ToArray<object>());

        if (channels.Contains(_settings.UpdateChannel))
        {
            channelComboBox.SelectedItem = _settings.UpdateChannel;
        }
        else
        {
            _settings.UpdateChannel = "latest";
            channelComboBox.SelectedIndex = 0;
        }

        if (channelComboBox.Items.Count == 1)
        {
            channelComboBox.Enabled = false;
        }

        releaseNotes.Text = string.Concat("Latest ", selectedUpdate.GetName(), " release (", selectedUpdate.GetVersionText(), ")");

        releasePageLink.Left = releaseNotes.Left + releaseNotes.Width + 6;
        releasePageLink.Visible = true;

        if (selectedUpdate.IsNewerThan(Program.AppVersion))
        {
            titleLabel.Text = "A new version is available!";
            Log.Information("Update available on channel " + selectedUpdate.GetName());
            updateButton.Enabled = true;
            return;
        }

        titleLabel.Text = "You are up to date.";
        updateButton.Enabled = false;
    }

    protected override void OnClosing(
        CancelEventArgs e)
    {
        base.OnClosing(e);

        if (isBusy)
        {
            e.Cancel = true;
        }
    }
    #endregion

    private void CancelButtonClicked(
        object sender,
        EventArgs e)
    {
        cancelButton.Enabled = false;

        if (downloadStarted)
        {
            cancellationTokenSource.Cancel();
            return;
        }

        Close();
    }

    private void UpdateButtonClicked(
        object sender,
        EventArgs e)
    {
        updateButton.Enabled = false;

        if (downloadCompleted)
        {
            cancelButton.Enabled = false;
            updateButton.Text = "Applying...";
            Task.Run(() => InstallUpdateAsync());
            return;
        }

        downloadStarted = true;
        updateButton.Text = "Downloading...";
        cancelButton.Enabled = true;
        Task.Run(() => DownloadUpdateAsync()).ContinueWith(t =>
        {
            Log.Error("Error downloading the update {Exception}", t.Exception);
            OnDownloadFailed();
        }, TaskContinuationOptions.OnlyOnFaulted);
    }

    private void ReleasePageLinkClicked(
        object sender,
        LinkLabelLinkClickedEventArgs e)
    {
        var releaseNotesForm = new ReleaseNotesForm();

        releaseNotesForm.ShowReleaseNotes(this, selectedUpdate);
    }

    private async Task DownloadUpdateAsync()
    {
        isBusy = true;
        cancellationTokenSource = new CancellationTokenSource();

        var downloadPath = ArchiveBuilder.ResolveArchivePath(selectedUpdate.GetFileName());

        if (File.Exists(downloadPath))
        {
            File.Delete(downloadPath);
        }

        var downloadUrl = await _botClient.SendRequestAsync(selectedUpdate.GetDownloadUrl());

        using (var downloader = new HttpFileDownloader(downloadUrl, downloadPath, null, cancellationTokenSource.Token))
        {
            Invoke(new Action(ShowDownloadingStatus));

            downloader.ProgressChanged += OnDownloadProgressChanged;
            downloader.DownloadCompleted += OnDownloadCompleted;
            downloader.DownloadFailed += OnDownloadFailed;
            downloader.DownloadCancelled += OnDownloadCancelled;

            try
            {
                await downloader.StartAsync();
            }
            catch (TaskCanceledException)
            {
                downloadStarted = false;
                Log.Information("Download cancelled");
                ResetState("Download");
            }
        }
    }

    private async Task InstallUpdateAsync()
    {
        isBusy = true;

        var fileName = selectedUpdate.GetFileName();

        var backupFile = Path.Combine(
            ArchiveBuilder.BackupFolder,
            string.Format("backup_{0}_{1:yyyyMMdd_HHmmss}.zip", Program.AppVersion, DateTime.Now));

        Log.Information(string.Format("Updating from {0} to {1}", Program.AppVersion, selectedUpdate.GetVersion()));
        Log.Information("Update archive " + fileName);

        if (!File.Exists(ArchiveBuilder.ResolveArchivePath(fileName)))
        {
            Log.Error<string>("Update archive was not found: {Archive}", "missing");

            MessageBox.Show(
                string.Concat("The update archive ", fileName, " could not be found.", Environment.NewLine, Environment.NewLine, "Please restart ", Program.AppName, " and try again."),
                "Update",
                MessageBoxButtons.OK,
                MessageBoxIcon.Asterisk
            );

            Environment.Exit(0);
        }

        var filesToBackup = Directory
            .GetFiles(ArchiveBuilder.RootPath, "*")
            .Where(f => !f.EndsWith(".log"))
            .ToList();

        Invoke(new Action(() =>
        {
            progressBar.Value = 0;
            progressBar.Maximum = filesToBackup.Count;
            statusText.Text = "Creating backup...";
        }));

        Log.Information(string.Format(
            "Creating backup {0} of {1} {2} with {3} files",
            Path.GetFileName(backupFile), Program.AppName, Program.AppVersion, filesToBackup.Count));

        try
        {
            if (filesToBackup.Count > 0)
            {
                using (var backupStream = new FileStream(backupFile, FileMode.CreateNew))
                using (var backupArchive = new ZipArchive(backupStream, ZipArchiveMode.Create))
                {
                    foreach (var file in filesToBackup.Select(f => new FileInfo(f)))
                    {
                        Log.Verbose("Backing up " + file.Name);

                        backupArchive.CreateEntryFromFile(file.FullName, file.Name);

                        BeginInvoke(new Action(() => progressBar.Value++));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error("Error creating the backup {Exception}", ex);

            MessageBox.Show(
                "Error creating a backup of the current version.",
                "Update",
                MessageBoxButtons.OK,
                MessageBoxIcon.Hand
            );

            ResetState("Install");

            return;
        }

        Log.Information("Preparing the update directory");

        if (Directory.Exists(updateDirectory))
        {
            foreach (var file in Directory.GetFiles(updateDirectory, "*").ToList())
            {
                File.Delete(file);
            }
        }
        else
        {
            Directory.CreateDirectory(updateDirectory);
        }

        Log.Information("Extracting the update to " + updateDirectory);

        try
        {
            using (var archive = ZipFile.OpenRead(ArchiveBuilder.ResolveArchivePath(fileName)))
            {
                var entryCount = archive.Entries.Count;

                Invoke(new Action(() =>
                {
                    progressBar.Value = 0;
                    progressBar.Maximum = entryCount;
                    statusText.Text = "Extracting...";
                }));

                foreach (var entry in archive.Entries)
                {
                    Log.Verbose("Extracting " + entry.Name);

                    entry.ExtractToFile(Path.Combine(updateDirectory, entry.Name));

                    BeginInvoke(new Action(() => progressBar.Value++));
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error("Error extracting the update {Exception}", ex);

            MessageBox.Show(
                "Error extracting the update.",
                "Update",
                MessageBoxButtons.OK,
                MessageBoxIcon.Hand
            );

            ResetState("Install");

            return;
        }

        var updateFiles = Directory.GetFiles(updateDirectory, "*").ToList();

        Log.Information(string.Format(
            "Installing {0} files, the previous version is kept in {1}",
            updateFiles.Count, previousVersionDirectory));

        if (!Directory.Exists(previousVersionDirectory))
        {
            Directory.CreateDirectory(previousVersionDirectory);
        }
        else
        {
            var oldFiles = Directory.GetFiles(previousVersionDirectory, "*").ToList();

            Log.Verbose("Clearing " + previousVersionDirectory);

            foreach (var file in oldFiles)
            {
                File.Delete(file);
            }
        }

        Invoke(new Action(() =>
        {
            progressBar.Value = 0;
            progressBar.Maximum = updateFiles.Count;
            statusText.Text = "Installing...";
        }));

        try
        {
            foreach (var updateFile in updateFiles)
            {
                var targetFile = Path.Combine(ArchiveBuilder.RootPath, Path.GetFileName(updateFile));

                Log.Verbose("Replacing " + targetFile);

                var previousFile = Path.Combine(previousVersionDirectory, Path.GetFileName(updateFile));

                if (File.Exists(targetFile))
                {
                    File.Move(targetFile, previousFile);
                }

                Log.Verbose("Installing " + updateFile);

                File.Move(updateFile, targetFile);

                BeginInvoke(new Action(() => progressBar.Value++));
            }
        }
        catch (Exception ex)
        {
            Log.Error("Error installing the update {Exception}", ex);

            MessageBox.Show(
                "Error installing the update.",
                "Update",
                MessageBoxButtons.OK,
                MessageBoxIcon.Hand
            );

            ResetState("Install");

            return;
        }

        Invoke(new Action(() => statusText.Text = "Update installed"));

        Log.Information("Update installed");

        Directory.Delete(updateDirectory);

        Log.Information("Removed the update directory");
        Log.Information("Restarting " + Program.AppName + "...");

        Invoke(new Action(() => statusText.Text = "Restarting..."));

        await Task.Delay(200);

        isBusy = false;

        var processId = Process.GetCurrentProcess().Id;
        var arguments = string.Format("--pid {0} --updated-from {1}", processId, Program.AppVersion);

        Log.Information("Starting " + Program.AppName);

        Process.Start(Application.ExecutablePath, arguments);

        Application.Exit();
    }

    private void OnDownloadCompleted()
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(() => OnDownloadCompleted()));
            return;
        }

        cancelButton.Enabled = false;
        downloadStarted = false;
        cancellationTokenSource = null;
        progressBar.Value = 0;

        if (selectedUpdate.VerifyFile(ArchiveBuilder.ResolveArchivePath(selectedUpdate.GetFileName())))
        {
            ResetState("Install");
            downloadCompleted = true;
            return;
        }

        statusText.Text = "Verification failed";

        MessageBox.Show(
            "The downloaded update could not be verified, try again in a few moments",
            "Update",
            MessageBoxButtons.OK,
            MessageBoxIcon.Hand
        );

        ResetState("Download");
    }

    private void OnDownloadFailed()
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(() => OnDownloadFailed()));
            return;
        }

        cancelButton.Enabled = false;
        downloadStarted = false;
        cancellationTokenSource = null;

        statusText.Text = "Download failed";

        MessageBox.Show(
            "Error downloading the update, try again in a few moments",
            "Update",
            MessageBoxButtons.OK,
            MessageBoxIcon.Hand
        );

        progressBar.Value = 0;

        ResetState("Download");
    }

    private void OnDownloadCancelled()
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(() => OnDownloadCancelled()));
            return;
        }

        cancelButton.Enabled = false;
        cancellationTokenSource = null;
        downloadStarted = false;

        statusText.Text = "Download cancelled";

        progressBar.Value = 0;

        ResetState("Download");
    }

    private void OnDownloadProgressChanged(
        long? totalBytes,
        long bytesReceived,
        double? progressPercentage)
    {
        if (progressBar.InvokeRequired)
        {
            BeginInvoke(new Action(() => OnDownloadProgressChanged(totalBytes, bytesReceived, progressPercentage)));
            return;
        }

        progressBar.Value = Convert.ToInt32(progressPercentage);
    }

    private void ResetState(string buttonText)
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(() => ResetState(buttonText)));
            return;
        }

        updateButton.Text = buttonText;
        updateButton.Enabled = true;
        cancelButton.Enabled = true;

        isBusy = false;

        statusText.Text = string.Empty;
    }

    private void ShowDownloadingStatus()
    {
        statusText.Text = "Downloading...";
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        var resources = new ComponentResourceManager(typeof(MainForm));
        titleLabel = new Label();
        versionLabel = new Label();
        releaseNotes = new Label();
        progressBar = new ProgressBar();
        updateButton = new Button();
        cancelButton = new Button();
        statusText = new Label();
        channelLabel = new Label();
        channelComboBox = new ComboBox();
        releasePageLink = new LinkLabel();
        SuspendLayout();
        // 
        // titleLabel
        // 
        titleLabel.AutoSize = true;
        titleLabel.Location = new Point(12, 13);
        titleLabel.Name = "titleLabel";
        titleLabel.Size = new Size(59, 13);
        titleLabel.TabIndex = 0;
        titleLabel.Text = "You are up to date.";
        // 
        // versionLabel
        // 
        versionLabel.AutoSize = true;
        versionLabel.Location = new Point(12, 44);
        versionLabel.Name = "versionLabel";
        versionLabel.Size = new Size(114, 13);
        versionLabel.TabIndex = 0;
        versionLabel.Text = "Current version";
        // 
        // releaseNotes
        // 
        releaseNotes.AutoSize = true;
        releaseNotes.Location = new Point(13, 64);
        releaseNotes.Name = "releaseNotes";
        releaseNotes.Size = new Size(109, 13);
        releaseNotes.TabIndex = 0;
        releaseNotes.Text = "Latest release";
        // 
        // progressBar
        // 
        progressBar.Location = new Point(15, 87);
        progressBar.Name = "progressBar";
        progressBar.Size = new Size(435, 23);
        progressBar.TabIndex = 1;
        // 
        // updateButton
        // 
        updateButton.Location = new Point(216, 125);
        updateButton.Name = "updateButton";
        updateButton.Size = new Size(114, 28);
        updateButton.TabIndex = 2;
        updateButton.Text = "Update";
        updateButton.UseVisualStyleBackColor = true;
        // 
        // cancelButton
        // 
        cancelButton.Location = new Point(336, 125);
        cancelButton.Name = "cancelButton";
        cancelButton.Size = new Size(114, 28);
        cancelButton.TabIndex = 2;
        cancelButton.Text = "Cancel";
        cancelButton.UseVisualStyleBackColor = true;
        // 
        // statusText
        // 
        statusText.AutoSize = true;
        statusText.Location = new Point(13, 133);
        statusText.Name = "statusText";
        statusText.Size = new Size(109, 13);
        statusText.TabIndex = 0;
        statusText.Text = "Status";
        // 
        // channelLabel
        // 
        channelLabel.AutoSize = true;
        channelLabel.Location = new Point(273, 13);
        channelLabel.Name = "channelLabel";
        channelLabel.Size = new Size(84, 13);
        channelLabel.TabIndex = 0;
        channelLabel.Text = "Update channel";
        // 
        // channelComboBox
        // 
        channelComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
        channelComboBox.FormattingEnabled = true;
        channelComboBox.Location = new Point(363, 10);
        channelComboBox.Name = "channelComboBox";
        channelComboBox.Size = new Size(87, 21);
        channelComboBox.TabIndex = 3;
        // 
        // releasePageLink
        // 
        releasePageLink.AutoSize = true;
        releasePageLink.Location = new Point(128, 64);
        releasePageLink.Name = "releasePageLink";
        releasePageLink.Size = new Size(61, 13);
        releasePageLink.TabIndex = 4;
        releasePageLink.TabStop = true;
        releasePageLink.Text = "Release notes";
        releasePageLink.Visible = false;
        // 
        // MainForm
        // 
        AutoScaleDimensions = new SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(462, 165);
        Controls.Add(releasePageLink);
        Controls.Add(channelComboBox);
        Controls.Add(channelLabel);
        Controls.Add(progressBar);
        Controls.Add(statusText);
        Controls.Add(cancelButton);
        Controls.Add(updateButton);
        Controls.Add(releaseNotes);
        Controls.Add(versionLabel);
        Controls.Add(titleLabel);
        FormBorderStyle = FormBorderStyle.FixedToolWindow;
        Icon = (Icon)resources.GetObject("$this.Icon");
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "MainForm";
        ShowIcon = false;
        Text = "Update";
        ResumeLayout(false);
        PerformLayout();
    }

    private class ReleaseNotesForm : Form
    {
        private WebBrowser browser = new WebBrowser();

        public ReleaseNotesForm()
        {
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Width = 600;
            Height = 250;

            browser.Dock = DockStyle.Fill;
            Controls.Add(browser);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            var ownerLocation = Owner.Location;
            var x = ownerLocation.X + Owner.Width / 2 - Width / 2;

            ownerLocation = Owner.Location;
            var y = ownerLocation.Y + Owner.Height / 2 - Height / 2;

            Location = new Point(Math.Max(0, x), Math.Max(0, y));
        }

        public void ShowReleaseNotes(Form owner, ActionInfo release)
        {
            Text = string.Format("Release notes {0}", release.GetVersion());

            var header = "<img src=\"data:image/png;base64," + ImageResources.LogoBase64 + "\" />";

            var pipeline = new MarkdownPipelineBuilder()
                .UseAdvancedExtensions()
                .Build();

            var html = Markdown.ToHtml(release.GetReleaseNotes(), pipeline);

            var builder = new StringBuilder();

            builder.AppendLine("<!DOCTYPE html>");
            builder.AppendLine("<html>");
            builder.AppendLine("<head><meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge\" /></head>");
            builder.AppendLine("<body>");
            builder.AppendLine("<div>");
            builder.Append(header);
            builder.AppendLine(string.Format("<h2>Version {0}</h2>", release.GetVersion()));
            builder.Append(html);
            builder.AppendLine("</div></body></html>");

            browser.DocumentText = builder.ToString();

            Owner = owner;

            ShowDialog(owner);
        }
    }
}
