/*
 * Shows an audio source as a list row whose text is the source name and whose second column is its
 * voice count. Both are refreshed whenever the source raises PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

public class AudioSourceListItem : ListViewItem
{
    private readonly AudioSource _speechVoiceBank;
    public AudioSource Source => this._speechVoiceBank;

    public AudioSourceListItem(AudioSource speechVoiceBank)
    {
        this._speechVoiceBank = speechVoiceBank;
        base.Tag = speechVoiceBank;
        this._speechVoiceBank.PropertyChanged += this.SpeakerBank_PropertyChanged;
        base.Text = speechVoiceBank.Name;
        this.SubItems.Add(speechVoiceBank.Voices.Count.ToString());
    }

    private void SpeakerBank_PropertyChanged(object caller, PropertyChangedEventArgs e)
    {
        // Events raised off the UI thread are re-posted to it through BeginInvoke. With no owning
        // ListView the update runs directly.
        if (this.ListView?.InvokeRequired == true)
        {
            this.ListView?.BeginInvoke(new Action(() => this.SpeakerBank_PropertyChanged(caller, e)));
            return;
        }

        this.SubItems[0].Text = this._speechVoiceBank.Name;
        this.SubItems[1].Text = this._speechVoiceBank.Voices.Count.ToString();
    }
}
