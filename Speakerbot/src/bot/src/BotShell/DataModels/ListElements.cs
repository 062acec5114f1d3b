/*
 * Rows for WinForms ListView controls that show a bot's voice commands, alert scores, playback
 * settings and voice records. VoiceItem and ScoreListItem keep their cell text in step with their
 * models by handling PropertyChanged, re-posting the handler to the list view's UI thread when an
 * event arrives on another thread. VoiceItem also follows the profile its command's voice id
 * resolves to, moving its subscription when that changes. The unsubscribe methods detach these
 * handlers so models stop holding delegates to rows that are gone.
 */
using Common;
using System;
using System.ComponentModel;
using System.Windows.Forms;

public class VoiceItem : ListViewItem
{
    private readonly Character _command;
    private readonly ProfileStore _profileStore;
    /// <summary>
    /// Profile currently subscribed to, or null when the command's voice id matches no profile;
    /// both handlers read it for the voice column.
    /// </summary>
    private SpeechProfile ccgVoice;
    public Character Command => _command;
    public VoiceItem(Character b)
    {
        _command = b;
        _profileStore = (ProfileStore)Program.Services.GetService(typeof(ProfileStore));
        Tag = b;
        Text = b.Name;
        // Column order is name, cost, ignored, say input, voice name; the handler writes
        // SubItems[0] to [4] in that same order.
        SubItems.Add(b.Cost.ToString());
        SubItems.Add(b.Ignored ? BotStrings.Yes : BotStrings.No);
        SubItems.Add(b.SayInput ? BotStrings.Yes : BotStrings.No);
        // Looked up by the single voice id with no fallback ids; a null result leaves the voice
        // cell empty and subscribes nothing.
        ccgVoice = _profileStore.FindProfileByIds(b.Voice, Array.Empty<Guid?>());
        SubItems.Add(ccgVoice?.Name ?? string.Empty);
        if (ccgVoice != null)
            ccgVoice.PropertyChanged += VoiceOnPropertyChanged;
        _command.PropertyChanged += CommandOnPropertyChanged;
    }

    public void UnsubscribeVoice()
    {
        if (ccgVoice != null)
            ccgVoice.PropertyChanged -= VoiceOnPropertyChanged;
    }
    public void RemoveCommandPropertyChanged()
    {
        _command.PropertyChanged -= CommandOnPropertyChanged;
    }
    void CommandOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // The item must already belong to a ListView when an event fires, since ListView is read
        // here without a check.
        if (ListView.InvokeRequired)
        {
            // Re-runs this handler with the same arguments on the UI thread, then returns so the
            // cells are not also written from this thread.
            ListView.BeginInvoke(new Action(() => CommandOnPropertyChanged(sender, e)));
            return;
        }

        this.SubItems[0].Text = _command.Name;
        this.SubItems[1].Text = _command.Cost.ToString();
        this.SubItems[2].Text = _command.Ignored ? BotStrings.Yes : BotStrings.No;
        this.SubItems[3].Text = _command.SayInput ? BotStrings.Yes : BotStrings.No;
        var v = _profileStore.FindProfileByIds(_command.Voice, Array.Empty<Guid?>());
        // Reference check: e.g. if the voice id moves from profile A to an id with no profile, A
        // is unsubscribed, ccgVoice becomes null and the cell becomes empty.
        if (v != ccgVoice)
        {
            if (ccgVoice != null)
            {
                ccgVoice.PropertyChanged -= VoiceOnPropertyChanged;
                ccgVoice = null;
            }
            if (v != null)
            {
                ccgVoice = v;
                ccgVoice.PropertyChanged += VoiceOnPropertyChanged;
            }
        }
        this.SubItems[4].Text = ccgVoice?.Name ?? string.Empty;

    }
    void VoiceOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (ListView.InvokeRequired)
        {
            ListView.BeginInvoke(new Action(() => VoiceOnPropertyChanged(sender, e)));
            return;
        }
        // Reads ccgVoice, not sender, so the cell shows the profile the command points to.
        this.SubItems[4].Text = ccgVoice?.Name ?? string.Empty;
    }

}
public class ScoreListItem : ListViewItem
{
    private readonly EventAlert _score;
    public EventAlert Score => _score;

    public void UnsubscribeScore()
    {
        Score.PropertyChanged -= ScoreOnPropertyChanged;
    }
    void ScoreOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (ListView.InvokeRequired)
        {
            ListView.BeginInvoke(new Action(() => ScoreOnPropertyChanged(sender, e)));
            return;
        }
        // Up to two decimals, e.g. 2 shows "2" and 1.456 shows "1.46".
        this.SubItems[0].Text = _score.Weight.ToString("0.##");
        this.SubItems[1].Text = _score.Enabled ? BotStrings.Yes : BotStrings.No;
        this.SubItems[2].Text = _score.String;
    }
}
public class SummaryListItem : ListViewItem
{
    private readonly PlaybackSettings _data;
    public PlaybackSettings Data => _data;
    /// <summary>
    /// Cells are filled once; no handler is attached, so later changes to the settings are not
    /// shown.
    /// </summary>
    public SummaryListItem(PlaybackSettings b)
    {
        _data = b;
        Tag = b;
        Text = b.Name;
        SubItems.Add(b.Volume.ToString());
        SubItems.Add(b.Rate.ToString());
        SubItems.Add(string.Format("{0}", b.Pitch));
    }
}
public class ProfileListItem2 : ListViewItem
{
    private readonly VoiceStore.VoiceRecord _record;
    public VoiceStore.VoiceRecord Record => _record;
}
