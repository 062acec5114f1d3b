/*
 * Shows one Choice as a ListView row of name, cost, Active/Ignored state, say-input flag and voice
 * name. It stays current by listening to PropertyChanged on the Choice and on the VoiceProfile2
 * that the PresetStore finds for its Voice. A change to the Choice triggers a new voice lookup and
 * moves the voice listener if the profile instance differs. When the row is removed, both
 * UnsubscribeModel and UnsubscribeProfile are needed to detach the two handlers.
 */
using System;
using System.Windows.Forms;

public class VoiceListItem : ListViewItem
{
    private readonly Choice _itemValue;
    private VoiceProfile2 _voice;
    private readonly PresetStore _config;

    public Choice Model => this._itemValue;

    public VoiceListItem(Choice item)
    {
        this._config = (PresetStore)Program.Services.GetService(typeof(PresetStore));
        this._itemValue = item;
        this.Tag = item;
        #region It has to register property changed events 

        item.PropertyChanged += this.Item_PropertyChanged;

        #endregion

        // If the lookup gives null, no voice handler is attached and the voice column stays empty.
        this._voice = this._config.FindItemWithVoices(this._itemValue.Voice, Array.Empty<Guid?>());
        if (this._voice != null)
        {
            this._voice.PropertyChanged += this.Voice_PropertyChanged;
        }

        this.Text = item.Name;
        this.SubItems.Add(item.Cost.ToString());
        this.SubItems.Add(item.Ignored ? AutomaticMessages.IGNORED : AutomaticMessages.ACTIVE);
        this.SubItems.Add(item.SayInput ? AutomaticMessages.YES : AutomaticMessages.NO);
        this.SubItems.Add(this._voice?.Name ?? string.Empty);
    }

    /// <summary>
    /// Only the currently tracked profile is detached. Profiles replaced earlier were already
    /// detached in Item_PropertyChanged.
    /// </summary>
    public void UnsubscribeProfile()
    {
        if (this._voice != null)
        {
            this._voice.PropertyChanged -= this.Voice_PropertyChanged;
        }
    }

    public void UnsubscribeModel()
    {
        this.Model.PropertyChanged -= this.Item_PropertyChanged;
    }

    #region Private Methods

    private void Item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        #region Invoque controls

        // Before the list has a window handle there is no thread to post to, so this change is
        // dropped. The row keeps its old text until a later change arrives.
        if (!this.ListView.IsHandleCreated)
        {
            return;
        }

        if (this.ListView.InvokeRequired)
        {
            this.ListView.BeginInvoke(new Action(() => this.Item_PropertyChanged(sender, e)));
            return;
        }

        #endregion

        this.SubItems[0].Text = this._itemValue.Name;
        this.SubItems[1].Text = this._itemValue.Cost.ToString();
        this.SubItems[2].Text = this._itemValue.Ignored ?AutomaticMessages.IGNORED : AutomaticMessages.ACTIVE;
        this.SubItems[3].Text = this._itemValue.SayInput ? AutomaticMessages.YES : AutomaticMessages.NO;

        // The lookup is repeated because a change to Voice may point the Choice at a different
        // profile.
        VoiceProfile2 voice = this._config.FindItemWithVoices(this._itemValue.Voice, Array.Empty<Guid?>());

        #region Swap voice changes

        // Only a different instance moves the subscription. The branches cover replace, clear and
        // first assignment, so at most one voice handler stays attached.
        if (!ReferenceEquals(voice, this._voice))
        {
            if (this._voice != null && voice != null)
            {
                this._voice.PropertyChanged -= this.Voice_PropertyChanged;
                this._voice = voice;
                this._voice.PropertyChanged += this.Voice_PropertyChanged;
            }
            else if (this._voice != null)
            {
                this._voice.PropertyChanged -= this.Voice_PropertyChanged;
                this._voice = null;
            }
            else if (voice != null)
            {
                this._voice = voice;
                this._voice.PropertyChanged += this.Voice_PropertyChanged;
            }
        }

        #endregion

        // After the swap, the local voice and _voice refer to the same profile.
        this.SubItems[4].Text = voice?.Name ?? string.Empty;
    }

    private void Voice_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        #region Invoque controls

        if (this.ListView.InvokeRequired)
        {
            this.ListView.BeginInvoke(new Action(() => this.Voice_PropertyChanged(sender, e)));
            return;
        }

        #endregion

        // This reads the tracked _voice and not sender, so a late posted event from a replaced
        // profile still shows the current voice's name.
        this.SubItems[4].Text = this._voice?.Name ?? string.Empty;
    }

    #endregion
}
