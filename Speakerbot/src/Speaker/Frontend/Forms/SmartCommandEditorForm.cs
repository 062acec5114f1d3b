/*
 * Lets the user pick an entry from a list rebuilt from the speech service's pending queue, set two
 * numbers, a track-bar scale and some test text, and queue that text as speech tagged with a
 * ValueReport. Speech events from the service are passed onto the form's thread with BeginInvoke.
 * Finished reports are collected in a list box, and double-clicking one copies its values back
 * into the inputs. The combo box is bound through a BindingList over one shared list, which is
 * refilled in place and then re-read through ResetBindings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

public partial class DeviceSettingsForm : Form
{
    private readonly TextToSpeechService _textToSpeech;
    private readonly BotSettings _settings;
    private readonly VoiceCatalog _voiceCatalog;
    /// <summary>
    /// Backing store of definedCommands, so edits made here reach the combo box only after
    /// ResetBindings is called.
    /// </summary>
    private readonly List<object> allDefinedSmartCommands = new List<object>();
    private readonly BindingList<object> definedCommands;

    public DeviceSettingsForm(TextToSpeechService textToSpeech, BotSettings settings, VoiceCatalog voiceCatalog)
    {
        InitializeComponent();
        _textToSpeech = textToSpeech;
        _settings = settings;
        _voiceCatalog = voiceCatalog;

        _textToSpeech.SpeechPlaying += _textToSpeech_SpeechPlaying;
        _textToSpeech.SpeechFinished += _textToSpeech_SpeechFinished;
        _textToSpeech.QueueEmptied += _textToSpeech_QueueEmptied;

        allDefinedSmartCommands.Add("Random Number");
        
        definedCommands = new BindingList<object>(allDefinedSmartCommands);

        cmdSelector.DataSource = definedCommands;

        // Replaces the placeholder entry with a blank first entry plus the pending speech; no
        // handle exists yet, so the Test button check is skipped here.
        _textToSpeech_QueueEmptied(null, EventArgs.Empty);

        trackBarRange.ValueChanged += (s, e) =>
        {
            // The track bar runs 0 to 200, so for example a value of 150 shows as 1.5 in the
            // label.
            var val = trackBarRange.Value / 100f;
            rangeMultiplierLabel.Text = $"-/+{val}% randomness range";
        };

        // Force creation of the window handle
        _ = Handle;
    }

    /// <summary>
    /// Builds the preset the same way OnTest does, so keep the two in step; the default track bar
    /// value of 100 gives a Volume of 1.0.
    /// </summary>
    public SpeechPreset CurrentDevice
    {
        get
        {
            var v = new SpeechPreset
            {
                Pitch = StringNumberExtensions.ToInvariantDouble(lowerNmb.Text),
                Rate = StringNumberExtensions.ToInvariantDouble(upperNmb.Text),
                Volume = trackBarRange.Value / 100f
            };
            
            if (!(cmdSelector.SelectedItem is NamedItem item))
            {
                v.Name = "";
                return v;
            }
            
            v.Name = item.GetName();

            return v;
        }
    }

    public void ShowCenteredOn(Form mainForm)
    {
        Owner = mainForm;
        StartPosition = FormStartPosition.CenterParent;
        Show();
        Focus();
    }

    private void _textToSpeech_QueueEmptied(object sender, EventArgs e)
    {
        allDefinedSmartCommands.Clear();
        allDefinedSmartCommands.Add("");
        allDefinedSmartCommands.AddRange(_textToSpeech.pendingSpeech.ToArray());
        // Needed because the list was changed directly rather than through the BindingList, which
        // would otherwise not notify the combo box.
        definedCommands.ResetBindings();

        // BeginInvoke needs a window handle, so before one exists the Test button state is not
        // updated.
        if (!IsHandleCreated) return;

        BeginInvoke(new Action(CheckSVCount));
    }

    private void _textToSpeech_SpeechPlaying(object sender, DataEventArgs e)
    {
        // Returns early once the form is gone or before it has a handle, since BeginInvoke cannot
        // post then.
        if (IsDisposed || !IsHandleCreated) return;

        BeginInvoke(new Action(() => { lastSpokenLbl.Text = string.Format("{0}", e); }));
    }

    private void _textToSpeech_SpeechFinished(object sender, DataEventArgs e)
    {
        if (!IsHandleCreated || IsDisposed) return;

        BeginInvoke(new Action(() =>
        {
            lastSpokenLbl.Text = "";
            // Speech tagged with a ValueReport, as OnTest queues it, is kept in the list box for
            // replay.
            if (e.GetItem() is ValueReport)
                lstSmartCommands.Items.Add(e);
        }));
    }

    private void OnSoundPlay(object sender, MouseEventArgs e)
    {
        if (!(lstSmartCommands.SelectedItem is DataEventArgs x)) return;

        lowerNmb.Text = x.GetNumber().ToString();
        upperNmb.Text = x.GetSecondNumber().ToString();
        tbTest.Text = x.GetText().Trim();
        // FindString returns -1 when no entry starts with the label, and that index clears the
        // combo box selection.
        var index = cmdSelector.FindString(x.GetLabel());
        cmdSelector.SelectedIndex = index;
    }

    private void btnReset_Click(object sender, EventArgs e)
    {
        tbTest.Text = "";
        lowerNmb.Text = "";
        trackBarRange.Value = 100;
        upperNmb.Text = "";
        // Index 0 is the blank entry that the queue refill puts first.
        cmdSelector.SelectedIndex = 0;
    }

    private void OnTest(object sender, EventArgs e)
    {
        var v = new SpeechPreset
        {
            Pitch = StringNumberExtensions.ToInvariantDouble(lowerNmb.Text),
            Rate = StringNumberExtensions.ToInvariantDouble(upperNmb.Text),
            Volume = trackBarRange.Value / 100f
        };

        // An entry that is not a NamedItem, such as the blank string, leaves the name empty.
        if (cmdSelector.SelectedItem is NamedItem item)
            v.Name = item.GetName();
        else
            v.Name = "";

        var report = new ValueReport { State = v, Label = tbTest.Text };

        _textToSpeech.QueueSpeech(tbTest.Text, v, _settings.textToSpeech.DeviceGuid, report, false);
    }

    private void CheckSVCount()
    {
        // A count above one means at least one pending speech item beyond the blank first entry.
        btnTest.Enabled = allDefinedSmartCommands.Count > 1;
    }
}
