/// <summary>
/// List view row that mirrors a weighted phrase's weight, enabled state and text in three
/// sub-items, refreshing them whenever the phrase raises PropertyChanged.
/// </summary>
public class ToneListViewItem : System.Windows.Forms.ListViewItem
{
	private readonly WeightedPhrase _tone;

	public WeightedPhrase Tone => _tone;

	/// <summary>
	/// Detaches the handler so later phrase changes stop rewriting this row.
	/// </summary>
	public void UnsubscribeTone()
	{
		_tone.PropertyChanged -= OnToneChanged;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private void OnToneChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		// Off the UI thread, BeginInvoke requeues this handler on the list view's thread, where
		// the else branch runs.
		if (((System.Windows.Forms.Control)((System.Windows.Forms.ListViewItem)this).ListView).InvokeRequired)
		{
			((System.Windows.Forms.ListViewItem)this).ListView.BeginInvoke((System.Delegate)(object)new System.Action(delegate
			{
				OnToneChanged(sender, e);
			}));
		}
		else
		{
			((System.Windows.Forms.ListViewItem)this).SubItems[0].Text = _tone.Weight.ToString(ResourceStrings.Get(-1464127921));
			((System.Windows.Forms.ListViewItem)this).SubItems[1].Text = (_tone.Enabled ? ResourceStrings.Get(-60835666) : ResourceStrings.Get(-886222184));
			((System.Windows.Forms.ListViewItem)this).SubItems[2].Text = _tone.String;
		}
	}
}
