/*
 * Event handlers for a form that edits the voices attached to a profile and starts and stops a
 * listener through syncController. The single selected ProfileListItem in sourceList names the
 * profile, and targetList mirrors that profile's voices as kept by deviceRegistry. Voice settings
 * are read from the text boxes, the volume track and the combo box, then either spoken through
 * catalog2 or stored on the profile. BindControls binds websocket settings, and ResetControls and
 * HandleStartClick flip which controls are enabled.
 */
using System;
using System.Windows.Forms;

public partial class MainForm2 : Form
{
    private void HandleDeleteKeyDown(object sender, KeyEventArgs e)
    {
      // Only the Delete key removes a voice; every other key is ignored.
      if (e.KeyCode != Keys.Delete)
        return;

      RemoveSelectedVoice();
    }

    private void HandleSelectionChanged(object sender, EventArgs e)
      => RemoveSelectedVoice();

    /// <summary>
    /// Needs exactly one item selected in each list, of the expected item types, or nothing
    /// happens. The registry is updated before the list item is dropped, so the two stay in step.
    /// </summary>
    private void RemoveSelectedVoice()
    {
      if (targetList.SelectedItems.Count != 1)
        return;

      var it = targetList.SelectedItems[0] as SummaryListItem;
      if (it == null)
        return;

      if (sourceList.SelectedItems.Count != 1)
        return;

      var src = sourceList.SelectedItems[0] as ProfileListItem;
      if (src == null)
        return;

      deviceRegistry.RemoveVoiceFromProfile(src.Profile, it.Data);
      targetList.Items.Remove(it);
    }

    private void HandleSendClick(object sender, EventArgs e)
    {
      // The track value is scaled to a fraction, so 75 gives 0.75f and 100 gives 1.0f.
      var snd = new PlaybackSettings{
        Pitch  = InvariantParsingExtensions.ParseInvariant(hostTextBox.Text),
        Rate   = InvariantParsingExtensions.ParseInvariant(nameTextBox2.Text),
        Volume = ((float)volumeTrack.Value) / 100.0f
      };

      var sea = profileComboBox.SelectedItem as CatalogEntry;
      // With no CatalogEntry selected, the name falls back to an empty string.
      snd.Name = (sea == null) ? "" : sea.ToString();

      var cmd = new DeviceCommand{
        Settings = snd,
        Text     = keyTextBox.Text
      };

      // The text is passed both directly and inside cmd.
      catalog2.SpeakText(keyTextBox.Text, snd, settings.textToSpeech.DeviceGuid, cmd);
    }

    private void HandleFormLoad(object sender, EventArgs e)
    {
      keyTextBox.Text       = string.Empty;
      nameTextBox2.Text     = string.Empty;
      hostTextBox.Text      = string.Empty;
      volumeTrack.Value     = 100;
      // Setting index 0 throws ArgumentOutOfRangeException if the combo box has no items.
      profileComboBox.SelectedIndex = 0;
    }

    private void HandleAddClick(object sender, EventArgs e)
    {
      if (sourceList.SelectedItems.Count != 1)
        return;

      var it = sourceList.SelectedItems[0] as ProfileListItem;
      if (it == null)
        return;

      // Built the same way as in HandleSendClick, but stored on the profile instead of spoken.
      var snd = new PlaybackSettings{
        Pitch  = InvariantParsingExtensions.ParseInvariant(hostTextBox.Text),
        Rate   = InvariantParsingExtensions.ParseInvariant(nameTextBox2.Text),
        Volume = ((float)volumeTrack.Value) / 100.0f
      };

      var sea = profileComboBox.SelectedItem as CatalogEntry;
      snd.Name = (sea == null) ? "" : sea.ToString();

      deviceRegistry.AddVoiceToProfile(it.Profile, snd);
      targetList.Items.Add(new SummaryListItem(snd));
    }

    private void HandleSourceChanged(object sender, EventArgs e)
    {
      if (sourceList.SelectedItems.Count != 1)
        return;

      var it = sourceList.SelectedItems[0] as ProfileListItem;
      if (it == null)
        return;

      // Selecting a profile clears its voices in the registry and empties targetList.
      deviceRegistry.ClearVoices(it.Profile);
      targetList.Items.Clear();
    }

    private void HandleVolumeChanged(object sender, EventArgs e)
    {
      volumeLabel2.Text = string.Format("", ((float)volumeTrack.Value) / 100.0f);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void BindControls()
    {
      // OnPropertyChanged writes each edit back to settings.websockets at once, not on validation.
      autoStartCheckBox.DataBindings.Add("Checked", settings.websockets, "AutoStart", false, DataSourceUpdateMode.OnPropertyChanged);
      portTextBox.DataBindings.Add(      "Text",    settings.websockets, "Volume",    false, DataSourceUpdateMode.OnPropertyChanged);
      intervalTextBox.DataBindings.Add(  "Text",    settings.websockets, "Device",    false, DataSourceUpdateMode.OnPropertyChanged);
      timeoutTextBox.DataBindings.Add(   "Text",    settings.websockets, "Service",   false, DataSourceUpdateMode.OnPropertyChanged);

      // startButton3 stays disabled until ResetControls starts listening.
      startButton3.Enabled = false;
      stopButton.Click += ResetControls;

      startButton3.Click += HandleStartClick;
      intervalTextBox.Leave += HandleTextBoxValidating;
      intervalTextBox.KeyPress += HandleDigitKeyPress;

      // With AutoStart set, listening starts at bind time, as if stopButton were clicked.
      if (settings.websockets.AutoStart)
        ResetControls(null, EventArgs.Empty);
    }

    private void HandleTextBoxValidating(object sender, EventArgs e)
    {
      var txt = sender as TextBox;
      if (txt == null)
        return;

      if (!string.IsNullOrEmpty(txt.Text))
        return;

      txt.Text = "";
      txt.SelectionStart = 1;
    }

    private void HandleDigitKeyPress(object sender, KeyPressEventArgs e)
    {
      // Control characters such as Backspace pass, so digits can still be deleted.
      if (char.IsControl(e.KeyChar))
        return;

      if (char.IsDigit(e.KeyChar))
        return;

      e.Handled = true;
    }

    private void ResetControls(object sender, EventArgs e)
    {
      stopButton.Enabled = false;

      // On failure a message is shown and stopButton is re-enabled so the start can be retried.
      if (!syncController.StartListening())
      {
        MessageBox.Show("", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        stopButton.Enabled = true;
        return;
      }

      startButton3.Enabled    = true;
      timeoutTextBox.Enabled  = false;
      intervalTextBox.Enabled = false;
      portTextBox.Enabled     = false;
    }

    private void HandleStartClick(object sender, EventArgs e)
    {
      // Nothing happens unless the server is running.
      if (!syncController.IsRunning)
        return;

      startButton3.Enabled = false;
      syncController.ShutdownServer();

      stopButton.Enabled      = true;
      timeoutTextBox.Enabled  = true;
      intervalTextBox.Enabled = true;
      portTextBox.Enabled     = true;
    }
}
