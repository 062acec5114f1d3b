using System;
using System.Windows.Forms;

partial class MainForm
{
	private void BindSettings()
	{
		enabledCheckBox.Checked = settings.Enabled;
		enabledCheckBox.Click += OnEnabledClick;
		stickyVoiceCheckBox.Checked = settings.StickyRandomVoice;
		stickyVoiceCheckBox.Click += OnStickyVoiceClick;

		RestoreComboSelection(_DefaultVoice, settings.DefaultVoice);
		_DefaultVoice.KeyDown += OnComboKeyDown;
		_DefaultVoice.DropDown += UpdateComboWidth;
		_DefaultVoice.SelectedIndexChanged += DefaultVoice_SelectedIndexChanged;

		RestoreComboSelection(_HighlightVoice, settings.HighlightVoice);
		_HighlightVoice.KeyDown += OnComboKeyDown;
		_HighlightVoice.DropDown += UpdateComboWidth;
		_HighlightVoice.SelectedIndexChanged += HighlightVoice_SelectedIndexChanged;

		extraOption1.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
		extraOption2.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
		checkOption1.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
		extraOption3.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
		textOption1.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
		numericOption1.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
		checkOption2.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
		checkOption3.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
		numericOption2.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
		listOption1.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
		extraOption4.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
		_UrlFilter.SelectedIndex = (int)settings.UrlFilter;

		_Filters.Items.Clear();
		foreach (string command in settings.SpeakingCommands)
		{
			_Filters.Items.Add(command);
		}

		urlListBox.Items.Clear();
		foreach (string prefix in settings.IgnorePrefixes)
		{
			urlListBox.Items.Add(prefix);
		}

		moderatorCheckBox.Tag = UserRoles.Moderator;
		subscriberCheckBox.Tag = UserRoles.Subscriber;
		vipCheckBox.Tag = UserRoles.Vip;
		regularCheckBox.Tag = UserRoles.Regular;
		viewerCheckBox.Tag = UserRoles.Viewer;

		moderatorCheckBox.Checked = settings.Permissions.HasFlag(UserRoles.Moderator);
		subscriberCheckBox.Checked = settings.Permissions.HasFlag(UserRoles.Subscriber);
		viewerCheckBox.Checked = settings.Permissions.HasFlag(UserRoles.Viewer);
		vipCheckBox.Checked = settings.Permissions.HasFlag(UserRoles.Vip);
		regularCheckBox.Checked = settings.Permissions.HasFlag(UserRoles.Regular);

		checkOption4.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
		textOption2.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
		textOption3.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
		choiceOption1.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
		numericOption3.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
		checkOption5.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);

		ignoredVoicesListBox.Items.Clear();
		foreach (string emote in settings.AllowedEmotes)
		{
			ignoredVoicesListBox.Items.Add(emote);
		}

		ignoreButton.Click += AddIgnoredVoice;
		removeIgnoredButton.Click += RemoveIgnoredVoice;
		ignoredVoiceTextBox.TextChanged += UpdateIgnoreButtonState;
		ignoredVoicesListBox.SelectedIndexChanged += UpdateRemoveIgnoredButtonState;
		ignoredVoicesListBox.MouseDoubleClick += OnIgnoredVoiceMouseDoubleClick;

		choiceOption2.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
		checkOption6.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
		textOption4.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
		listOption2.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
		checkOption7.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
		numericOption4.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
		choiceOption3.DataBindings.Add("", settings, "", false, DataSourceUpdateMode.OnPropertyChanged);
	}

	private void HighlightVoice_SelectedIndexChanged(object sender, EventArgs e)
	{
		if (((ComboBox)sender).SelectedItem == null)
		{
			return;
		}

		var voice = ((ComboBox)sender).SelectedItem as ProfileSnapshot;
		if (voice == null)
		{
			throw new ArgumentException("sender");
		}

		settings.HighlightVoice = voice.Id;
	}

	private void DefaultVoice_SelectedIndexChanged(object sender, EventArgs e)
	{
		if (((ComboBox)sender).SelectedItem == null)
		{
			return;
		}

		var voice = ((ComboBox)sender).SelectedItem as ProfileSnapshot;
		if (voice == null)
		{
			throw new ArgumentException("sender");
		}

		settings.DefaultVoice = voice.Id;
	}

	private void PermissionCheckChanged(object sender, EventArgs e)
	{
		var checkBox = (CheckBox)sender;
		var role = (UserRoles)checkBox.Tag;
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

	private void AudioFolderButton_Click(object sender, EventArgs e)
	{
		FolderBrowserDialog1.ShowNewFolderButton = true;
		FolderBrowserDialog1.SelectedPath = settings.AudioFolder;
		FolderBrowserDialog1.Description = "Select the folder that contains the downloaded voices";
		if (FolderBrowserDialog1.ShowDialog(this) == DialogResult.OK)
		{
			settings.AudioFolder = FolderBrowserDialog1.SelectedPath;
		}

		settings.Save();
	}

	private void Filters_SelectedIndexChanged(object sender, EventArgs e)
	{
		_RemoveFilter.Enabled = ((ListBox)sender).SelectedItem != null;
	}

	private void Filter_TextChanged(object sender, EventArgs e)
	{
		_AddFilter.Enabled = !string.IsNullOrWhiteSpace(_Filter.Text);
	}

	private void AddFilter_Click(object sender, EventArgs e)
	{
		string itemToBeAdded = _Filter.Text;
		if (string.IsNullOrWhiteSpace(itemToBeAdded))
		{
			return;
		}

		_Filters.Items.Add(itemToBeAdded);
		settings.SpeakingCommands.Add(itemToBeAdded);
		settings.Save();
		_Filter.Text = string.Empty;
		_AddFilter.Enabled = false;
	}

	private void RemoveFilter_Click(object sender, EventArgs e)
	{
		if (_Filters.SelectedIndex >= 0)
		{
			string itemToBeRemoved = _Filters.SelectedItem as string;
			_Filters.Items.Remove(itemToBeRemoved);
			settings.SpeakingCommands.Remove(itemToBeRemoved);
			settings.Save();
			_Filters.SelectedItem = null;
		}
	}

	private void UrlList_SelectedIndexChanged(object sender, EventArgs e)
	{
		removeUrlButton.Enabled = ((ListBox)sender).SelectedItem != null;
	}

	private void UrlText_TextChanged(object sender, EventArgs e)
	{
		addUrlButton.Enabled = !string.IsNullOrWhiteSpace(urlTextBox.Text);
	}

	private void AddUrl_Click(object sender, EventArgs e)
	{
		string itemToBeAdded = urlTextBox.Text;
		if (string.IsNullOrWhiteSpace(itemToBeAdded))
		{
			return;
		}

		urlListBox.Items.Add(itemToBeAdded);
		settings.IgnorePrefixes.Add(itemToBeAdded);
		settings.Save();
		urlTextBox.Text = string.Empty;
		addUrlButton.Enabled = false;
	}
}
