using System;
using System.Windows.Forms;

public partial class MainForm2 : Form
{
  private void InitializeBindings()
  {
    enableCheckBox2.Checked = settings.Enabled;
    enableCheckBox2.Click += OnEnableClick;
    stickyVoiceCheckBox.Checked = settings.StickyRandomVoice;
    stickyVoiceCheckBox.Click += OnStickyVoiceClick;

    whoFilterTextbox.DataBindings.Add(nameof(TextBox.Text), settings, nameof(AppSettings.WhoFilterTextUi), false, DataSourceUpdateMode.OnPropertyChanged);
    SelectVoice(defaultVoiceCombo, settings.DefaultVoice);
    defaultVoiceCombo.KeyDown += OnVoiceComboKeyDown;
    defaultVoiceCombo.TextUpdate += OnVoiceComboTextUpdate;
    defaultVoiceCombo.SelectedIndexChanged += OnDefaultVoiceChanged;

    usernameFormatTextbox.DataBindings.Add(nameof(Control.Enabled), settings, nameof(AppSettings.ReadUsername), false, DataSourceUpdateMode.OnPropertyChanged);
    languageCombo.DataBindings.Add(nameof(ComboBox.SelectedItem), settings, nameof(AppSettings.Language), false, DataSourceUpdateMode.OnPropertyChanged);
    wordFilterTextbox.DataBindings.Add(nameof(TextBox.Text), settings, "WordsFilterUI", false, DataSourceUpdateMode.OnPropertyChanged);

    SelectVoice(highlightVoiceCombo, settings.HighlightVoice);
    highlightVoiceCombo.KeyDown += OnVoiceComboKeyDown;
    highlightVoiceCombo.TextUpdate += OnVoiceComboTextUpdate;
    highlightVoiceCombo.SelectedIndexChanged += OnHighlightVoiceChanged;

    whoFilterCheckbox.DataBindings.Add(nameof(CheckBox.Checked), settings, nameof(AppSettings.WhoFilter), false, DataSourceUpdateMode.OnPropertyChanged);
    wordFilterCheckbox.DataBindings.Add(nameof(CheckBox.Checked), settings, nameof(AppSettings.WordsFilter), false, DataSourceUpdateMode.OnPropertyChanged);
    audioDeviceCombo.DataBindings.Add(nameof(ComboBox.SelectedItem), settings, nameof(AppSettings.AudioDevice), false, DataSourceUpdateMode.OnPropertyChanged);
    usernameFormatTextbox.DataBindings.Add(nameof(TextBox.Text), settings, nameof(AppSettings.UsernameFormat), false, DataSourceUpdateMode.OnPropertyChanged);
    readUsernameCheckbox.DataBindings.Add(nameof(CheckBox.Checked), settings, nameof(AppSettings.ReadUsername), false, DataSourceUpdateMode.OnPropertyChanged);
    randomVoiceWarningLabel.DataBindings.Add(nameof(Control.Visible), settings, nameof(AppSettings.StickyRandomVoice), false, DataSourceUpdateMode.OnPropertyChanged);
    voiceProviderCombo.DataBindings.Add(nameof(ComboBox.SelectedValue), settings, nameof(AppSettings.VoiceProvider), false, DataSourceUpdateMode.OnPropertyChanged);

    urlFilterCombo.SelectedIndex = (int)settings.UrlFilter;

    commandsListBox.Items.Clear();
    foreach (var command in settings.speakingCommands)
    {
      commandsListBox.Items.Add(command);
    }

    resultListBox.Items.Clear();
    foreach (var prefix in settings.ignorePrefixes)
    {
      resultListBox.Items.Add(prefix);
    }

    moderatorCheckbox.Tag = ChatterRoles.Moderator;
    subscriberCheckbox.Tag = ChatterRoles.Subscriber;
    vipCheckbox.Tag = ChatterRoles.Vip;
    regularCheckbox.Tag = ChatterRoles.Regular;
    viewerCheckbox.Tag = ChatterRoles.Viewer;
    moderatorCheckbox.Checked = settings.Permissions.HasFlag(ChatterRoles.Moderator);
    subscriberCheckbox.Checked = settings.Permissions.HasFlag(ChatterRoles.Subscriber);
    vipCheckbox.Checked = settings.Permissions.HasFlag(ChatterRoles.Vip);
    regularCheckbox.Checked = settings.Permissions.HasFlag(ChatterRoles.Regular);
    viewerCheckbox.Checked = settings.Permissions.HasFlag(ChatterRoles.Viewer);

    repeatFilterCombo.DataBindings.Add(nameof(ComboBox.SelectedIndex), settings, nameof(AppSettings.RepeatFilter), false, DataSourceUpdateMode.OnPropertyChanged);
    maxLengthNumeric.DataBindings.Add(nameof(NumericUpDown.Value), settings, nameof(AppSettings.MaxLength), false, DataSourceUpdateMode.OnPropertyChanged);
    streamElementsJwtTextbox.DataBindings.Add(nameof(TextBox.Text), settings, nameof(AppSettings.StreamElementsJwt), false, DataSourceUpdateMode.OnPropertyChanged);
    volumeNumeric.DataBindings.Add(nameof(NumericUpDown.Value), settings, nameof(AppSettings.Volume), false, DataSourceUpdateMode.OnPropertyChanged);
    emoteModeCombo.DataBindings.Add(nameof(ComboBox.SelectedIndex), settings, nameof(AppSettings.EmoteMode), false, DataSourceUpdateMode.OnPropertyChanged);
    filterEmotesCheckbox.DataBindings.Add(nameof(CheckBox.Checked), settings, nameof(AppSettings.FilterEmotes), false, DataSourceUpdateMode.OnPropertyChanged);

    allowedEmotesListBox.Items.Clear();
    foreach (var emote in settings.allowedEmotes)
    {
      allowedEmotesListBox.Items.Add(emote);
    }

    addEmoteButton.Click += OnAddVoiceClick;
    removeEmoteButton.Click += RemoveSelectedVoice;
    allowedEmotesListBox.MouseDoubleClick += OnRemoveVoiceMouseClick;
    allowedEmotesListBox.SelectedIndexChanged += OnAllowedEmoteSelectionChanged;
    emoteTextBox.TextChanged += UpdateAddButtonState;

    rateTrackBar.DataBindings.Add(nameof(TrackBar.Maximum), settings, nameof(AppSettings.MaxRate), false, DataSourceUpdateMode.OnPropertyChanged);
    streamElementsChannelIDTextbox.DataBindings.Add(nameof(TextBox.Text), settings, nameof(AppSettings.StreamElementsChannelId), false, DataSourceUpdateMode.OnPropertyChanged);
    cheerModeCombo.DataBindings.Add(nameof(ComboBox.SelectedIndex), settings, nameof(AppSettings.CheerMode), false, DataSourceUpdateMode.OnPropertyChanged);
    minBitsNumeric.DataBindings.Add(nameof(NumericUpDown.Value), settings, nameof(AppSettings.MinBits), false, DataSourceUpdateMode.OnPropertyChanged);
    minRaidNumeric.DataBindings.Add(nameof(NumericUpDown.Value), settings, nameof(AppSettings.MinRaidViewers), false, DataSourceUpdateMode.OnPropertyChanged);
    cheerModeCombo.DataBindings.Add(nameof(Control.Enabled), settings, nameof(AppSettings.ReadCheers), false, DataSourceUpdateMode.OnPropertyChanged);
    streamLabsJwtTextbox.DataBindings.Add(nameof(TextBox.Text), settings, nameof(AppSettings.StreamLabsSocketToken), false, DataSourceUpdateMode.OnPropertyChanged);
  }

  private void OnHighlightVoiceChanged(object sender, EventArgs e)
  {
    var combo = (ComboBox)sender;
    if (combo.SelectedItem == null)
    {
      return;
    }
    var voice = combo.SelectedItem as VoiceInfo;
    if (voice == null)
    {
      throw new InvalidOperationException("The selected item is not a voice.");
    }
    settings.HighlightVoice = voice.Id;
  }

  private void OnDefaultVoiceChanged(object sender, EventArgs e)
  {
    var combo = (ComboBox)sender;
    if (combo.SelectedItem == null)
    {
      return;
    }
    var voice = combo.SelectedItem as VoiceInfo;
    if (voice == null)
    {
      throw new InvalidOperationException("The selected item is not a voice.");
    }
    settings.DefaultVoice = voice.Id;
  }

  private void OnPermissionCheckChanged(object sender, EventArgs e)
  {
    var checkBox = (CheckBox)sender;
    var role = (ChatterRoles)checkBox.Tag;
    if (checkBox.Checked)
    {
      settings.Permissions |= role;
    }
    else
    {
      settings.Permissions &= ~role;
    }
    settings.Save();
  }

  private void OnBrowseAudioFolder(object sender, EventArgs e)
  {
    audioFolderDialog.ShowNewFolderButton = true;
    audioFolderDialog.SelectedPath = settings.AudioFolder;
    audioFolderDialog.Description = "Select the audio folder";
    if (audioFolderDialog.ShowDialog(this) == DialogResult.OK)
    {
      settings.AudioFolder = audioFolderDialog.SelectedPath;
      settings.Save();
    }
  }

  private void OnPageSelectionChanged(object sender, EventArgs e)
  {
    removePageButton.Enabled = ((ListBox)sender).SelectedItem != null;
  }

  private void OnUrlTextChanged(object sender, EventArgs e)
  {
    addCommandButton.Enabled = !string.IsNullOrWhiteSpace(commandTextBox.Text);
  }

  private void OnAddEntryClicked(object sender, EventArgs e)
  {
    var command = commandTextBox.Text;
    if (string.IsNullOrWhiteSpace(command))
    {
      return;
    }
    commandsListBox.Items.Add(command);
    settings.speakingCommands.Add(command);
    settings.Save();
    commandTextBox.Text = string.Empty;
    addCommandButton.Enabled = false;
  }

  private void OnRemoveEntryClicked(object sender, EventArgs e)
  {
    if (commandsListBox.SelectedIndex < 0)
    {
      return;
    }
    var command = commandsListBox.SelectedItem as string;
    commandsListBox.Items.Remove(command);
    settings.speakingCommands.Remove(command);
    settings.Save();
    commandsListBox.SelectedItem = null;
  }

  private void OnEntrySelectionChanged(object sender, EventArgs e)
  {
    removeCommandButton.Enabled = ((ListBox)sender).SelectedItem != null;
  }

  private void OnNameTextChanged(object sender, EventArgs e)
  {
    searchButton.Enabled = !string.IsNullOrWhiteSpace(nameTextBox.Text);
  }
}
