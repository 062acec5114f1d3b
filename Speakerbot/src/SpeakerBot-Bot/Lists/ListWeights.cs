/*
 * Shows a WeightedEntry as one ListView row (its weight to one decimal, an enabled label and its
 * String) and refreshes that row on the entry's PropertyChanged events, until Detach unsubscribes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Speaker;

public class ListWeights : ListViewItem
{
	private readonly WeightedEntry _weight;

	public WeightedEntry WeightModel => _weight;

	public void Detach()
	{
		_weight.PropertyChanged -= OnWeightCommandChanged;
	}

	private void OnWeightCommandChanged(object sender, PropertyChangedEventArgs e)
	{
		// When the event is raised off the list's thread, the handler re-posts itself there before
		// editing subitems.
		if (ListView.InvokeRequired)
		{
			ListView.BeginInvoke(new Action(() => OnWeightCommandChanged(sender, e)));
			return;
		}
		ListViewItem.ListViewSubItemCollection subItems = base.SubItems;
		// "F1" keeps one decimal place, so a weight of 1.26 shows as 1.3; the current culture
		// picks the decimal separator.
		subItems[0].Text = _weight.Weight.ToString("F1");
		subItems[1].Text = (_weight.Enabled ? Module.q<string>(-490629644) : Module.s<string>(2104186885));
		subItems[2].Text = _weight.String;
	}

	public ListWeights(WeightedEntry weight)
	{
		_weight = weight;
		base.Tag = weight;
		_weight.PropertyChanged += OnWeightCommandChanged;
		base.Text = _weight.Weight.ToString("F1");
		base.SubItems.Add(_weight.Enabled ? Module.q<string>(-490629644) : Module.s<string>(2104186885));
		base.SubItems.Add(_weight.String);
	}

}
