/*
 * Shows one WeightRecord as a list view row whose weight, enabled and String cells are refreshed
 * whenever the record raises PropertyChanged, on the list's UI thread.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

public class WeightedTextListItem : ListViewItem
{
	private readonly WeightRecord _source;

	public WeightRecord Source => _source;

	public void DetachSource()
	{
		Source.PropertyChanged -= OnSourcePropertyChanged;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		// When called off the UI thread, the handler queues itself again without waiting and
		// returns, so only the UI-thread pass writes the cells.
		if (base.ListView.InvokeRequired)
		{
			base.ListView.BeginInvoke(new Action(() => OnSourcePropertyChanged(sender, e)));
			return;
		}
		float weight = _source.Weight;
		string str = weight.ToString(_2iLIUH056KMTa4j6HFASg._WTvD3yLG6KW3HEuAZK7r8DUD3ja(-1457101266));
		base.SubItems[0].Text = str;
		base.SubItems[1].Text = (_source.Enabled ? _2iLIUH056KMTa4j6HFASg._vOkDjpANsxPdvDsufjIgNmd4RLw4(831358049) : _2iLIUH056KMTa4j6HFASg._JcUrET7TZosb0u7Xi9WAcpgEZDm9(867026035));
		base.SubItems[2].Text = _source.String;
	}
}
