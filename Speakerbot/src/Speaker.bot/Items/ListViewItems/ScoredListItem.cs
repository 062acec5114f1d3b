/*
 * Shows one WeightedEvent as a ListView row of weight, Active/Ignored state and string, and
 * redraws the row whenever the event raises PropertyChanged. The constructor subscribes.
 * Unsubscribe must be called when the row is dropped, or the event keeps a reference to this item
 * and keeps updating it.
 */
using System;
using System.Windows.Forms;

public class ScoredListItem : ListViewItem
{
    private readonly WeightedEvent _itemValue;

    public WeightedEvent ItemValue => this._itemValue;

    public ScoredListItem(WeightedEvent item)
    {
        this._itemValue = item;
        this.Tag = item;
        #region It has to register property changed events 

        item.PropertyChanged += this.Item_PropertyChanged;

        #endregion

        // The weight is shown with two decimals, e.g. 1.5 becomes "1.50".
        this.Text = item.Weight.ToString("0.00");
        this.SubItems.Add(item.Enabled ? AutomaticMessages.ACTIVE : AutomaticMessages.IGNORED);
        this.SubItems.Add(item.String);
    }

    public void Unsubscribe()
    {
        this.ItemValue.PropertyChanged -= this.Item_PropertyChanged;
    }

    #region Private Methods

    private void Item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        #region Invoque controls

        // A change raised off the UI thread is re-posted to the list's thread. BeginInvoke does
        // not wait for it.
        if (this.ListView.InvokeRequired)
        {
            this.ListView.BeginInvoke(new Action(() => this.Item_PropertyChanged(sender, e)));
            return;
        }

        #endregion

        // SubItems[0] is the row's own Text, so indices 1 and 2 are the two subitems added in the
        // constructor.
        this.SubItems[0].Text = this._itemValue.Weight.ToString("0.00");
        this.SubItems[1].Text = this._itemValue.Enabled ?AutomaticMessages.ACTIVE : AutomaticMessages.IGNORED;
        this.SubItems[2].Text = this._itemValue.String;
    }

    #endregion
}
