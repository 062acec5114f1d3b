/*
 * Lets the user edit the voice entries of the profile selected in entryList, and starts or stops a
 * chat server. The pageList rows mirror those voices as DetailListItem objects. The editor
 * controls (two text boxes, the speed trackbar and the category combo box) are filled from a
 * selected row, and are read back to build a VoiceProfile3 either for adding or for a one-off
 * test. Voice changes go to speechService first and then to pageList. Initialization binds the
 * websocket settings to their controls and wires the server buttons: stopButton2 starts
 * chatService and startButton stops it, and each toggles which inputs can be edited.
 */
using System;
using System.Windows.Forms;

public partial class MainForm : Form
{
    #region Methods

    private void PageList_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Only a single selected row fills the editor; an empty or multiple selection leaves the
        // fields as they are.
        if (pageList.SelectedItems.Count != 1) return;
        var item = pageList.SelectedItems[0] as DetailListItem;
        if (item == null) return;

        minValueBox.Text = item.Details.Volume.ToString();
        maxValueBox.Text = item.Details.Pitch.ToString();
        // Speed is a fraction scaled by 100 for the trackbar, so 1.25 becomes 125; the result must
        // fall within the trackbar's range.
        speedTrackBar.Value = (int)(item.Details.Speed * 100f);
        // FindString returns -1 when no item starts with the name, and setting SelectedIndex to -1
        // clears the combo box selection.
        var index = categoryComboBox.FindString(item.Details.Name);
        categoryComboBox.SelectedIndex = index;
    }

    private void PageList_KeyUp(object sender, KeyEventArgs e)
    {
        if (e.KeyCode != Keys.Delete) return;
        RemoveUser();
    }

    private void Button_Add_Click(object sender, EventArgs e)
    {
        RemoveUser();
    }

    /// <summary>
    /// Needs exactly one selected row in each list, otherwise it does nothing; the service is
    /// updated before the row is dropped so the two stay in step.
    /// </summary>
    private void RemoveUser()
    {
        if (pageList.SelectedItems.Count != 1) return;
        var viewer = pageList.SelectedItems[0] as DetailListItem;
        if (viewer == null) return;

        if (entryList.SelectedItems.Count != 1) return;
        var entry = entryList.SelectedItems[0] as ProfileListItem;
        if (entry == null) return;

        speechService.RemoveVoice(entry.Profile, viewer.Details);
        pageList.Items.Remove(viewer);
    }

    private void Button_Clear_Click(object sender, EventArgs e)
    {
        if (entryList.SelectedItems.Count != 1) return;
        var entry = entryList.SelectedItems[0] as ProfileListItem;
        if (entry == null) return;

        // Removes every voice of the selected profile and every row, but only when exactly one
        // profile is selected.
        speechService.ClearVoices(entry.Profile);
        pageList.Items.Clear();
    }

    private void Button_Test_Click(object sender, EventArgs e)
    {
        // Built the same way as in Button_Add_User_Click; a trackbar value of 150 gives a speed of
        // 1.5.
        var speaker = new VoiceProfile3
        {
            Volume = StringExtensions.ToDoubleSafe(minValueBox.Text),
            Pitch = StringExtensions.ToDoubleSafe(maxValueBox.Text),
            Speed = speedTrackBar.Value / 100f
        };
        var setting = categoryComboBox.SelectedItem as VoiceOption;
        if (setting != null)
        {
            speaker.Name = setting.Name;
        }
        else
        {
            // Without a selected VoiceOption, a fixed name from Module.r is used instead.
            speaker.Name = Module.r<string>(1715707841);
        }

        var request = new DeviceRequest
        {
            voice = speaker,
            text = nameBox.Text
        };
        // Speaks nameBox's text through the device in the text-to-speech settings; the voice is
        // not added to any profile.
        appEvents.EnqueueSpeech(nameBox.Text, speaker, settings.TextToSpeech.DeviceGuid, request, false);
    }

    private void Speeds_Scroll(object sender, EventArgs e)
    {
        var value = speedTrackBar.Value / 100f;
        // The label shows a prefix followed by the scaled speed, so a trackbar value of 75 shows
        // 0.75.
        valueLabel.Text = Module.r<string>(1073820393) + value;
    }

    #endregion

    #region UI/UX

    private void Speakers_Load(object sender, EventArgs e)
    {
        nameBox.Text = Module.t<string>(683519157);
        minValueBox.Text = Module.p<string>(-1483223770);
        maxValueBox.Text = Module.p<string>(-1483223770);
        speedTrackBar.Value = 100;
        // Index 0 requires the combo box to hold at least one item; a trackbar value of 100 means
        // a speed of 1.0.
        categoryComboBox.SelectedIndex = 0;
    }

    private void Button_Add_User_Click(object sender, EventArgs e)
    {
        if (entryList.SelectedItems.Count != 1) return;
        var entry = entryList.SelectedItems[0] as ProfileListItem;
        if (entry == null) return;

        var speaker = new VoiceProfile3
        {
            Volume = StringExtensions.ToDoubleSafe(minValueBox.Text),
            Pitch = StringExtensions.ToDoubleSafe(maxValueBox.Text),
            Speed = speedTrackBar.Value / 100f
        };
        var setting = categoryComboBox.SelectedItem as VoiceOption;
        if (setting != null)
        {
            speaker.Name = setting.Name;
        }
        else
        {
            speaker.Name = Module.r<string>(1715707841);
        }

        speechService.AddVoice(entry.Profile, speaker);
        // The new row wraps the same speaker object that was handed to the service.
        pageList.Items.Add(new DetailListItem(speaker));
    }

    #endregion

    #region Controller

    private void Initialization()
    {
        // OnPropertyChanged writes each edit into settings.Websockets as the control's value
        // changes, not only on validation.
        autoCheck.DataBindings.Add(Module.r<string>(-843373306), settings.Websockets, Module.t<string>(1557056336), false, DataSourceUpdateMode.OnPropertyChanged);
        userBox.DataBindings.Add(Module.r<string>(109352687), settings.Websockets, Module.q<string>(-389598627), false, DataSourceUpdateMode.OnPropertyChanged);
        portBox.DataBindings.Add(Module.s<string>(-347065815), settings.Websockets, Module.r<string>(1477814033), false, DataSourceUpdateMode.OnPropertyChanged);
        hostBox.DataBindings.Add(Module.r<string>(109352687), settings.Websockets, Module.t<string>(1453042053), false, DataSourceUpdateMode.OnPropertyChanged);

        // Stays disabled until the server has started successfully.
        startButton.Enabled = false;
        stopButton2.Click += StopButton2_Click;
        startButton.Click += StartButton_Click;
        portBox.Leave += TextBox_Port_Leave;
        portBox.KeyPress += TextBox_Port_OnKeyPress;

        chatService.MessageReceived += ChatService_MessageReceived;
    }

    private void TextBox_Port_Leave(object sender, EventArgs e)
    {
        var textbox = sender as TextBox;
        if (textbox == null) return;

        if (string.IsNullOrWhiteSpace(textbox.Text))
        {
            // A blank port box gets a default value on leaving it, with the caret placed after the
            // first character.
            textbox.Text = Module.s<string>(-177027340);
            textbox.SelectionStart = 1;
        }
    }

    private void TextBox_Port_OnKeyPress(object sender, KeyPressEventArgs e)
    {
        // Control keys such as backspace pass through; any other non-digit keystroke is swallowed,
        // so typing enters digits only.
        if (char.IsControl(e.KeyChar)) return;
        if (!char.IsDigit(e.KeyChar))
        {
            e.Handled = true;
        }
    }

    private void StopButton2_Click(object sender, EventArgs e)
    {
        // Disabled while the server starts so it can't be clicked twice; it is enabled again only
        // if the start fails.
        stopButton2.Enabled = false;
        if (chatService.StartServer())
        {
            startButton.Enabled = true;
            userBox.Enabled = false;
            portBox.Enabled = false;
            hostBox.Enabled = false;
        }
        else
        {
            MessageBox.Show(Module.q<string>(-789274509), Module.s<string>(-1487268286), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            stopButton2.Enabled = true;
        }
    }

    private void StartButton_Click(object sender, EventArgs e)
    {
        // Does nothing unless the server is listening, so the inputs are unlocked only after a
        // real stop.
        if (!chatService.IsListening) return;

        startButton.Enabled = false;
        chatService.StopServer();

        stopButton2.Enabled = true;
        userBox.Enabled = true;
        portBox.Enabled = true;
        hostBox.Enabled = true;
    }

    #endregion
}
