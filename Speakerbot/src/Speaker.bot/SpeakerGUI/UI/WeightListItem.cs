/*
 * Refreshes a list row's weight, enabled and string columns from a weighted event whenever that
 * event raises PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

public class WeightListItem : ListViewItem
{
	private readonly WeightedEvent _model;

	public WeightedEvent Model => _model;

	public void UnsubscribeModel()
	{
		Model.PropertyChanged -= new PropertyChangedEventHandler(OnModelPropertyChanged);
	}

	private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		if (ListView.InvokeRequired)
		{
			ListView.BeginInvoke((Action)delegate
			{
				OnModelPropertyChanged(sender, e);
			});
		}
		else
		{
			// Weight shows at most two decimals, so 1.234 appears as 1.23 and 2.0 as 2.
			base.SubItems[0].Text = _model.Weight.ToString("0.##");
			base.SubItems[1].Text = (_model.Enabled ? "Enabled" : "Disabled");
			base.SubItems[2].Text = _model.String;
		}
	}
}
