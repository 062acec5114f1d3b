/*
 * Merges a list of viewers into the owner's data table, using the owner's row cache keyed by
 * viewer Id to update rows already present or to create, add and cache new ones.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

public partial class MainForm : Form
{
    private sealed class ChannelState
    {
        public IList<Viewer> Participants;
        public MainForm Owner;

        internal void SynchronizeRows()
        {
            foreach (Viewer viewer in Participants)
            {
                DataRow row;
                if (Owner.rowCache.TryGetValue(viewer.Id, out row))
                {
                    row[""] = viewer.Display;
                    row[""] = viewer.LastActive;
                    row[""] = viewer.Present;
                    // Each update of an existing row increments its counter field; for example, a
                    // viewer created at 0 and then updated twice holds 2.
                    row[""] = row.Field<int>("") + 1;
                }
                else
                {
                    row = Owner.instanceTable.NewRow();
                    row[""] = viewer.Display;
                    row[""] = viewer.LastActive;
                    row[""] = viewer.Present;
                    row[""] = viewer.Id;
                    row[""] = 0;
                    Owner.instanceTable.Rows.Add(row);
                    Owner.rowCache.TryAdd(viewer.Id, row);
                }
            }
        }
    }
}
