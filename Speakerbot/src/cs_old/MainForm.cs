/*
 * Edits the speech presets attached to a character's audio source and runs the socket server
 * controls. Selecting a profile copies its pitch, rate, volume and preset name into the editor
 * fields. The add, remove and clear handlers change the selected source through helpers and mirror
 * each change in profileList. The test button queues a preset built from the same fields on
 * botState. The server controls are data-bound to settings.socketServer, and the connection's
 * Starting, Started and Stopped events set which controls are enabled, moved onto the UI thread
 * first.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public partial class MainForm : Form
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void ProfileList_SelectedIndexChanged(object sender, EventArgs e)
	{
		StatsListItem item = default(StatsListItem);
		// Only a single selection fills the editor; with no selection or several, the fields keep
		// their current values.
		if (profileList.SelectedItems.Count == 1)
		{
			item = (profileList.SelectedItems[0] as StatsListItem);
			if (item == null)
			{
				throw new ArgumentException(Speaker.Q<string>(1981480048));
			}
			maximumBox.Text = item.Preset.Pitch.ToString();
			_imPBOSUvM7WKC0kWP7rurpD3mwq.Text = item.Preset.Rate.ToString();
			// Volume is stored as a fraction and the track bar holds it as a whole percentage, so
			// 0.5 becomes 50; the cast truncates, and the value must lie inside the track bar's
			// range or the setter throws.
			levelTrackBar.Value = (Int32)(item.Preset.Volume * 100f);
			// FindStringExact returns -1 when no entry has this name, and assigning -1 clears the
			// combo's selection instead of keeping a stale preset.
			int num = presetCombo.FindStringExact(item.Preset.Name);
			presetCombo.SelectedIndex = num;
			return;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void RemoveSelectedProfile()
	{
		StatsListItem profileItem = default(StatsListItem);
		AudioSourceListItem sourceItem = default(AudioSourceListItem);
		// The list row is removed even when no character is selected; the stored voice is removed
		// only when a source is also selected.
		if (profileList.SelectedItems.Count == 1)
		{
			profileItem = (profileList.SelectedItems[0] as StatsListItem);
			if (profileItem == null)
			{
				throw new ArgumentException(Speaker.P<string>(1721809263));
			}
			if (characterList.SelectedItems.Count == 1)
			{
				sourceItem = (characterList.SelectedItems[0] as AudioSourceListItem);
				if (sourceItem == null)
				{
					throw new ArgumentException(Speaker.R<string>(1720458206));
				}
				helpers.RemoveVoice(sourceItem.Source, profileItem.Preset);
			}
			profileList.Items.Remove(profileItem);
		}
	}

	private void ProfileList_KeyDown(object sender, KeyEventArgs e)
	{
		if (e.KeyCode == Keys.Delete)
		{
			RemoveSelectedProfile();
		}
	}

	private void RemoveProfileButton_Click(object sender, EventArgs e)
	{
		RemoveSelectedProfile();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void ClearVoicesButton_Click(object sender, EventArgs e)
	{
		AudioSourceListItem sourceItem = default(AudioSourceListItem);
		if (characterList.SelectedItems.Count == 1)
		{
			sourceItem = (characterList.SelectedItems[0] as AudioSourceListItem);
			if (sourceItem == null)
			{
				throw new ArgumentException(Speaker.R<string>(1720458206));
			}
			helpers.ClearVoices(sourceItem.Source);
			// Every voice of the source is cleared, so the whole list is emptied to match rather
			// than removing rows one by one.
			profileList.Items.Clear();
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void TestButton_Click(object sender, EventArgs e)
	{
		ValueReport report = default(ValueReport);
		// The preset is built the same way AddVoiceButton_Click builds it, so a test plays exactly
		// what Add would save; a track bar value of 80 gives Volume 0.8.
		SpeechPreset preset = new SpeechPreset
		{
			Pitch = StringNumberExtensions.ToInvariantDouble(maximumBox.Text),
			Rate = StringNumberExtensions.ToInvariantDouble(_imPBOSUvM7WKC0kWP7rurpD3mwq.Text),
			Volume = (float)levelTrackBar.Value / 100f
		};
		NamedItem selected = presetCombo.SelectedItem as NamedItem;
		if (selected != null)
		{
			preset.Name = GetDisplayName(selected);
		}
		else
		{
			preset.Name = Speaker.Q<string>(2124463308);
		}
		// The report carries the preset and the name text along with the queued speech.
		report = new ValueReport
		{
			State = preset,
			Label = nameBox.Text
		};
		// Speech goes to the device whose GUID is held in the text-to-speech settings.
		botState.QueueSpeech(nameBox.Text, preset, settings.textToSpeech.DeviceGuid, report, false);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void ResetButton_Click(object sender, EventArgs e)
	{
		nameBox.Text = Speaker.R<string>(1477736409);
		maximumBox.Text = Speaker.S<string>(-2008791803);
		_imPBOSUvM7WKC0kWP7rurpD3mwq.Text = Speaker.R<string>(-777376410);
		// 100 on the track bar maps back to a volume of 1.0.
		levelTrackBar.Value = 100;
		// Index 0 requires the combo to hold at least one item, or the setter throws.
		presetCombo.SelectedIndex = 0;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void AddVoiceButton_Click(object sender, EventArgs e)
	{
		AudioSourceListItem sourceItem = default(AudioSourceListItem);
		if (characterList.SelectedItems.Count == 1)
		{
			sourceItem = (characterList.SelectedItems[0] as AudioSourceListItem);
			if (sourceItem == null)
			{
				throw new ArgumentException(Speaker.P<string>(79586685));
			}
			SpeechPreset preset = new SpeechPreset
			{
				Pitch = StringNumberExtensions.ToInvariantDouble(maximumBox.Text),
				Rate = StringNumberExtensions.ToInvariantDouble(_imPBOSUvM7WKC0kWP7rurpD3mwq.Text),
				Volume = (float)levelTrackBar.Value / 100f
			};
			NamedItem selected = presetCombo.SelectedItem as NamedItem;
			if (selected != null)
			{
				preset.Name = GetDisplayName(selected);
			}
			else
			{
				preset.Name = Speaker.S<string>(1237036083);
			}
			// The source is changed first, and then a row for the new preset is added, keeping the
			// list in step with the stored voices.
			helpers.AddVoice(sourceItem.Source, preset);
			profileList.Items.Add(new StatsListItem(preset));
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void LevelTrackBar_ValueChanged(object sender, EventArgs e)
	{
		float num = (float)levelTrackBar.Value / 100f;
		// The label shows the fractional volume, so a track bar value of 75 shows 0.75.
		opacityLabel.Text = string.Format(Speaker.P<string>(1159944786), num);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void InitializeServerControls()
	{
		// OnPropertyChanged writes each edit to settings.socketServer immediately instead of
		// waiting for the control to lose focus.
		bookmarkPinnedCheck.DataBindings.Add(Speaker.Q<string>(-916068528), settings.socketServer, Speaker.S<string>(-255831837), false, DataSourceUpdateMode.OnPropertyChanged);
		bookmarkNoteTextBox.DataBindings.Add(Speaker.T<string>(-1383745770), settings.socketServer, Speaker.T<string>(-498071083), false, DataSourceUpdateMode.OnPropertyChanged);
		bookmarkUrlTextBox.DataBindings.Add(Speaker.Q<string>(-1845444241), settings.socketServer, Speaker.Q<string>(488060493), false, DataSourceUpdateMode.OnPropertyChanged);
		addressBox.DataBindings.Add(Speaker.T<string>(-1383745770), settings.socketServer, Speaker.S<string>(1436475448), false, DataSourceUpdateMode.OnPropertyChanged);
		bookmarkRemoveButton.Click += BookmarkRemoveButton_Click;
		applyButton2.Click += ApplyButton2_Click;
		bookmarkUrlTextBox.TextChanged += BookmarkUrlTextBox_TextChanged;
		bookmarkUrlTextBox.KeyPress += BookmarkUrlTextBox_KeyPress;
		connection.StatusChanged += HandleMessageReceived;
		connection.Starting += Connection_Starting;
		connection.Started += Connection_Started;
		connection.Stopped += Connection_Stopped;
		// Starts disabled because no connection is running yet; Connection_Started enables it.
		applyButton2.Enabled = false;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void BookmarkUrlTextBox_TextChanged(object sender, EventArgs e)
	{
		TextBox textBox = sender as TextBox;
		if (textBox == null)
		{
			return;
		}
		if (string.IsNullOrEmpty(textBox.Text))
		{
			// Assigning Text raises TextChanged again, but the box is no longer empty, so it does
			// not recurse; the caret is then placed at position 1.
			textBox.Text = Speaker.R<string>(-1720603920);
			textBox.SelectionStart = 1;
		}
	}

	private void BookmarkUrlTextBox_KeyPress(object sender, KeyPressEventArgs e)
	{
		// Control characters such as Backspace pass through, so editing still works while other
		// non-digit keys are rejected.
		if (char.IsControl(e.KeyChar))
		{
			return;
		}
		if (char.IsDigit(e.KeyChar))
		{
			return;
		}
		e.Handled = true;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void BookmarkRemoveButton_Click(object sender, EventArgs e)
	{
		// Disabled before Start so a second click cannot begin another start; on success the
		// connection events take over the button state.
		bookmarkRemoveButton.Enabled = false;
		if (!connection.Start())
		{
			// The message dialog is given 15 and the exclamation icon, and the button is
			// re-enabled so the user can retry.
			new MessageDialog().ShowCountdownMessage(this, Speaker.R<string>(-1105180306), Speaker.P<string>(-1751550342), MessageBoxIcon.Exclamation, 15);
			bookmarkRemoveButton.Enabled = true;
		}
	}

	private void ApplyButton2_Click(object sender, EventArgs e)
	{
		if (connection.IsRunning)
		{
			applyButton2.Enabled = false;
			// The button is disabled first; Connection_Stopped re-enables the input controls once
			// the stop completes.
			connection.Stop();
		}
	}

	private void Connection_Starting(object sender, EventArgs e)
	{
		if (InvokeRequired)
		{
			// Connection events may arrive on another thread, so the handler re-posts itself to
			// the UI thread without waiting and returns.
			BeginInvoke(new Action(() => Connection_Starting(sender, e)));
			return;
		}
		addressBox.Enabled = false;
		bookmarkNoteTextBox.Enabled = false;
		bookmarkUrlTextBox.Enabled = false;
		bookmarkRemoveButton.Enabled = false;
		// While starting, every control is disabled, including the stop button, so neither start
		// nor stop can run mid-transition.
		applyButton2.Enabled = false;
	}

	private void Connection_Started(object sender, EventArgs e)
	{
		if (InvokeRequired)
		{
			BeginInvoke(new Action(() => Connection_Started(sender, e)));
			return;
		}
		addressBox.Enabled = false;
		bookmarkNoteTextBox.Enabled = false;
		bookmarkUrlTextBox.Enabled = false;
		bookmarkRemoveButton.Enabled = false;
		// Once running, only the stop button is usable.
		applyButton2.Enabled = true;
	}

	private void Connection_Stopped(object sender, EventArgs e)
	{
		if (InvokeRequired)
		{
			BeginInvoke(new Action(() => Connection_Stopped(sender, e)));
			return;
		}
		addressBox.Enabled = true;
		bookmarkNoteTextBox.Enabled = true;
		bookmarkUrlTextBox.Enabled = true;
		bookmarkRemoveButton.Enabled = true;
		// After stopping, the inputs and the start button are usable again and stop is not.
		applyButton2.Enabled = false;
	}
}
