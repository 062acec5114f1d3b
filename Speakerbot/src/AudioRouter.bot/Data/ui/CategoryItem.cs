/*
 * Shows a SpeechProfile as a list row, with its name in the first column and its voice count in
 * the second, and refreshes both whenever the profile raises PropertyChanged.
 */
using System;
using System.Windows.Forms;

public class ProfileListItem : ListViewItem
{
    private readonly SpeechProfile _source;
    public SpeechProfile Profile => _source;

    public ProfileListItem(SpeechProfile profile) : base()
    {
        _source = profile;
        Tag = profile;
        _source.PropertyChanged += PropertyChanged;

        Text = profile.Name;
        SubItems.Add(profile.Voices.Count.ToString());
    }

    private void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        var listView = ListView;
        // When the event arrives off the UI thread, the update is re-posted to the list view's
        // thread; if the item is in no list, it runs directly.
        if (listView != null && listView.InvokeRequired)
            listView.BeginInvoke(new Action(() => PropertyChanged(sender, e)));
        else
        {
            SubItems[0].Text = _source.Name;
            SubItems[1].Text = _source.Voices.Count.ToString();
        }
    }
}
