/*
 * Runs the main form's speaker-voice editor and its WebSocket server controls. A voice preset is
 * built from the pitch, rate and volume fields and the voice combo. It is either spoken once as a
 * test or stored against the one selected device in deviceRegistry and shown in the voice list,
 * and removal updates registry and list together. BindControls3 binds the websocket settings to
 * text boxes, wires the server buttons and port-field filters, and can start the server at once.
 * Starting and stopping switch which controls are enabled, so the address, port and endpoint
 * fields are locked while the server listens.
 */
using System;
using System.Windows.Forms;

public partial class MainForm : Form
{
    private void OnRemoveSpeakerVoiceClick(object b, EventArgs x)
    {
        RemoveSelectedSpeakerVoice();
    }

    private void RemoveSelectedSpeakerVoice()
    {
        // Acts only when exactly one voice is selected; none or several selected does nothing.
        if (speakerVoicesListView.SelectedItems.Count != 1) return;

        MeasureListViewItem item = speakerVoicesListView.SelectedItems[0] as MeasureListViewItem;
        if (item == null)
            throw new ArgumentException(Module.s<string>(-1588806876));

        // This device check runs after the voice check, so a voice item of the wrong type throws
        // even when no device is selected.
        if (deviceListView.SelectedItems.Count != 1) return;

        DeviceListItem device = deviceListView.SelectedItems[0] as DeviceListItem;
        if (device == null)
            throw new ArgumentException(Module.r<string>(1584189257));

        // The registry entry goes first, then the list row, keeping both in step.
        deviceRegistry.RemoveVoice(device.Device, item.Measure);

        speakerVoicesListView.Items.Remove(item);
    }

    private void OnRemoveAllSpeakerVoicesClick(object b, EventArgs x)
    {
        if (deviceListView.SelectedItems.Count != 1) return;

        DeviceListItem device = deviceListView.SelectedItems[0] as DeviceListItem;
        if (device == null)
            throw new ArgumentException(Module.p<string>(-1312698311));

        // Clears the registry for this device and then every visible row, treating the list as
        // holding only this device's voices.
        deviceRegistry.ClearVoices(device.Device);
        speakerVoicesListView.Items.Clear();
    }

    private void TestVoice(object b, EventArgs x)
    {
        // The slider value is divided by 100, so a slider at 75 gives a volume of 0.75f.
        VoicePreset preset = new VoicePreset
        {
            Pitch = InvariantDoubleExtensions.ToInvariantDouble(pitchTextBox.Text),
            Rate = InvariantDoubleExtensions.ToInvariantDouble(rateTextBox.Text),
            Volume = volumeSlider.Value / 100f
        };

        VoiceInfo voice = speakerVoiceCombo.SelectedItem as VoiceInfo;

        // With no voice chosen, a fixed fallback name is used so Name is never left unset.
        if (voice == null)
            preset.Name = Module.t<string>(1661798637);
        else
            preset.Name = voice.Name;

        TargetDisplay target = new TargetDisplay
        {
            Target = preset,
            Label = voiceTestTextBox.Text
        };

        // Speaks on the device set in settings.textToSpeech, not the device selected in the list,
        // and stores nothing.
        EventSource.SpeakText(voiceTestTextBox.Text, preset, settings.textToSpeech.DeviceGuid, target);
    }

    private void ResetFormFields(object b, EventArgs x)
    {
        voiceTestTextBox.Text = Module.r<string>(-1531807590);
        pitchTextBox.Text = Module.r<string>(721122037);
        rateTextBox.Text = Module.p<string>(-336221595);
        volumeSlider.Value = 100;
        // Index 0 needs the combo to hold at least one entry.
        speakerVoiceCombo.SelectedIndex = 0;
    }

    private void AddVoiceToSpeaker(object b, EventArgs x)
    {
        if (deviceListView.SelectedItems.Count != 1) return;

        DeviceListItem device = deviceListView.SelectedItems[0] as DeviceListItem;
        if (device == null)
            throw new ArgumentException(Module.p<string>(-1312698311));

        VoicePreset preset = new VoicePreset
        {
            Pitch = InvariantDoubleExtensions.ToInvariantDouble(pitchTextBox.Text),
            Rate = InvariantDoubleExtensions.ToInvariantDouble(rateTextBox.Text),
            Volume = volumeSlider.Value / 100f
        };

        VoiceInfo voice = speakerVoiceCombo.SelectedItem as VoiceInfo;

        if (voice != null)
            preset.Name = voice.Name;
        else
            preset.Name = Module.q<string>(-1996883793);

        // The list item wraps this same preset object, so removal can hand item.Measure back to
        // the registry.
        deviceRegistry.AddVoice(device.Device, preset);
        speakerVoicesListView.Items.Add(new MeasureListViewItem(preset));
    }

    private void UpdateLevelLabel(object b, EventArgs x)
    {
        var value = volumeSlider.Value / 100f;

        // Shows the same scaled value as the preset uses, so a slider at 50 displays 0.5.
        volumeValueLabel.Text = string.Format(Module.t<string>(616930895), value);
    }

    private void BindControls3()
    {
        // OnPropertyChanged writes each edit into settings.websockets at once rather than on
        // validation.
        autoStartCheckBox.DataBindings.Add(Module.s<string>(-1024325640), settings.websockets, Module.t<string>(732967302), false, DataSourceUpdateMode.OnPropertyChanged);
        serverAddressTextBox.DataBindings.Add(Module.t<string>(-1593701707), settings.websockets, Module.p<string>(896454926), false, DataSourceUpdateMode.OnPropertyChanged);
        portTextBox.DataBindings.Add(Module.t<string>(-1593701707), settings.websockets, Module.r<string>(-906397457), false, DataSourceUpdateMode.OnPropertyChanged);
        serverEndpointTextBox.DataBindings.Add(Module.p<string>(-1863459317), settings.websockets, Module.r<string>(322315173), false, DataSourceUpdateMode.OnPropertyChanged);

        // Stop stays disabled until a start succeeds.
        stopServerButton.Enabled = false;

        startServerButton.Click += OnStartServerClick;
        stopServerButton.Click += OnStopServerClick;
        portTextBox.TextChanged += OnPortTextChanged;
        portTextBox.KeyPress += FilterPortKeyPress;

        // Auto-start goes through the click handler with a null sender, so a failed start still
        // shows the warning box.
        if (settings.websockets.AutoStart)
            OnStartServerClick(null, EventArgs.Empty);
    }

    private void OnPortTextChanged(object b, EventArgs x)
    {
        if (!(b is TextBox box)) return;
        // Only an emptied box is refilled; SelectionStart 1 places the caret after the first
        // character of the refilled text.
        if (!string.IsNullOrEmpty(box.Text)) return;

        box.Text = Module.t<string>(-1472264510);
        box.SelectionStart = 1;
    }

    //simple (only numbs)
    private void FilterPortKeyPress(object b, KeyPressEventArgs x)
    {
        // Control keys such as Backspace pass so the field stays editable; any other non-digit key
        // is swallowed.
        if (char.IsControl(x.KeyChar)) return;

        if (!char.IsDigit(x.KeyChar))
            x.Handled = true;
    }

    private void OnStartServerClick(object b, EventArgs x)
    {
        // Disabled before the call so a second click can't start again; re-enabled only if the
        // start fails.
        startServerButton.Enabled = false;

        if (!syncClient.StartServer())
        {
            MessageBox.Show(Module.t<string>(36748860),
                Module.s<string>(-1890467240), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

            startServerButton.Enabled = true;
            return;
        }

        stopServerButton.Enabled = true;
        serverAddressTextBox.Enabled = false;
        portTextBox.Enabled = false;
        serverEndpointTextBox.Enabled = false;
    }

    private void OnStopServerClick(object b, EventArgs x)
    {
        // Does nothing unless the server is listening.
        if (!syncClient.IsListening) return;

        stopServerButton.Enabled = false;
        syncClient.StopServer();

        startServerButton.Enabled = true;
        serverAddressTextBox.Enabled = true;
        portTextBox.Enabled = true;
        serverEndpointTextBox.Enabled = true;
    }
}
