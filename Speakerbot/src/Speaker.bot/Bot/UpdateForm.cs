/*
 * Shows a WinForms update dialog that lists the available update channels and downloads the
 * selected channel's build. It verifies the downloaded archive, backs up the current install and
 * swaps the new files in. It then restarts the program through the main form. CheckForPatches must
 * run and return true before the form is shown, because OnLoad reads the channel list and
 * candidate entry it fills. The flags _downloaded, _downloading and _busy decide what each button
 * does and whether the form may close. Download and install run on the thread pool, and their
 * callbacks post UI changes back with Invoke or BeginInvoke.
 */
using Markdig;
using Serilog;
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

public class UpdateForm : Form
{
    /// <summary>
    /// Set only by OnDownloadCompleted after the archive passes verification; once true, button2
    /// installs instead of downloading.
    /// </summary>
    private bool _downloaded;
    /// <summary>
    /// While true, button1 cancels the running download instead of closing the form.
    /// </summary>
    private bool _downloading;
    /// <summary>
    /// Set by DownloadAsync and InstallAsync and cleared by ResetUpdateButton or just before the
    /// restart; OnClosing refuses to close while it is true.
    /// </summary>
    private bool _busy;

    /// <summary>
    /// Used as a directory, not as an archive: InstallAsync creates or empties it, extracts the
    /// update into it, and deletes it after every file is moved out.
    /// </summary>
    string CurrentPath => Path.Combine(FileArchiver.BaseDirectory, "_current_.zip");
    /// <summary>
    /// Directory that receives the base-directory files replaced during install, named after the
    /// running version.
    /// </summary>
    string NewPath => Path.Combine(FileArchiver.BaseDirectory, string.Format("_new_{0}", Program.CurrentVersion));

    /// <summary>
    /// Created per download by DownloadAsync; the completion, cancel and error callbacks set it
    /// back to null.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;
    /// <summary>
    /// Channel name to build entry, as returned by the last successful fetch in CheckForPatches.
    /// </summary>
    Dictionary<string, ActionEntry> _updateInformations;
    /// <summary>
    /// Entry of the selected channel; the label, changelog, download and install all read this one.
    /// </summary>
    ActionEntry _candidateInformation;
    private readonly TtsSettings _settings;
    private readonly StreamerBotClient _client;
    private readonly TokenStore2 _recordStore;

    private IContainer components;
    private Label label1;
    private Label label2;
    private Label label3;
    private ProgressBar progressBar1;
    private Button button2;
    private Button button1;
    private Label label4;
    private Label label5;
    private ComboBox comboBox1;
    private LinkLabel linkLabel1;
    private TableLayoutPanel tableLayoutPanel1;

    /// <summary>
    /// Raised when the user commits a channel: carries the candidate title if it is newer than the
    /// running version, otherwise null.
    /// </summary>
    public event EventHandler<string> UpdateChannelChanged;

    /// <summary>
    /// Appended to by CheckForPatches on each successful fetch, in the order release, beta,
    /// testing; OnLoad copies it into the combo box.
    /// </summary>
    List<string> _updateChannels = new List<string>();

    public UpdateForm(TtsSettings settings, StreamerBotClient client, TokenStore2 recordStore)
    {
        _settings = settings;
        _client = client;
        _recordStore = recordStore;


        // Set before InitializeComponent so the dialog centres on its owner, the main window
        // assigned below.
        this.StartPosition = FormStartPosition.CenterParent;
        InitializeComponent();
        this.Owner = Program.MainWindow;
        // The 0–100 range matches the download percentage; InstallAsync later sets Maximum to file
        // counts for each phase.
        progressBar1.Minimum = 0;
        progressBar1.Maximum = 100;
        progressBar1.Value = 0;
        button2.Click += button2_Click;
        button1.Click += button1_Click;
        label2.Text = string.Format("Current version: {0}", Program.CurrentVersion);
        label4.Text = string.Empty;
        comboBox1.SelectionChangeCommitted += comboBox1_SelectionChangeCommitted;
        linkLabel1.LinkClicked += linkLabel1_LinkClicked;

    }

    /// <summary>
    /// Saves the committed channel to settings and swaps the candidate entry, then updates the
    /// labels and the Update button.
    /// </summary>
    private void comboBox1_SelectionChangeCommitted(object sender, EventArgs e)
    {

        _settings.UpdateChannel = comboBox1.SelectedItem.ToString();

        _candidateInformation = _updateInformations[_settings.UpdateChannel];

        // The summary line is shown even when the build is not newer; only label1 and button2
        // differ between the two cases.
        label3.Text = "New build of " + _candidateInformation.GetTitle() + " found! (" + _candidateInformation.GetSummary() + ")";
        if (!_candidateInformation.IsNewerThan(Program.CurrentVersion))
        {
            label1.Text = "You already have the latest version!";
            button2.Enabled = false;
            UpdateChannelChanged?.Invoke(this, null);
            return;

        }
        label1.Text = "New version available!";
        Log.Information("Update available: " + _candidateInformation.GetTitle());
        button2.Enabled = true;

        UpdateChannelChanged?.Invoke(this, _candidateInformation.GetTitle());
    }


    /// <summary>
    /// Returns false if the fetch throws ChannelException, returns no entries, or has no entry for
    /// the channel in use; otherwise returns true even when nothing is newer. onUpdate only
    /// receives the title when the candidate is newer. After ConfigureAwait(false) the rest may run
    /// off the UI thread, so it touches fields and settings only, not controls.
    /// </summary>
    public async Task<bool> CheckForPatches(Action<string> onUpdate = null)
    {
        try
        {
            _updateInformations = await _client.FetchEntriesAsync().ConfigureAwait(false);
        }
        catch (ChannelException)
        {
            return false;
        }


        if (_updateInformations.Count == 0)
        {
            return false;
        }
        _updateChannels.Add("release");

        if (_updateInformations.ContainsKey("beta"))

            _updateChannels.Add("beta");

        if (_updateInformations.ContainsKey("testing"))

            _updateChannels.Add("testing");

        // A saved channel that the fetch did not return falls back to release; e.g. saved "beta"
        // with only release and testing returned becomes "release".
        if (!_updateInformations.ContainsKey(_settings.UpdateChannel))
            _settings.UpdateChannel = "release";


        // Still fails when even "release" has no entry, which leaves _candidateInformation unset.
        if (!_updateInformations.TryGetValue(_settings.UpdateChannel, out _candidateInformation))
        {
            return false;
        }

        // The null-conditional treats a null entry as not newer.
        if (onUpdate != null && (_candidateInformation?.IsNewerThan(Program.CurrentVersion) ?? false))
        {
            onUpdate(_candidateInformation.GetTitle());
        }
        return true;
    }

    /// <summary>
    /// Fills the combo box and sets the labels and the Update button from the candidate entry.
    /// _candidateInformation is dereferenced without a check, so CheckForPatches must have returned
    /// true first.
    /// </summary>
    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        comboBox1.Items.Clear();
        comboBox1.Items.AddRange(_updateChannels.ToArray());
        if (_updateChannels.Contains(_settings.UpdateChannel))
            comboBox1.SelectedItem = _settings.UpdateChannel;
        else
        {
            comboBox1.SelectedIndex = 0;
            _settings.UpdateChannel = "release";
        }
        // With only one channel there is nothing to choose, so the selector is disabled.
        if (comboBox1.Items.Count == 1)
            comboBox1.Enabled = false;
        label3.Text = "New build of " + _candidateInformation.GetTitle() + " found! (" + _candidateInformation.GetSummary() + ")";
        linkLabel1.Left = label3.Left + label3.Width + 6;
        linkLabel1.Visible = true;
        if (_candidateInformation.IsNewerThan(Program.CurrentVersion))
        {
            label1.Text = "New version available!";
            Log.Information("Update available: " + _candidateInformation.GetTitle());
            button2.Enabled = true;
            return;
        }
        label1.Text = "You already have the latest version!";
        button2.Enabled = false;
    }

    /// <summary>
    /// Keeps the dialog open while a download or install is running.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
        base.OnClosing(e);

        if (_busy)
        {
            e.Cancel = true;
        }
    }

    /// <summary>
    /// Disabled first so it can't be pressed twice. During a download it only requests
    /// cancellation, and the cancel or error callback re-enables it through ResetUpdateButton.
    /// </summary>
    private void button1_Click(object sender, EventArgs e)
    {
        button1.Enabled = false;
        if (_downloading)
        {
            _cancellationTokenSource?.Cancel();
            return;
        }
        this.Close();
    }

    /// <summary>
    /// The same button downloads first, then installs once _downloaded is set. Both continuations
    /// run only on a faulted task and report through the self-marshalling helpers. button1 is
    /// re-enabled for the download so it can cancel, but stays disabled during install.
    /// </summary>
    private void button2_Click(object sender, EventArgs e)
    {
        button2.Enabled = false;
        button1.Enabled = false;
        if (_downloaded)
        {
            button2.Text = "Installing...";
            Task.Run(() => InstallAsync()).ContinueWith(t =>
            {
                Log.Error("Failed to install update {Exception}", t.Exception);
                MessageBox.Show("Could not install the update.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                ResetUpdateButton("Install");
            }, TaskContinuationOptions.OnlyOnFaulted);
            return;
        }
        button2.Text = "Downloading...";
        _downloading = true;
        button1.Enabled = true;
        Task.Run(() => DownloadAsync()).ContinueWith(t =>
        {
            Log.Error("Failed to download update {Exception}", t.Exception);
            OnDownloadError();
        }, TaskContinuationOptions.OnlyOnFaulted);
    }

    /// <summary>
    /// Opens a modal changelog window for the current candidate.
    /// </summary>
    private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        var changelogForm = new ChangelogForm();
        changelogForm.ShowChangelog(this, _candidateInformation);
    }

    /// <summary>
    /// Deletes any earlier file at the target path, then asks the client for the text behind the
    /// entry's download URL and uses that text as the real URL. The job's callbacks do the UI
    /// clean-up. A TaskCanceledException escaping StartDownloadAsync resets the button here as
    /// well.
    /// </summary>
    async Task DownloadAsync()
    {
        _busy = true;
        _cancellationTokenSource = new CancellationTokenSource();
        var filePath = FileArchiver.CombineWithWork(_candidateInformation.GetFileName());
        if (File.Exists(filePath))
        {
            File.Delete(filePath);
        }

        var url = await _client.RequestTextAsync(_candidateInformation.GetDownloadUrl());
        using (var job = new DownloadJob(url, filePath, null, _cancellationTokenSource.Token))
        {
            // Invoke is needed because this method runs on a thread-pool thread.
            this.Invoke(new Action(SetDownloadingStatus));
            job.AddProgressCallback(OnDownloadProgress);
            job.AddCompletedCallback(OnDownloadCompleted);
            job.AddCancelledCallback(OnDownloadCancelled);
            job.AddErrorCallback(OnDownloadError);

            try
            {
                await job.StartDownloadAsync();
            }
            catch (TaskCanceledException)
            {
                Log.Information("Download cancelled");
                _downloading = false;
                ResetUpdateButton("Download");
            }
        }
    }

    /// <summary>
    /// Runs the whole install: check the download, back up the base directory, extract into
    /// CurrentPath, then move each file into the base directory, moving existing files aside into
    /// NewPath. Finally it deletes the staging directory and restarts. Each phase resets the
    /// progress bar to its own item count. A failure in backup, extraction or moving stops with an
    /// error dialog and re-enables Install.
    /// </summary>
    async Task InstallAsync()
    {
        _busy = true;
        var fileName = _candidateInformation.GetFileName();
        Log.Information(string.Format("Updating from {0} to {1}", Program.CurrentVersion, _candidateInformation.GetVersion()));
        Log.Information("Update file: " + fileName);
        if (!File.Exists(FileArchiver.CombineWithWork(fileName)))
        {
            Log.Error("Update file could not be found: {Reason}", "missing download");
            MessageBox.Show("The update file " + fileName + " could not be found." + Environment.NewLine + Environment.NewLine + "Please restart " + Program.AssemblyNameText + " and try again.", "Update", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            // Without the downloaded file the whole process exits with code 0.
            Environment.Exit(0);
        }

        // Named "<version>_yyyyMMdd_HHmmss.zip"; FileMode.CreateNew throws if that name already
        // exists, which lands in the backup catch below.
        var backupPath = Path.Combine(FileArchiver.ArchiveDirectory, string.Format("{0}_{1:yyyyMMdd_HHmmss}.zip", Program.CurrentVersion, DateTime.Now));
        // Only top-level files are backed up, and any .zip files are skipped.
        var filesToArchive = Directory.GetFiles(FileArchiver.BaseDirectory, "*.*").Where(file => !file.EndsWith(".zip")).ToList();
        this.Invoke(new Action(() =>
        {
            progressBar1.Value = 0;
            progressBar1.Maximum = filesToArchive.Count;
            label4.Text = "Backing up current version...";
        }));

        Log.Information(string.Format("Creating backup {0} of {1} {2} with {3} files", Path.GetFileName(backupPath), Program.AssemblyNameText, Program.CurrentVersion, filesToArchive.Count));
        try
        {
            if (filesToArchive.Count > 0)
            {
                using (var stream = new FileStream(backupPath, FileMode.CreateNew))
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
                {
                    foreach (var file in filesToArchive.Select(path => new FileInfo(path)))
                    {
                        Log.Verbose("Adding to backup: " + file.Name);
                        archive.CreateEntryFromFile(file.FullName, file.Name);
                        // BeginInvoke posts the increment without waiting, so the loop is not held
                        // up by the UI thread.
                        this.BeginInvoke(new Action(() => progressBar1.Value++));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error("Failed to create backup {Exception}", ex);
            MessageBox.Show("Could not back up the current version.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            ResetUpdateButton("Install");
            return;
        }

        Log.Information("Backup created");
        // Leftover files from an earlier attempt are deleted so they are not installed again.
        if (!Directory.Exists(CurrentPath))
        {
            Directory.CreateDirectory(CurrentPath);
        }
        else
        {
            foreach (var file in Directory.GetFiles(CurrentPath, "*").ToList())
            {
                File.Delete(file);
            }
        }

        Log.Information("Extracting update to " + CurrentPath);
        try
        {
            using (var archive = ZipFile.OpenRead(FileArchiver.CombineWithWork(fileName)))
            {
                var entryCount = archive.Entries.Count;
                this.Invoke(new Action(() =>
                {
                    progressBar1.Value = 0;
                    progressBar1.Maximum = entryCount;
                    label4.Text = "Extracting update...";
                }));

                foreach (var entry in archive.Entries)
                {
                    Log.Verbose("Extracting " + entry.Name);
                    // entry.Name drops any folder part, so every entry lands flat in CurrentPath;
                    // ExtractToFile does not overwrite, so two entries sharing a name throw.
                    entry.ExtractToFile(Path.Combine(CurrentPath, entry.Name));
                    this.BeginInvoke(new Action(() => progressBar1.Value++));
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error("Failed to extract update {Exception}", ex);
            MessageBox.Show("Could not extract the update.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            ResetUpdateButton("Install");
            return;
        }

        var newFiles = Directory.GetFiles(CurrentPath, "*").ToList();
        Log.Information(string.Format("Installing {0} files, replaced files are moved to {1}", newFiles.Count, NewPath));
        // Emptied first because File.Move into it throws when the destination file exists.
        if (!Directory.Exists(NewPath))
        {
            Directory.CreateDirectory(NewPath);
        }
        else
        {
            var oldFiles = Directory.GetFiles(NewPath, "*").ToList();
            Log.Verbose("Clearing " + NewPath);
            foreach (var file in oldFiles)
            {
                File.Delete(file);
            }
        }

        this.Invoke(new Action(() =>
        {
            progressBar1.Value = 0;
            progressBar1.Maximum = newFiles.Count;
            label4.Text = "Installing update...";
        }));

        try
        {
            // The existing file is moved aside before the new one is moved in, because File.Move
            // does not overwrite. If a move fails partway, files already installed stay in place
            // and the ones they replaced remain in NewPath.
            foreach (var file in newFiles)
            {
                var target = Path.Combine(FileArchiver.BaseDirectory, Path.GetFileName(file));
                if (File.Exists(target))
                {
                    Log.Verbose("Replacing " + target);
                    var replaced = Path.Combine(NewPath, Path.GetFileName(file));
                    File.Move(target, replaced);
                }
                Log.Verbose("Installing " + file);
                File.Move(file, target);
                this.BeginInvoke(new Action(() => progressBar1.Value++));
            }
        }
        catch (Exception ex)
        {
            Log.Error("Failed to install update {Exception}", ex);
            MessageBox.Show("Could not install the update.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            ResetUpdateButton("Install");
            return;
        }

        this.Invoke(new Action(() => label4.Text = "Cleaning up..."));
        Log.Information("Update installed");
        // Non-recursive delete; it works because the loop above moved every extracted file out.
        Directory.Delete(CurrentPath);
        Log.Information("Update complete");
        Log.Information("Restarting " + Program.AssemblyNameText + "...");
        this.Invoke(new Action(() => label4.Text = "Restarting..."));
        // Cleared before Close is posted so OnClosing does not cancel it.
        _busy = false;
        await Task.Delay(200);
        var processId = Process.GetCurrentProcess().Id;
        // Passes the running process id and the old version, e.g. pid 4120 gives "--updated 4120
        // <current version>".
        var arguments = string.Format("--updated {0} {1}", processId, Program.CurrentVersion);
        Log.Information("Shutting down " + Program.AssemblyNameText + " to restart it with " + arguments);
        var mainForm = (MainForm)Program.Services.GetService(typeof(MainForm));
        // The close is posted to the UI thread; polling Modal every 100 ms waits until the dialog
        // is gone before the main form shuts down.
        this.BeginInvoke(new Action(Close));
        while (Modal)
            await Task.Delay(100);
        mainForm.Shutdown(arguments);
    }

    /// <summary>
    /// May be called from the download thread, so it re-posts itself to the UI thread first; the
    /// other callbacks below do the same.
    /// </summary>
    private void OnDownloadCompleted()
    {
        if (this.InvokeRequired)
        {
            this.BeginInvoke(new Action(OnDownloadCompleted));
            return;
        }
        button1.Enabled = false;
        _downloading = false;
        _cancellationTokenSource = null;
        // The file is checked against the entry with HasArchive; on failure the dialog stays in
        // the download phase.
        if (!_candidateInformation.HasArchive(FileArchiver.CombineWithWork(_candidateInformation.GetFileName())))
        {
            label4.Text = "Download verification failed";
            MessageBox.Show("The downloaded update could not be verified.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            progressBar1.Value = 0;
            ResetUpdateButton("Download");
            return;
        }
        ResetUpdateButton("Install");
        _downloaded = true;
    }

    private void OnDownloadCancelled()
    {
        if (this.InvokeRequired)
        {
            this.BeginInvoke(new Action(OnDownloadCancelled));
            return;
        }
        button1.Enabled = false;
        _downloading = false;
        _cancellationTokenSource = null;
        label4.Text = "Download cancelled";
        MessageBox.Show("The download was cancelled.", "Update", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        progressBar1.Value = 0;
        ResetUpdateButton("Download");
    }

    /// <summary>
    /// Also reached from button2's fault continuation; the button goes back to its designer text
    /// "Update".
    /// </summary>
    private void OnDownloadError()
    {
        if (this.InvokeRequired)
        {
            this.BeginInvoke(new Action(OnDownloadError));
            return;
        }
        button1.Enabled = false;
        _downloading = false;
        _cancellationTokenSource = null;
        label4.Text = "Download failed";
        progressBar1.Value = 0;
        ResetUpdateButton("Update");
    }

    /// <summary>
    /// percentComplete is boxed, so null converts to 0, and other values round to the nearest
    /// integer, e.g. 42.6 becomes 43.
    /// </summary>
    private void OnDownloadProgress(long? bytesDone, long totalBytes, double? percentComplete)
    {
        if (progressBar1.InvokeRequired)
        {
            this.BeginInvoke(new Action(() => OnDownloadProgress(bytesDone, totalBytes, percentComplete)));
            return;
        }
        progressBar1.Value = Convert.ToInt32(percentComplete);
    }

    /// <summary>
    /// Ends any phase: clears the status text, re-enables both buttons and clears _busy so the form
    /// can close again.
    /// </summary>
    private void ResetUpdateButton(string text)
    {
        if (this.InvokeRequired)
        {
            this.BeginInvoke(new Action(() => ResetUpdateButton(text)));
            return;
        }
        label4.Text = string.Empty;
        button2.Text = text;
        button2.Enabled = true;
        button1.Enabled = true;
        _busy = false;
    }

    private void SetDownloadingStatus()
    {
        label4.Text = "Downloading update...";
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the controls and fixed layout; label3 and linkLabel1 share one row of the table
    /// panel.
    /// </summary>
    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(UpdateForm));
        this.label1 = new Label();
        this.label2 = new Label();
        this.label3 = new Label();
        this.progressBar1 = new ProgressBar();
        this.button2 = new Button();
        this.button1 = new Button();
        this.label4 = new Label();
        this.label5 = new Label();
        this.comboBox1 = new ComboBox();
        this.linkLabel1 = new LinkLabel();
        this.tableLayoutPanel1 = new TableLayoutPanel();
        this.tableLayoutPanel1.SuspendLayout();
        this.SuspendLayout();
        // 
        // label1
        // 
        this.label1.AutoSize = true;
        this.label1.Location = new Point(12, 13);
        this.label1.Name = "label1";
        this.label1.Size = new Size(59, 13);
        this.label1.TabIndex = 0;
        this.label1.Text = "Status";
        // 
        // label2
        // 
        this.label2.AutoSize = true;
        this.label2.Location = new Point(12, 44);
        this.label2.Name = "label2";
        this.label2.Size = new Size(114, 13);
        this.label2.TabIndex = 0;
        this.label2.Text = "Current version";
        // 
        // label3
        // 
        this.label3.AutoSize = true;
        this.label3.Location = new Point(0, 0);
        this.label3.Margin = new Padding(0, 0, 3, 0);
        this.label3.Name = "label3";
        this.label3.Size = new Size(109, 13);
        this.label3.TabIndex = 0;
        this.label3.Text = "New version";
        // 
        // progressBar1
        // 
        this.progressBar1.Location = new Point(15, 87);
        this.progressBar1.Name = "progressBar1";
        this.progressBar1.Size = new Size(435, 23);
        this.progressBar1.TabIndex = 1;
        // 
        // button2
        // 
        this.button2.Location = new Point(216, 125);
        this.button2.Name = "button2";
        this.button2.Size = new Size(114, 28);
        this.button2.TabIndex = 2;
        this.button2.Text = "Update";
        this.button2.UseVisualStyleBackColor = true;
        // 
        // button1
        // 
        this.button1.Location = new Point(336, 125);
        this.button1.Name = "button1";
        this.button1.Size = new Size(114, 28);
        this.button1.TabIndex = 2;
        this.button1.Text = "Cancel";
        this.button1.UseVisualStyleBackColor = true;
        // 
        // label4
        // 
        this.label4.AutoSize = true;
        this.label4.Location = new Point(13, 133);
        this.label4.Name = "label4";
        this.label4.Size = new Size(109, 13);
        this.label4.TabIndex = 0;
        this.label4.Text = "Progress";
        // 
        // label5
        // 
        this.label5.AutoSize = true;
        this.label5.Location = new Point(273, 13);
        this.label5.Name = "label5";
        this.label5.Size = new Size(84, 13);
        this.label5.TabIndex = 0;
        this.label5.Text = "Update channel:";
        // 
        // comboBox1
        // 
        this.comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
        this.comboBox1.FormattingEnabled = true;
        this.comboBox1.Location = new Point(363, 10);
        this.comboBox1.Name = "comboBox1";
        this.comboBox1.Size = new Size(87, 21);
        this.comboBox1.TabIndex = 3;
        // 
        // linkLabel1
        // 
        this.linkLabel1.AutoSize = true;
        this.linkLabel1.Location = new Point(115, 0);
        this.linkLabel1.Name = "linkLabel1";
        this.linkLabel1.Size = new Size(61, 13);
        this.linkLabel1.TabIndex = 4;
        this.linkLabel1.TabStop = true;
        this.linkLabel1.Text = "Changelog";
        this.linkLabel1.Visible = false;
        // 
        // tableLayoutPanel1
        // 
        this.tableLayoutPanel1.ColumnCount = 2;
        this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanel1.Controls.Add(this.label3, 0, 0);
        this.tableLayoutPanel1.Controls.Add(this.linkLabel1, 1, 0);
        this.tableLayoutPanel1.Location = new Point(12, 64);
        this.tableLayoutPanel1.Name = "tableLayoutPanel1";
        this.tableLayoutPanel1.RowCount = 1;
        this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        this.tableLayoutPanel1.Size = new Size(438, 13);
        this.tableLayoutPanel1.TabIndex = 5;
        // 
        // UpdateForm
        // 
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new Size(462, 165);
        this.Controls.Add(this.label4);
        this.Controls.Add(this.tableLayoutPanel1);
        this.Controls.Add(this.comboBox1);
        this.Controls.Add(this.button1);
        this.Controls.Add(this.button2);
        this.Controls.Add(this.progressBar1);
        this.Controls.Add(this.label5);
        this.Controls.Add(this.label2);
        this.Controls.Add(this.label1);
        this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
        this.Icon = (Icon)resources.GetObject("$this.Icon");
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "UpdateForm";
        this.ShowIcon = false;
        this.Text = "Update";
        this.tableLayoutPanel1.ResumeLayout(false);
        this.tableLayoutPanel1.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    /// <summary>
    /// Shows a release's Markdown notes as HTML in a docked WebBrowser inside a modal tool window.
    /// </summary>
    internal class ChangelogForm : Form
    {
        private WebBrowser _browser = new WebBrowser();

        public ChangelogForm()
        {
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Width = 600;
            this.Height = 250;
            _browser.Dock = DockStyle.Fill;
            this.Controls.Add(_browser);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Centres over the owner and clamps to zero; e.g. owner at X=100 with width 462 and
            // this width 600 gives 100+231-300=31.
            int x = this.Owner.Location.X + this.Owner.Width / 2 - this.Width / 2;
            int y = this.Owner.Location.Y + this.Owner.Height / 2 - this.Height / 2;
            this.Location = new Point(Math.Max(0, x), Math.Max(0, y));
        }

        /// <summary>
        /// Converts the notes with Markdig's advanced extensions, wraps them in a page with an
        /// inline style sheet and a version heading, then shows the window modally.
        /// </summary>
        public void ShowChangelog(Form owner, ActionEntry release)
        {
            this.Text = string.Format("Changelog {0}", release.GetVersion());
            var style = "<style>" + AppResources.TextResource + "</style>";
            var pipeline = new MarkdownPipelineBuilder().UseAdvancedExtensions().Build();
            var html = Markdown.ToHtml(release.GetNotes(), pipeline, null);
            var builder = new StringBuilder();
            builder.AppendLine("<html>");
            builder.AppendLine("<head>");
            builder.Append(style);
            builder.AppendLine("</head>");
            builder.AppendLine("<body>");
            builder.AppendLine(string.Format("<h2>{0}</h2>", release.GetVersion()));
            builder.Append(html);
            builder.AppendLine("</body>");
            builder.AppendLine("</html>");
            _browser.DocumentText = builder.ToString();
            // Owner must be set before ShowDialog because OnLoad reads it to position the window.
            this.Owner = owner;
            this.ShowDialog(owner);
        }
    }
}
