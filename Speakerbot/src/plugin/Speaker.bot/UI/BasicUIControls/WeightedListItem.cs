/*
 * Shows a WeightedEntry as a ListView row with three cells: the weight, an enabled mark and the
 * string. The PropertyChanged handler rewrites them on the UI thread, and Detach unhooks it.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public class WeightedListItem : ListViewItem
{
    private readonly WeightedEntry _word;


    public WeightedEntry Weighted
    {
        get { return _word; }
    }

    public void Detach()
    {
        Weighted.PropertyChanged -= UnitUser;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UnitUser(object sender, PropertyChangedEventArgs e)
    {
        if (this.ListView.InvokeRequired)
        {
            this.ListView.BeginInvoke(new Action(() =>
            {
                UnitUser(sender, e);
            }));

            return;
        }

        // The weight is shown with two decimals, so 1.5 appears as "1.50" and 2 as "2.00".
        this.SubItems[0].Text = Weighted.Weight.ToString("0.00");
        this.SubItems[1].Text = Weighted.Enabled ? "✔️" : "❌";
        this.SubItems[2].Text = Weighted.String;
    }
}
