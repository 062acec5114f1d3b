using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Windows.Forms;
using Twitch.Common.Enums;
using Twitch.Common.Extensions;

internal partial class MainForm : Form
{
    private void DetachViewerEvents()
    {
        if (settings.Window._mO50srIbKqjehrFGQtLCZ64b1Cj || tabPage.Visible)
            return;

        voiceCatalog.ViewerChanged -= OnViewerChanged;
        voiceCatalog.ViewerUpdated -= OnViewerUpdated;
        voiceCatalog.ViewersChanged -= OnViewersChanged;
        voiceCatalog.ViewersUpdated -= OnViewersUpdated;
        _0LhH8N8subjaMdepU3xJo1ZjTee?.Writer.TryComplete();
    }

    private async Task ReadViewerUpdatesAsync()
    {
        var reader = _0LhH8N8subjaMdepU3xJo1ZjTee!.Reader;
        while (await reader.WaitToReadAsync())
        {
            while (reader.TryRead(out var items))
                AddViewerRows(items.ToList());
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void AddViewerRows(List<Viewer> viewers)
    {
        if (settings.Window._mO50srIbKqjehrFGQtLCZ64b1Cj)
            return;

        foreach (var x in viewers)
        {
            if (!rowCache.TryGetValue(x.Id, out var row))
            {
                row = instanceTable.NewRow();
                row[Module.t<string>(184616195)] = 0;
            }

            row[Module.p<string>(1962710223)] = x.Display;
            row[Module.t<string>(-688920984)] = x.LastActive;
            row[Module.p<string>(2016212202)] = x.Present;
            row[Module.r<string>(465807525)] = x.Id;

            if (row.RowState == DataRowState.Detached)
            {
                instanceTable.Rows.Add(row);

                rowCache.TryAdd(x.Id, row);
            }
        }
    }

    private void OnViewerUpdated(object _, Viewer viewer)
    {
        if (!IsHandleCreated)
            return;

        _0LhH8N8subjaMdepU3xJo1ZjTee!.Writer.TryWrite(new List<Viewer> { viewer });
    }

    private void OnViewersChanged(object _, IList<Viewer> viewers)
    {
        if (!IsHandleCreated)
            return;

        _0LhH8N8subjaMdepU3xJo1ZjTee!.Writer.TryWrite(viewers);
    }

    private void OnViewersUpdated(object _, IList<Viewer> viewers)
    {
        if (!IsHandleCreated)
            return;

        _0LhH8N8subjaMdepU3xJo1ZjTee!.Writer.TryWrite(viewers);
    }

    private void OnViewerChanged(object _, Viewer viewer)
    {
        if (!IsHandleCreated)
            return;

        _0LhH8N8subjaMdepU3xJo1ZjTee!.Writer.TryWrite(new List<Viewer> { viewer });
    }

    private void OnViewerTableChanged(object sender, ListChangedEventArgs changes)
    {
        Invoke(new Action(() =>
        {
            switch (changes.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                {
                    _IJ0P9kJfZil1B2fG9hc0jwixhA9(changes.NewIndex);
                    break;
                }
                case ListChangedType.ItemChanged:
                {
                    if (changes.PropertyDescriptor is null)
                        return;

                    _Ejpj3Oo7YAFBYGX034qVF4gyNvQ(changes.NewIndex, changes.PropertyDescriptor.Name);
                    break;
                }
                case ListChangedType.ItemDeleted:
                {
                    _HmMWnteYja7ZTbhZpYbxETXkwH7(changes.NewIndex);
                    break;
                }
            }
        }));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private Viewer? GetSelectedViewer()
    {
        lock (_K2lSuAycuOvZ3zNd4SmG1YnOpKf)
        {
            try
            {
                if (groupList.SelectedItem is not DataRowView selectedRow)
                    return null;

                var viewerId = selectedRow[Module.p<string>(-1568420391)].ToString();

                voiceCatalog.TryGetViewer(viewerId, out var viewer);
                return viewer;
            }
            catch (IndexOutOfRangeException)
            {
                Module.s<string>(2036534275).Log();
                return null;
            }
        }
    }

    private void OnSelectedViewerChanged(object _, EventArgs __)
    {
        if (previewTimer is not null)
        {
            previewTimer.Enabled = false;
        }

        ShowSelectedViewer();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ShowSelectedViewer()
    {
        var selected = GetSelectedViewer();
        if (selected is null)
        {
            instanceList.Groups.Clear();
            instanceList.Items.Clear();
            return;
        }

        lock (stateLock)
        {
            idBox.Text = selected.Id ?? string.Empty;
            displayNameBox.Text = selected.Display ?? string.Empty;
            roleBox.Text = selected.Role.ToString();
            lastActiveBox.Text = selected.LastActive.ToString(Module.t<string>(1879226416));
            closeToTrayCheckBox.Checked = selected.IsFlagged;
            logCheckBox.Checked = selected._9Z3gYiMFv5W0VS9qK1s1xmFochG;
            autoRefreshCheckBox.Checked = selected.IsVip;
            _35appIGK7V7jmOTdPSIBibmtu2x.Checked = idFormatter.HasStoredValueForKey(selected.Id);
            noteBox.TextChanged -= OnPreviewTextChanged;
            noteBox.Text = selected.DisplayNameOverride ?? string.Empty;
            noteBox.TextChanged += OnPreviewTextChanged;

            _JpO1QubC2cgvbIBeadYn2HRO4Mq.SelectedIndex = _Yi4t1Nkec447soW0A0q9PJUMYXA.ToList()
                                                                                   .FindIndex(snapshot => snapshot.Id == selected._TMHlSTBfSeWe7G6gRddbBEH5IVH);

            var pastVoices = pastVoiceTracker.GetPastVoicesFor(selected).Select(voice => (ListViewItem)new ReferenceListItem(voice))
                                             .ToList();

            instanceList.Groups.Clear();
            instanceList.Items.Clear();
            instanceList.Items.AddRange(pastVoices.ToArray());

            try
            {
                if (instanceList.Items.Count > 0)
                    instanceList.Items[instanceList.Items.Count - 1].EnsureVisible();
            }
            catch (ArgumentOutOfRangeException exception)
            {
                _SOZaOM7blJZxINBIWWYFPchqRCK(exception, Module.q<string>(-710578081));
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnFilterCheckedChanged(object sender, EventArgs e)
    {
        instanceView.RowFilter
            = ((CheckBox)sender).Checked ? Module.s<string>(556254854) : string.Empty;
    }

    private void OnFlaggedCheckedChanged(object sender, EventArgs e)
    {
        var viewer = GetSelectedViewer();
        if (viewer is null)
            return;

        voiceCatalog.SetFlagged(viewer, ((CheckBox)sender).Checked);
    }

    private void OnFollowerCheckedChanged(object sender, EventArgs e)
    {
        var viewer = GetSelectedViewer();
        if (viewer is null)
            return;

        voiceCatalog.SetFollowerFlag(viewer, ((CheckBox)sender).Checked);
    }

    private void OnSubscriberCheckedChanged(object sender, EventArgs e)
    {
        var viewer = GetSelectedViewer();
        if (viewer is null)
            return;

        voiceCatalog.SetSubscriberFlag(viewer, ((CheckBox)sender).Checked);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnProfileSelected(object sender, EventArgs _)
    {
        var viewer = GetSelectedViewer();
        if (viewer is null)
            return;

        if (((ComboBox)sender).SelectedItem is null)
            return;

        if (((ComboBox)sender).SelectedItem is not ProfileSnapshot selection)
            throw new ArgumentNullException(Module.q<string>(1360304015));

        viewer._TMHlSTBfSeWe7G6gRddbBEH5IVH = selection.Id;
    }
}
