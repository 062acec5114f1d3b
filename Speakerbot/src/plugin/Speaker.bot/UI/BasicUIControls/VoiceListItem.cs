/*
 * Shows a VoiceCommand as a ListView row: the command text in the first cell and the name of its
 * voice, resolved through the TTS client factory, in the second. The row listens to both the
 * command and the resolved DeviceModel. A command change re-resolves the voice and moves the voice
 * subscription, while a voice change only refreshes the name cell. Detach drops both
 * subscriptions.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

public class VoiceListItem : ListViewItem
{
    private readonly VoiceCommand _name;

    /// <summary>
    /// The voice currently subscribed to, or null when the lookup found none, in which case the
    /// second cell is empty.
    /// </summary>
    private DeviceModel _voice;

    private readonly ITTSClientFactory _clientFactory;

    public VoiceCommand Voice
    {
        get { return _name; }
    }

    public VoiceListItem(VoiceCommand name)
    {
        _clientFactory = (ITTSClientFactory)Bootstrap.Services.GetService(typeof(ITTSClientFactory));
        _name = name;

        this.Tag = name;
        name.PropertyChanged += UnitCommand;
        this.Text = name.Command;

        _voice = _clientFactory.GetVoice(_name.Voice);

        if (_voice != null)
        {
            _voice.PropertyChanged += UnitVoice;
        }

        // The item's Text is SubItems[0], so this entry becomes SubItems[1], the cell that
        // UpdateVoice and UnitVoice rewrite.
        this.SubItems.Add(_voice?.Name ?? string.Empty);
    }

    public void Detach()
    {
        _name.PropertyChanged -= UnitCommand;

        if (_voice != null)
        {
            _voice.PropertyChanged -= UnitVoice;
        }
    }

    private void UpdateVoice(string name)
    {
        if (this.ListView.InvokeRequired)
        {
            this.ListView.BeginInvoke(new Action(() =>
            {
                UpdateVoice(name);
            }));

            return;
        }

        if (_name == null)
        {
            return;
        }

        this.SubItems[0].Text = _name.Command;

        // The voice is looked up again on every command change, whatever property changed, so the
        // row follows the command's current Voice.
        DeviceModel voice = _clientFactory.GetVoice(_name.Voice);

        // With no voice found, the old subscription is dropped and the cell below becomes empty.
        if (voice == null)
        {
            if (_voice != null)
            {
                _voice.PropertyChanged -= UnitVoice;
                _voice = null;
            }
        }
        else if (voice != _voice)
        {
            // The old voice is unhooked before the new one is hooked, so the row never listens to
            // a voice it no longer shows.
            if (_voice != null)
            {
                _voice.PropertyChanged -= UnitVoice;
            }

            _voice = voice;
            _voice.PropertyChanged += UnitVoice;
        }

        this.SubItems[1].Text = _voice?.Name ?? string.Empty;
    }

    private void UnitVoice(object sender, PropertyChangedEventArgs e)
    {
        if (this.ListView.InvokeRequired)
        {
            this.ListView.BeginInvoke(new Action(() =>
            {
                UnitVoice(sender, e);
            }));
        }
        else
        {
            this.SubItems[1].Text = _voice?.Name ?? string.Empty;
        }
    }

    private void UnitCommand(object sender, PropertyChangedEventArgs e)
    {
        UpdateVoice(e.PropertyName);
    }
}
