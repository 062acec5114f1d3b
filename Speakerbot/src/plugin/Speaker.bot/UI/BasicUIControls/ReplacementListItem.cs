/*
 * Shows one UserName replacement as a ListView row whose three cells hold an enabled mark, the
 * Replace text and the With text; UnitUser rewrites them when the entry changes, and Detach
 * removes that PropertyChanged handler.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public class ReplacementListItem : ListViewItem
{
    private readonly UserName _user;


    public UserName Replacement
    {
        get { return _user; }
    }

    public void Detach()
    {
        Replacement.PropertyChanged -= UnitUser;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UnitUser(object sender, PropertyChangedEventArgs e)
    {
        // Off the UI thread, the handler queues itself onto the list's thread and returns, so the
        // cells are only written there.
        if (this.ListView.InvokeRequired)
        {
            this.ListView.BeginInvoke(new Action(() =>
            {
                UnitUser(sender, e);
            }));

            return;
        }

        this.SubItems[0].Text = Replacement.Enabled ? "✔️" : "❌";
        this.SubItems[1].Text = Replacement.Replace;
        this.SubItems[2].Text = Replacement.With;
    }
}
