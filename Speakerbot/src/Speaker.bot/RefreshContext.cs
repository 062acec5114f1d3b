/*
 * Holds an owner, sender and command descriptor so a later call can forward them to OnEntryRemoved
 * or match an item's Id against the descriptor.
 */
using System.Windows.Forms;

public partial class MainForm : Form
{
    private sealed class RefreshContext
    {
        public MainForm Owner;
        public object Target;
        public CommandDescriptor Container;

        internal void Invoke()
        {
            Owner.OnEntryRemoved(Target, Container);
        }

        internal bool Matches(ItemArgs item)
        {
            return item.Id == Container._aXXekXhuZgAXsIWB5uoHD2lsl1N()._B03AyDWJ8PFUxOeBDCVUXQkLYKR();
        }
    }
}
