/*
 * Calls the owner's refresh method only when an ItemChanged event lands on the row selected in
 * groupList.
 */
using System.ComponentModel;
using System.Windows.Forms;

public partial class MainForm : Form
{
    private sealed class ListChangedContext
    {
        public ListChangedEventArgs Args;
        public MainForm Owner;

        internal void Handle()
        {
            if (Args.ListChangedType != ListChangedType.ItemChanged)
            {
                return;
            }

            int selectedIndex = Owner.groupList.SelectedIndex;
            // -1 means no selection; with index 2 selected, only a change at NewIndex 2 triggers
            // the call.
            if (selectedIndex == -1)
            {
                return;
            }

            if (Args.NewIndex == selectedIndex)
            {
                Owner._lPUbW01INUo5ejeWeC3imEGAmen();
            }
        }
    }
}
