/*
 * Keeps a WinForms viewer table and detail panel in step with Viewer objects. Incoming viewer
 * events are posted to the form's thread with BeginInvoke, and each viewer becomes a row that
 * stores the object itself in its "model" column. That row also gets a PropertyChanged handler
 * that rewrites it. Selecting a row, by click or right-click, reads the model back through
 * _CurrentViewer, and RefreshDetails fills the detail controls and the past-voices list. Checkbox
 * and combo handlers write edits back through Catalog or the Voice property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Serilog;

public partial class MainForm : Form
{
    private void BindViewer(object sender, Viewer viewer)
    {
        // BeginInvoke queues the work on the form's thread, so viewerTable is only changed there,
        // whichever thread raised the event.
        BeginInvoke(new Action(() => ShowViewerDetails(viewer)));
    }

    private void BindViewers(object sender, IList<Viewer> viewers)
    {
        // The whole batch goes into one posted call, and its rows are added in list order.
        BeginInvoke(new Action(() =>
        {
            foreach (var viewer in viewers)
                ShowViewerDetails(viewer);
        }));
    }

    private void OnViewersListChanged(object sender, ListChangedEventArgs e)
    {
        BeginInvoke(new Action(() =>
        {
            // Only a Reset clears the table; rows are added through BindViewer and BindViewers,
            // not here.
            if (e.ListChangedType == ListChangedType.Reset)
                viewerTable.Rows.Clear();
        }));
    }

    private void ShowViewerDetails(Viewer viewer)
    {
        DataRow row = viewerTable.NewRow();
        row["Username"] = viewer.Display;
        row["LastActive"] = viewer.LastActive;
        row["Present"] = viewer.Present;
        // The Viewer object is kept in the row so _CurrentViewer can get it back from the selected
        // item.
        row["model"] = viewer;
        row["Hidden"] = 0;
        // The handler captures this exact row, so any property change rewrites all three of its
        // columns, whichever property changed.
        viewer.PropertyChanged += (sender, e) => BeginInvoke(new Action(() =>
        {
            row["Username"] = viewer.Display;
            row["LastActive"] = viewer.LastActive;
            row["Present"] = viewer.Present;
        }));
        viewerTable.Rows.Add(row);
    }

    private Viewer _CurrentViewer()
    {
        lock (selectedVoice)
        {
            try
            {
                var selected = viewerList.SelectedItem as DataRowView;
                // Yields null when nothing is selected, when the item is not a DataRowView, or
                // when the cell holds something other than a Viewer.
                return (selected == null ? null : selected["model"]) as Viewer;
            }
            catch (IndexOutOfRangeException)
            {
                Serilog.Log.Error("Tried to access invalid viewer.");
                return null;
            }
        }
    }

    private void OnViewerListSelectedIndexChanged(object sender, EventArgs e)
    {
        nicknameTimer?.Stop();
        RefreshDetails();
    }

    private void RefreshDetails()
    {
        var viewer = _CurrentViewer();
        if (viewer == null)
        {
            pastVoicesListView.SelectedItems.Clear();
            pastVoicesListView.Items.Clear();
            return;
        }

        lock (selectedSpeaker)
        {
            idBox.Text = viewer.Id ?? string.Empty;
            displayBox.Text = viewer.Display ?? string.Empty;
            roleBox.Text = viewer.Role.ToString();
            lastActiveBox.Text = viewer.LastActive.ToString("dd/MM/yyyy HH:mm:ss");
            ignoredCheck.Checked = viewer.Ignored;
            regularCheck.Checked = viewer.Regular;
            forcedCheck.Checked = viewer.Forced;
            subscribedCheck.Checked = viewer.Subscribed;
            // The handler is detached while the text is loaded, so filling the box is not handled
            // as a user edit, and it is reattached afterwards.
            nicknameBox.TextChanged -= nicknameBox_TextChanged;
            nicknameBox.Text = viewer.Nickname ?? string.Empty;
            nicknameBox.TextChanged += nicknameBox_TextChanged;
            // FindIndex returns -1 when no speaker's SnapshotAudioDevice equals viewer.Voice, and
            // a SelectedIndex of -1 leaves the combo with no selection.
            var index = ((IEnumerable<SelectedSpeakerSettings>)speakerItems).ToList()
                .FindIndex(item => Equals(item.SnapshotAudioDevice, viewer.Voice));
            voiceCombo2.SelectedIndex = index;

            var items = new List<ListViewItem>();
            foreach (var entry in pastVoiceTracker.GetPastVoicesFor(viewer))
                items.Add(new ReferenceListItem(entry));

            pastVoicesListView.SelectedItems.Clear();
            pastVoicesListView.Items.Clear();
            pastVoicesListView.Items.AddRange(items.ToArray());

            // Scrolls so the last entry in the list is visible.
            try
            {
                if (pastVoicesListView.Items.Count > 0)
                    pastVoicesListView.Items[pastVoicesListView.Items.Count - 1].EnsureVisible();
            }
            catch (ArgumentOutOfRangeException exception)
            {
                Serilog.Log.Error(exception, "Could not scroll to the last voice used.");
            }
        }
    }

    private void OnFilterCheckChanged(object sender, EventArgs e)
    {
        // Shows only rows whose Present column is true; an empty filter shows every row.
        filterView.RowFilter = ((CheckBox)sender).Checked ? "Present = true" : string.Empty;
    }

    private void OnIgnoredChanged(object sender, EventArgs e)
    {
        var viewer = _CurrentViewer();
        if (viewer == null) return;
        Catalog.SetIgnored(viewer, ((CheckBox)sender).Checked);
    }

    private void OnRegularChanged(object sender, EventArgs e)
    {
        var viewer = _CurrentViewer();
        if (viewer == null) return;
        Catalog.SetRegular(viewer, ((CheckBox)sender).Checked);
    }

    private void OnForcedChanged(object sender, EventArgs e)
    {
        var viewer = _CurrentViewer();
        if (viewer == null) return;
        Catalog.SetForced(viewer, ((CheckBox)sender).Checked);
    }

    private void OnVoiceSelected(object sender, EventArgs e)
    {
        var viewer = _CurrentViewer();
        if (viewer == null) return;
        // A cleared selection or an item of another type gives null here and throws.
        var item = ((ComboBox)sender).SelectedItem as SelectedSpeakerSettings;
        if (item == null)
            throw new ArgumentException("Unexpected voice selection!");
        viewer.Voice = item.SnapshotAudioDevice;
    }

    private void OnViewerListMouseDown(object sender, MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Right) return;
        // IndexFromPoint returns -1 over empty space, so nothing happens there.
        var index = viewerList.IndexFromPoint(e.Location);
        if (index == -1) return;

        // Setting SelectedIndex raises the selection-change handler, so the details refresh before
        // the menu opens; Tag carries the viewer to the menu's handlers, and the items mirror its
        // flags.
        viewerList.SelectedIndex = index;
        var viewer = _CurrentViewer();
        viewerMenu.Tag = viewer;
        ignoredMenuItem.Checked = viewer.Ignored;
        regularMenuItem.Checked = viewer.Regular;
        forcedMenuItem.Checked = viewer.Forced;
        viewerMenu.Show(Cursor.Position);
    }
}
