/*
 * Lets the user pick a release channel, download that channel's release archive and install it
 * over the running program's files, and shows the release notes on request. LoadChannelsAsync
 * fills the channel map and the chosen release before the form is shown, and OnLoad then builds
 * the combo box and status text from them. The Update button works in two phases. The first click
 * downloads the archive, and the download handlers report back on the UI thread. Once
 * `_downloaded` is set, the next click installs. Installing zips the current files as a backup,
 * extracts the archive into a staging folder, moves replaced files into a per-version backup
 * folder, moves the staged files into place and asks the main form to exit. The `_busy`,
 * `_downloading` and `_downloaded` flags are shared by the click, close and completion handlers.
 */
using Markdig;
using Semver;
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
    #region Form Initializer
    /// <summary>
    /// Set only after a finished download passes the HasArchive check; from then on the Update
    /// button installs instead of downloading.
    /// </summary>
    private bool _downloaded;
    /// <summary>
    /// True from the download click until a completion, failure or cancel handler clears it; while
    /// true, the Close button cancels the download instead of closing the form.
    /// </summary>
    private bool _downloading;
    /// <summary>
    /// While true, OnClosing refuses every close attempt, including the title bar button. It is set
    /// when a download or install starts and is cleared by ResetUpdate or just before the final
    /// close.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Maps a channel name to its release entry. It is filled by LoadChannelsAsync and indexed by
    /// the name chosen in the combo box.
    /// </summary>
    private Dictionary<string, ActionEntry> _channels;
    /// <summary>
    /// The release whose title, notes, archive and version drive every later step; it is replaced
    /// when the user picks another channel.
    /// </summary>
    private ActionEntry _selectedRelease;
    private readonly BotSettings2 _settings;
    private readonly StreamerBotClient _client;
    private readonly VoiceStore _voiceStore;
    /// <summary>
    /// A new source is created for each download, and the download handlers null it again.
    /// CloseButton_Click cancels through it only while `_downloading` is true.
    /// </summary>
    private CancellationTokenSource _cancellationSource;
    private IContainer _components;

    private Label _statusLabel;
    private Label _installedLabel;
    private Label _latestLabel;
    private ProgressBar _progressBar;
    private Button _updateButton;
    private Button _closeButton;
    private Label _progressLabel;
    private Label _channelLabel;
    private ComboBox _channelComboBox;
    private LinkLabel _whatsNewLink;
    private TableLayoutPanel _latestPanel;

    /// <summary>
    /// Built by LoadChannelsAsync: the first name is added unconditionally, and the others only
    /// when the map contains a matching key.
    /// </summary>
    private List<string> _channelNames = new List<string>();

    /// <summary>
    /// Staging folder under the root directory. Archive entries are extracted here before being
    /// moved into place.
    /// </summary>
    private string UpdateDirectory
    {
        get { return Path.Combine(ArchiveTasks.RootDirectory, Module.q<string>(-517479198)); }
    }

    /// <summary>
    /// Includes the running version, so replaced files are kept in a separate folder for each
    /// version they came from.
    /// </summary>
    private string BackupDirectory
    {
        get { return Path.Combine(ArchiveTasks.RootDirectory, string.Format(Module.q<string>(1061550223), Program.CurrentVersion)); }
    }

    /// <summary>
    /// Raised after a user's channel choice; it carries the release title when that release is
    /// newer than the running version, otherwise null.
    /// </summary>
    public event EventHandler<string> ChannelChanged;

    /// <summary>
    /// Channel data is not loaded here: LoadChannelsAsync must finish before the form is shown,
    /// because OnLoad reads `_channelNames` and `_selectedRelease`.
    /// </summary>
    public UpdateForm(
        BotSettings2 settings,
        StreamerBotClient client,
        VoiceStore voiceStore)
    {
        _settings = settings;
        _client = client;
        _voiceStore = voiceStore;
        InitializeComponent();
        StartPosition = FormStartPosition.CenterParent;
        Owner = Program.MainWindow;
        _progressBar.Minimum = 0;
        _progressBar.Maximum = 100;
        _progressBar.Value = 0;
        _updateButton.Click += UpdateButton_Click;
        _closeButton.Click += CloseButton_Click;
        _progressLabel.Text = string.Empty;
        // SelectionChangeCommitted fires only on a user's choice, so OnLoad setting SelectedItem
        // does not run this handler or raise ChannelChanged.
        _channelComboBox.SelectionChangeCommitted += Beta_CheckedChanged;
        _installedLabel.Text = string.Format(Module.t<string>(-862691903), Program.CurrentVersion);
        _whatsNewLink.LinkClicked += WhatsNew_LinkClicked;
    }

    /// <summary>
    /// Saves the picked channel to settings and swaps in its release. The chosen item's text must
    /// be a key of `_channels`, or the indexer throws KeyNotFoundException.
    /// </summary>
    private void Beta_CheckedChanged(object sender, EventArgs e)
    {
        _settings.UpdateChannel = _channelComboBox.SelectedItem.ToString();
        _selectedRelease = _channels[_settings.UpdateChannel];
        _latestLabel.Text = string.Concat(new string[]
        {
            Module.p<string>(1431663777),
            _selectedRelease.GetTitle(),
            Module.p<string>(342525768),
            _selectedRelease.GetSummary(),
            Module.q<string>(-1197329895)
        });

        // Update is enabled only when the selected release is newer than the running version; an
        // equal or older release leaves it disabled.
        if (_selectedRelease.IsNewerThan(Program.CurrentVersion))
        {
            _statusLabel.Text = Module.r<string>(-793905134);
            Log.Information(Module.r<string>(-437643233) + _selectedRelease.GetTitle());
            _updateButton.Enabled = true;
            ChannelChanged?.Invoke(this, _selectedRelease.GetTitle());
            return;
        }

        _statusLabel.Text = Module.q<string>(-196499744);
        _updateButton.Enabled = false;
        ChannelChanged?.Invoke(this, null);
    }

    /// <summary>
    /// Returns false when the fetch throws ChannelException, returns an empty map, or has no entry
    /// for the configured channel even after the fallback. Any other exception propagates to the
    /// caller. After ConfigureAwait(false) the rest may run off the UI thread, and it touches only
    /// fields and settings, not controls.
    /// </summary>
    public async Task<bool> LoadChannelsAsync(
        Action<string> onUpdateAvailable = null)
    {
        try
        {
            _channels = await _client.FetchEntriesAsync().ConfigureAwait(false);
        }
        catch (ChannelException)
        {
            return false;
        }

        if (_channels.Count == 0)
            return false;

        // Calling this twice would add the names twice, since the list is never cleared.
        _channelNames.Add(Module.s<string>(1100325461));
        if (_channels.ContainsKey(Module.q<string>(-1792106401)))
            _channelNames.Add(Module.t<string>(-810227766));

        if (_channels.ContainsKey(Module.p<string>(1321634802)))
            _channelNames.Add(Module.r<string>(-813729618));

        // A saved channel that no longer exists falls back to a fixed name. If that name is
        // missing too, TryGetValue below fails and the method returns false.
        if (!_channels.ContainsKey(_settings.UpdateChannel))
            _settings.UpdateChannel = Module.r<string>(184419731);

        if (!_channels.TryGetValue(_settings.UpdateChannel, out _selectedRelease))
            return false;

        // The callback fires only if one was given and the release is strictly newer, for example
        // for a startup notice without opening the form.
        if (onUpdateAvailable != null
            && _selectedRelease != null
            && _selectedRelease.IsNewerThan(Program.CurrentVersion))
        {
            onUpdateAvailable(_selectedRelease.GetTitle());
        }

        return true;
    }

    #endregion
    #region Event Handlers

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        // Rebuilt on every load, so reopening the form does not duplicate items.
        _channelComboBox.Items.Clear();
        _channelComboBox.Items.AddRange(_channelNames.ToArray());

        if (_channelNames.Contains(_settings.UpdateChannel))
        {
            _channelComboBox.SelectedItem = _settings.UpdateChannel;
        }
        else
        {
            // The saved channel is not in the list, so the first entry is shown and settings are
            // reset to the fallback channel name.
            _channelComboBox.SelectedIndex = 0;
            _settings.UpdateChannel = Module.r<string>(184419731);
        }

        // With a single channel there is nothing to choose, so the box is disabled.
        if (_channelComboBox.Items.Count == 1)
            _channelComboBox.Enabled = false;

        _latestLabel.Text = string.Concat(new string[]
        {
            Module.r<string>(1097689693),
            _selectedRelease.GetTitle(),
            Module.q<string>(1459585659),
            _selectedRelease.GetSummary(),
            Module.t<string>(-1922321864)
        });
        // Places the link 6 pixels to the right of the label, whose AutoSize width follows the
        // text just assigned.
        _whatsNewLink.Left = _latestLabel.Left + _latestLabel.Width + 6;
        _whatsNewLink.Visible = true;

        if (_selectedRelease.IsNewerThan(Program.CurrentVersion))
        {
            _statusLabel.Text = Module.s<string>(-989136056);
            Log.Information(Module.t<string>(-2048271931) + _selectedRelease.GetTitle());
            _updateButton.Enabled = true;
            return;
        }

        _statusLabel.Text = Module.p<string>(753972043);
        _updateButton.Enabled = false;
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        base.OnClosing(e);
        if (!_busy)
            return;

        // Cancelling here keeps the window open while a download or install is under way.
        e.Cancel = true;
    }

    private void CloseButton_Click(object sender, EventArgs e)
    {
        // Stays disabled after a cancel until a download handler re-enables it through
        // ResetUpdate.
        _closeButton.Enabled = false;
        if (_downloading)
        {
            // The form stays open; the cancel is reported through OnDownloadCanceled or the
            // TaskCanceledException catch.
            _cancellationSource.Cancel();
            return;
        }
        Close();
    }

    private void UpdateButton_Click(object sender, EventArgs e)
    {
        _updateButton.Enabled = false;
        _closeButton.Enabled = false;

        // The second phase installs an archive already downloaded and checked; both buttons stay
        // disabled because install cannot be cancelled.
        if (_downloaded)
        {
            _updateButton.Text = Module.p<string>(807474022);
            ObserveFailure(Task.Run(new Func<Task>(InstallUpdateAsync)), Module.s<string>(-544333238), Module.s<string>(178496481));
            return;
        }

        _updateButton.Text = Module.q<string>(1041876116);
        _downloading = true;
        // Close is re-enabled only for the download, where it acts as the cancel button.
        _closeButton.Enabled = true;
        // Runs on a pool thread, so every control update in DownloadUpdateAsync and the handlers
        // has to be marshalled back to the UI thread.
        ObserveFailure(Task.Run(new Func<Task>(DownloadUpdateAsync)), Module.s<string>(-692600844), Module.s<string>(-762706729));
    }

    void WhatsNew_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        var dialog = new ChangelogDialog();
        // ShowChangelog sets the owner and shows the dialog modally.
        dialog.ShowChangelog(this, _selectedRelease);
    }
    #endregion

    #region Form Methods

    private async Task DownloadUpdateAsync()
    {
        // A stale archive from an earlier attempt is deleted, so HasArchive later checks only this
        // download.
        var path = ArchiveTasks.GetArchivePath(_selectedRelease.GetFileName());
        if (File.Exists(path))
            File.Delete(path);

        _busy = true;
        _cancellationSource = new CancellationTokenSource();

        // The release's download URL is sent to the client, and its text reply is the address the
        // job actually downloads. If this throws, ObserveFailure reports it and clears `_busy`
        // through ResetUpdate.
        var url = await _client.RequestTextAsync(_selectedRelease.GetDownloadUrl());

        using (var job = new DownloadJob(url, path, null, _cancellationSource.Token))
        {
            // Invoke blocks until the UI thread has shown the starting text, so it appears before
            // any progress callback.
            Invoke(new Action(ShowDownloadStarting));
            job.SetProgressHandler(OnDownloadProgress);
            job.SetCompletedHandler(OnDownloadCompleted);
            job.SetFailedHandler(OnDownloadFailed);
            job.SetCanceledHandler(OnDownloadCanceled);

            try
            {
                await job.StartAsync();
            }
            catch (TaskCanceledException)
            {
                // A cancel can reach both this catch and OnDownloadCanceled; both only reset flags
                // and buttons, so running both is harmless.
                Log.Information(Module.r<string>(328579633));
                _downloading = false;
                ResetUpdate(Module.q<string>(3338197));
            }
        }
    }

    /// <summary>
    /// Each stage has its own catch that logs the error, shows a message and resets the button. The
    /// catch does not roll back files that an earlier stage already wrote or moved.
    /// </summary>
    private async Task InstallUpdateAsync()
    {
        List<string> filesToArchive;
        List<string> archiveEntries;

        _busy = true;
        var fileName = _selectedRelease.GetFileName();
        Log.Information(string.Format(Module.s<string>(-1738529922), Program.CurrentVersion, _selectedRelease.GetVersion()));
        Log.Information(Module.t<string>(1945693738) + fileName);

        if (!File.Exists(ArchiveTasks.GetArchivePath(fileName)))
        {
            Log.Error(Module.p<string>(911452963), Module.r<string>(2056190074));
            MessageBox.Show(
                string.Concat(new string[]
                {
                    Module.s<string>(849728626),
                    fileName,
                    Module.p<string>(269429215),
                    Environment.NewLine,
                    Environment.NewLine,
                    Module.q<string>(406110950),
                    Program.AssemblyNameText,
                    Module.q<string>(206273009)
                }),
                Module.q<string>(2130509287), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            // Ends the process at once when the archive is gone, so none of the install steps run.
            Environment.Exit(0);
        }

        // The backup name is formatted with the version and the current time, and
        // FileMode.CreateNew throws if that file already exists; the catch below handles it.
        var backupPath = Path.Combine(
            ArchiveTasks.ExportDirectory,
            string.Format(Module.s<string>(202663989), Program.CurrentVersion, DateTime.Now));
        // Only files directly in the root whose names do not end with the excluded suffix are
        // backed up; subfolders are not searched.
        filesToArchive = Directory.GetFiles(ArchiveTasks.RootDirectory, Module.q<string>(366762736))
            .Where(x => !x.EndsWith(Module.t<string>(1790129309)))
            .ToList();

        // Invoke is synchronous, so Maximum is set before the loop queues any increment. The
        // increments stop at the file count and never pass Maximum.
        Invoke(new Action(() =>
        {
            _progressBar.Value = 0;
            _progressBar.Maximum = filesToArchive.Count;
            _progressLabel.Text = Module.p<string>(1603953673);
        }));

        Log.Information(string.Format(
            Module.q<string>(2004814478),
            Path.GetFileName(backupPath),
            Program.AssemblyNameText,
            Program.CurrentVersion,
            filesToArchive.Count));

        try
        {
            // With no matching files, no backup zip is created.
            if (filesToArchive.Count > 0)
            {
                using (var stream = new FileStream(backupPath, FileMode.CreateNew))
                {
                    using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
                    {
                        foreach (var file in filesToArchive.Select(x => new FileInfo(x)))
                        {
                            Log.Verbose(Module.t<string>(987482747) + file.Name);
                            archive.CreateEntryFromFile(file.FullName, file.Name);
                            BeginInvoke(new Action(() => _progressBar.Value++));
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(Module.r<string>(1951679140), ex);
            MessageBox.Show(Module.q<string>(1166114500), Module.p<string>(-702365349), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            ResetUpdate(Module.p<string>(486462148));
            return;
        }

        Log.Information(Module.s<string>(537081742));
        // Old files are cleared first because ExtractToFile without overwrite throws IOException
        // when the target already exists.
        if (!Directory.Exists(UpdateDirectory))
        {
            Directory.CreateDirectory(UpdateDirectory);
        }
        else
        {
            foreach (var f in Directory.GetFiles(UpdateDirectory, Module.t<string>(-643622115)).ToList())
                File.Delete(f);
        }

        Log.Information(Module.p<string>(-987709237) + UpdateDirectory);
        try
        {
            using (var archive = ZipFile.OpenRead(ArchiveTasks.GetArchivePath(fileName)))
            {
                var entryCount = archive.Entries.Count;
                Invoke(new Action(() =>
                {
                    _progressBar.Value = 0;
                    _progressBar.Maximum = entryCount;
                    _progressLabel.Text = Module.p<string>(1749650634);
                }));

                foreach (var entry in archive.Entries)
                {
                    Log.Verbose(Module.r<string>(-1520479032) + entry.Name);
                    // Only the entry's file name is used, so the staging folder is flat whatever
                    // folders the archive contains.
                    entry.ExtractToFile(Path.Combine(UpdateDirectory, entry.Name));
                    BeginInvoke(new Action(() => _progressBar.Value++));
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(Module.s<string>(1909372737), ex);
            MessageBox.Show(Module.r<string>(-140661847), Module.s<string>(178496481), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            ResetUpdate(Module.s<string>(-544333238));
            return;
        }

        // The list comes from what actually landed in the staging folder, not from the archive's
        // entry list.
        archiveEntries = Directory.GetFiles(UpdateDirectory, Module.r<string>(1114626983)).ToList();
        Log.Information(string.Format(Module.t<string>(561298384), archiveEntries.Count, BackupDirectory));
        if (!Directory.Exists(BackupDirectory))
        {
            Directory.CreateDirectory(BackupDirectory);
        }
        else
        {
            // Files left in this version's backup folder are deleted, because File.Move below
            // throws if its destination exists.
            var oldBackups = Directory.GetFiles(BackupDirectory, Module.s<string>(-654718303)).ToList();
            Log.Verbose(Module.r<string>(-1319732872) + BackupDirectory);
            foreach (var f in oldBackups)
                File.Delete(f);
        }

        Invoke(new Action(() =>
        {
            _progressBar.Value = 0;
            _progressBar.Maximum = archiveEntries.Count;
            _progressLabel.Text = Module.p<string>(1764459610);
        }));

        try
        {
            foreach (var source in archiveEntries)
            {
                // Each staged file goes to the root under the same name. A file already there is
                // moved into the backup folder first, since File.Move does not overwrite.
                var target = Path.Combine(ArchiveTasks.RootDirectory, Path.GetFileName(source));
                if (File.Exists(target))
                {
                    Log.Verbose(Module.s<string>(879555331) + target);
                    var backup = Path.Combine(BackupDirectory, Path.GetFileName(source));
                    File.Move(target, backup);
                }

                Log.Verbose(Module.p<string>(-1751545919) + source);
                File.Move(source, target);
                BeginInvoke(new Action(() => _progressBar.Value++));
            }
        }
        catch (Exception ex)
        {
            Log.Error(Module.s<string>(380758300), ex);
            MessageBox.Show(Module.s<string>(-1271956235), Module.s<string>(178496481), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            ResetUpdate(Module.s<string>(-544333238));
            return;
        }

        Invoke(new Action(() => _progressLabel.Text = Module.p<string>(1642646676)));
        Log.Information(Module.s<string>(-554785713));
        // The non-recursive Delete succeeds only on an empty folder, which holds once every staged
        // file has been moved out.
        Directory.Delete(UpdateDirectory);
        Log.Information(Module.t<string>(-718168696));
        Log.Information(Module.p<string>(1027531972) + Program.AssemblyNameText + Module.s<string>(-2047450565));
        Invoke(new Action(() => _progressLabel.Text = Module.r<string>(-1169991519)));

        // `_busy` is cleared before the close is queued, otherwise OnClosing would cancel it. The
        // short delay gives queued progress updates time to run.
        _busy = false;
        await Task.Delay(200);

        var processId = Process.GetCurrentProcess().Id;
        // The arguments carry this process's id and the running version and are handed to the main
        // form's Exit.
        var arguments = string.Format(Module.r<string>(2115663526), processId, Program.CurrentVersion);
        Log.Information(Module.q<string>(930025216) + Program.AssemblyNameText);

        var mainForm = (MainForm)Program.Services.GetService(typeof(MainForm));
        // The close is queued on the UI thread while Exit is called from this pool thread.
        BeginInvoke(new Action(Close));
        mainForm.Exit(arguments);
    }

    private void OnDownloadCompleted()
    {
        // Called from the download job's context, so it re-posts itself to the UI thread before
        // touching any control.
        if (InvokeRequired)
        {
            BeginInvoke(new Action(OnDownloadCompleted));
            return;
        }

        _closeButton.Enabled = false;
        _downloading = false;
        _cancellationSource = null;

        // HasArchive decides between success and failure. On failure the button returns to its
        // download text and `_downloaded` stays false, so the next click downloads again.
        if (!_selectedRelease.HasArchive(ArchiveTasks.GetArchivePath(_selectedRelease.GetFileName())))
        {
            _progressLabel.Text = Module.s<string>(1388804837);
            MessageBox.Show(Module.s<string>(-902918499), Module.t<string>(146155243), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            _progressBar.Value = 0;
            ResetUpdate(Module.s<string>(-692600844));
            return;
        }

        // Success sets the button's next text and only then `_downloaded`, so the next Update
        // click installs.
        ResetUpdate(Module.s<string>(-544333238));
        _downloaded = true;
    }

    private void OnDownloadFailed()
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(OnDownloadFailed));
            return;
        }

        _closeButton.Enabled = false;
        _downloading = false;
        _cancellationSource = null;
        _progressLabel.Text = Module.q<string>(-1834551486);
        // Unlike a cancel, a failure tells the user with a message box before resetting.
        MessageBox.Show(Module.q<string>(1382529677), Module.s<string>(-762706729), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        _progressBar.Value = 0;
        ResetUpdate(Module.s<string>(-692600844));
    }

    private void OnDownloadCanceled()
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(OnDownloadCanceled));
            return;
        }

        _closeButton.Enabled = false;
        _downloading = false;
        _cancellationSource = null;
        _progressLabel.Text = Module.s<string>(-2072947675);
        _progressBar.Value = 0;
        ResetUpdate(Module.t<string>(1997243884));
    }

    private void OnDownloadProgress(long? totalBytes, long bytesReceived, double? percent)
    {
        // Progress arrives off the UI thread; the call re-posts itself with the same arguments.
        if (_progressBar.InvokeRequired)
        {
            BeginInvoke(new Action(() => OnDownloadProgress(totalBytes, bytesReceived, percent)));
            return;
        }

        // The bar runs from 0 to 100 as set in the constructor. A null percent becomes 0, and
        // halves round to even, so 49.5 gives 50 and 50.5 also gives 50.
        _progressBar.Value = Convert.ToInt32(percent);
    }

    /// <summary>
    /// This is the common way back to an idle state: both buttons re-enabled and `_busy` cleared,
    /// so the form can close again.
    /// </summary>
    private void ResetUpdate(string buttonText)
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(() => ResetUpdate(buttonText)));
            return;
        }

        _updateButton.Text = buttonText;
        _progressLabel.Text = string.Empty;
        _updateButton.Enabled = true;
        _closeButton.Enabled = true;
        _busy = false;
    }

    private void ShowDownloadStarting()
    {
        _progressLabel.Text = Module.r<string>(667904244);
    }

    private void ObserveFailure(Task task, string buttonText, string caption)
    {
        // Runs only when the task faulted, on a pool thread; ResetUpdate marshals itself to the UI
        // thread.
        task.ContinueWith(t =>
        {
            // GetBaseException unwraps the AggregateException down to the error the task actually
            // threw.
            var ex = t.Exception.GetBaseException();
            Log.Error(ex, "Update task failed");
            // Cleared here too, because a fault in DownloadUpdateAsync before the job starts never
            // reaches a download handler.
            _downloading = false;
            MessageBox.Show(ex.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            ResetUpdate(buttonText);
        }, TaskContinuationOptions.OnlyOnFaulted);
    }

    protected override void Dispose(bool disposing)
    {
        // `_components` is never assigned in this class, so only the base disposal of the child
        // controls runs in practice.
        if (disposing && _components != null)
            _components.Dispose();

        base.Dispose(disposing);
    }

    /// <summary>
    /// Lays out a fixed-size tool window. The latest-release label and the what's-new link share a
    /// two-column table row so they sit side by side. Layout is suspended while properties are set
    /// and applied once at the end.
    /// </summary>
    private void InitializeComponent()
    {
        var resources = new ComponentResourceManager(typeof(UpdateForm));
        _statusLabel = new Label();
        _installedLabel = new Label();
        _latestLabel = new Label();
        _progressBar = new ProgressBar();
        _updateButton = new Button();
        _closeButton = new Button();
        _progressLabel = new Label();
        _channelLabel = new Label();
        _channelComboBox = new ComboBox();
        _whatsNewLink = new LinkLabel();
        _latestPanel = new TableLayoutPanel();
        _latestPanel.SuspendLayout();
        SuspendLayout();

        _statusLabel.AutoSize = true;
        _statusLabel.Location = new Point(12, 13);
        _statusLabel.Name = Module.p<string>(-1778454963);
        _statusLabel.Size = new Size(59, 13);
        _statusLabel.TabIndex = 0;
        _statusLabel.Text = Module.s<string>(-45536207);

        _installedLabel.AutoSize = true;
        _installedLabel.Location = new Point(12, 44);
        _installedLabel.Name = Module.p<string>(-836278351);
        _installedLabel.Size = new Size(114, 13);
        _installedLabel.TabIndex = 0;
        _installedLabel.Text = Module.t<string>(-196269299);

        _latestLabel.AutoSize = true;
        _latestLabel.Location = new Point(0, 0);
        _latestLabel.Margin = new Padding(0, 0, 3, 0);
        _latestLabel.Name = Module.r<string>(-940952230);
        _latestLabel.Size = new Size(109, 13);
        _latestLabel.TabIndex = 0;
        _latestLabel.Text = Module.q<string>(-275196172);

        _progressBar.Location = new Point(15, 87);
        _progressBar.Name = Module.r<string>(-1215221938);
        _progressBar.Size = new Size(435, 23);
        _progressBar.TabIndex = 1;

        _updateButton.Location = new Point(216, 125);
        _updateButton.Name = Module.q<string>(1782205559);
        _updateButton.Size = new Size(114, 28);
        _updateButton.TabIndex = 2;
        _updateButton.Text = Module.r<string>(1527475142);
        _updateButton.UseVisualStyleBackColor = true;

        _closeButton.Location = new Point(336, 125);
        _closeButton.Name = Module.s<string>(-894862663);
        _closeButton.Size = new Size(114, 28);
        _closeButton.TabIndex = 2;
        _closeButton.Text = Module.t<string>(-30577639);
        _closeButton.UseVisualStyleBackColor = true;

        _progressLabel.AutoSize = true;
        _progressLabel.Location = new Point(13, 133);
        _progressLabel.Name = Module.p<string>(-1317796162);
        _progressLabel.Size = new Size(109, 13);
        _progressLabel.TabIndex = 0;
        _progressLabel.Text = Module.r<string>(-1059706197);

        _channelLabel.AutoSize = true;
        _channelLabel.Location = new Point(273, 13);
        _channelLabel.Name = Module.t<string>(-520487351);
        _channelLabel.Size = new Size(84, 13);
        _channelLabel.TabIndex = 0;
        _channelLabel.Text = Module.s<string>(-420233140);

        _channelComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
        _channelComboBox.FormattingEnabled = true;
        _channelComboBox.Location = new Point(363, 10);
        _channelComboBox.Name = Module.p<string>(-1656642029);
        _channelComboBox.Size = new Size(87, 21);
        _channelComboBox.TabIndex = 3;

        _whatsNewLink.AutoSize = true;
        _whatsNewLink.Location = new Point(115, 0);
        _whatsNewLink.Name = Module.t<string>(500534998);
        _whatsNewLink.Size = new Size(61, 13);
        _whatsNewLink.TabIndex = 4;
        _whatsNewLink.TabStop = true;
        _whatsNewLink.Text = Module.t<string>(-1454567926);
        _whatsNewLink.Visible = false;

        _latestPanel.ColumnCount = 2;
        _latestPanel.ColumnStyles.Add(new ColumnStyle());
        _latestPanel.ColumnStyles.Add(new ColumnStyle());
        _latestPanel.Controls.Add(_latestLabel, 0, 0);
        _latestPanel.Controls.Add(_whatsNewLink, 1, 0);
        _latestPanel.Location = new Point(12, 64);
        _latestPanel.Name = Module.p<string>(-2019688032);
        _latestPanel.RowCount = 1;
        _latestPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        _latestPanel.Size = new Size(438, 13);
        _latestPanel.TabIndex = 5;

        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(462, 165);
        Controls.Add(_channelComboBox);
        Controls.Add(_closeButton);
        Controls.Add(_updateButton);
        Controls.Add(_progressBar);
        Controls.Add(_progressLabel);
        Controls.Add(_latestPanel);
        Controls.Add(_channelLabel);
        Controls.Add(_installedLabel);
        Controls.Add(_statusLabel);
        FormBorderStyle = FormBorderStyle.FixedToolWindow;
        Icon = (Icon)resources.GetObject(Module.t<string>(885296446));
        MaximizeBox = false;
        MinimizeBox = false;
        Name = Module.p<string>(-1924151924);
        ShowIcon = false;
        Text = Module.q<string>(1356661828);
        _latestPanel.ResumeLayout(false);
        _latestPanel.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }
    #endregion

    /// <summary>
    /// Shows a release's notes, converted from Markdown to HTML, in a WebBrowser inside a resizable
    /// modal tool window.
    /// </summary>
    private class ChangelogDialog : Form
    {
        private WebBrowser _browser = new WebBrowser();

        public ChangelogDialog()
        {
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Width = 600;
            Height = 250;
            _browser.Dock = DockStyle.Fill;
            Controls.Add(_browser);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Owner is assigned in ShowChangelog before ShowDialog, so it is set when this runs.
            int x, y;
            Point p = Owner.Location;
            x = p.X + Owner.Width / 2 - Width / 2;
            y = p.Y + Owner.Height / 2 - Height / 2;

            // Centres the dialog on its owner, clamped to stay off negative coordinates. For an
            // owner at (100, 50) sized 400×300 and a 600×250 dialog, x = 100 + 200 − 300 = 0 and y
            // = 50 + 150 − 125 = 75.
            Location = new Point(Math.Max(0, x), Math.Max(0, y));
        }

        public void ShowChangelog(Form owner, ActionEntry release)
        {
            Text = string.Format(Module.p<string>(1996301519), release.GetVersion());

            string style = Module.s<string>(141479859) + AppResources.ChangelogCss + Module.p<string>(-681822448);
            // The advanced extensions let Markdig render tables and other extended Markdown in the
            // notes.
            MarkdownPipeline pipeline = new MarkdownPipelineBuilder().UseAdvancedExtensions().Build();
            string body = Markdown.ToHtml(release.GetNotes(), pipeline);

            // Builds the page as the style block from the changelog CSS resource, a version
            // heading line and the rendered notes, wrapped in fixed opening and closing text.
            StringBuilder html = new StringBuilder();
            html.AppendLine(Module.p<string>(-369569516));
            html.AppendLine(Module.q<string>(1418781020));
            html.Append(style);
            html.AppendLine(Module.s<string>(-107586256));
            html.AppendLine(Module.t<string>(177450927));
            html.AppendLine(string.Format(Module.r<string>(393634536), release.GetVersion()));
            html.Append(body);
            html.AppendLine(Module.s<string>(-177692141));
            html.AppendLine(Module.s<string>(1755445934));

            // The page is assigned before ShowDialog, so the browser starts loading it before the
            // dialog appears.
            _browser.DocumentText = html.ToString();

            Owner = owner;
            ShowDialog(owner);
        }
    }
}
