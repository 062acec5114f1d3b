/*
 * Builds and maintains the viewer list tab: it wires the tab's controls, creates a five-column
 * DataTable with a sorted, filtered DataView that the viewer list box displays, and shows the
 * details of the selected viewer. Chatter add and update events from the catalog are never applied
 * directly; each is queued as a batch on a single-reader unbounded channel that LoadViewersAsync
 * drains on a long-running task, and AddChatterRows turns chatters into table rows cached by id.
 * Changes to the view are marshalled back to the UI thread with BeginInvoke.
 * UnsubscribeAndComplete detaches the catalog handlers and then completes the channel writer so
 * the reader can finish.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Windows.Forms;
using Serilog;

public partial class MainForm : Form
{
    /// <summary>
    /// Order matters here: pendingItems must exist before the catalog handlers are attached at the
    /// end, because those handlers write to it without a null check. The list box gets its data
    /// source only after the view is fully configured.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void InitializeViewerList()
    {
        includeHiddenCheck.CheckedChanged += new EventHandler(OnIncludeHiddenChanged);
        regularCheck.Click += new EventHandler(OnRegularClick);
        wholeWordCheck.Click += new EventHandler(OnIgnoredClick);
        verboseLoggingCheck.Click += new EventHandler(OnForcedClick);
        hiddenItemsList.SelectedIndexChanged += new EventHandler(OnViewerSelectionChanged);
        hiddenItemsList.MouseDown += new MouseEventHandler(OnViewerListMouseDown);
        RefreshDeviceList(cipherCombo);
        cipherCombo.SelectionChangeCommitted += new EventHandler(OnVoiceSelectionCommitted);
        cipherCombo.KeyDown += new KeyEventHandler(OnDeviceKeyDown);
        cipherCombo.DropDown += new EventHandler(ResizeDeviceComboBox);
        columnsList.MouseDown += new MouseEventHandler(HandleListRightClick);
        rowPasteItem.Click += new EventHandler(RefreshVoiceId);
        rowDeleteItem.Click += new EventHandler(CaptureSelectedVoiceId);
        // Column types are string, DateTime, bool, string and int in that order; AddChatterRows
        // writes one value of the matching type into each column.
        recordTable = new DataTable(Module.t<string>(-541978365));
        recordTable.Columns.Add(Module.t<string>(-1295931206), typeof(string));
        recordTable.Columns.Add(Module.s<string>(1517669755), typeof(DateTime));
        recordTable.Columns.Add(Module.r<string>(-1408651872), typeof(bool));
        recordTable.Columns.Add(Module.q<string>(-906439359), typeof(string));
        recordTable.Columns.Add(Module.t<string>(1216630708), typeof(int));
        recordView = new DataView(recordTable);
        recordView.Sort = Module.r<string>(489610978);
        recordView.RowFilter = Module.s<string>(700783117);
        // SingleReader matches the one consumer started below. Because the channel is unbounded,
        // TryWrite fails only after the writer has been completed.
        pendingItems = System.Threading.Channels.Channel.CreateUnbounded<IList<Chatter>>(new UnboundedChannelOptions
        {
            SingleReader = true
        });
        // LongRunning asks the scheduler for a dedicated thread for the reading loop; the returned
        // task is not awaited.
        Task.Factory.StartNew(new Func<Task>(LoadViewersAsync), TaskCreationOptions.LongRunning);
        catalog.ChatterAdded += OnChatterAdded;
        catalog.ChatterUpdated += OnChatterUpdated;
        catalog.ChattersAdded += OnChattersAdded;
        catalog.ChattersUpdated += OnChattersUpdated;
        // Table changes can come from the reader thread, so this handler defers its work to the UI
        // thread.
        recordView.ListChanged += new ListChangedEventHandler(OnRecordViewListChanged);
        hiddenItemsList.DisplayMember = Module.q<string>(-543735501);
        hiddenItemsList.DataSource = recordView;
    }

    /// <summary>
    /// Handlers are removed before the writer is completed so no new batch is queued afterwards;
    /// TryComplete returns false instead of throwing if the writer is already complete.
    /// </summary>
    private void UnsubscribeAndComplete()
    {
        if (settings.Viewers.Disabled)
        {
            return;
        }
        if (mainTab.IsDisposed)
        {
            return;
        }
        catalog.ChatterAdded -= OnChatterAdded;
        catalog.ChatterUpdated -= OnChatterUpdated;
        catalog.ChattersAdded -= OnChattersAdded;
        catalog.ChattersUpdated -= OnChattersUpdated;
        pendingItems?.Writer.TryComplete(null);
    }

    /// <summary>
    /// Hand-built async start: State -1 marks not started, Start runs the machine synchronously
    /// until its first incomplete await, and the caller gets the builder's task. Owner gives
    /// ChannelReadStateMachine access to this form.
    /// </summary>
    [AsyncStateMachine(typeof(ChannelReadStateMachine))]
    private Task LoadViewersAsync()
    {
        ChannelReadStateMachine stateMachine = default;
        stateMachine.Builder = AsyncTaskMethodBuilder.Create();
        stateMachine.Owner = this;
        stateMachine.State = -1;
        stateMachine.Builder.Start(ref stateMachine);
        return stateMachine.Builder.Task;
    }

    /// <summary>
    /// Each chatter adds a new row, with the int column starting at 0. rowCache.TryAdd keeps the
    /// first row stored for an id, so a repeated id adds another table row but leaves the cache
    /// entry unchanged.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void AddChatterRows(List<Chatter> chatters)
    {
        if (settings.Viewers.Disabled)
        {
            return;
        }

        foreach (Chatter current in chatters)
        {
            DataRow dataRow = recordTable.NewRow();
            dataRow[Module.q<string>(-543735501)] = current.Display;
            dataRow[Module.q<string>(1131765700)] = current.LastActive;
            dataRow[Module.p<string>(-1451329537)] = current.Present;
            dataRow[Module.p<string>(2008386262)] = current.Id;
            dataRow[Module.s<string>(1272674386)] = 0;
            recordTable.Rows.Add(dataRow);
            rowCache.TryAdd(current.Id, dataRow);
        }
    }

    /// <summary>
    /// Events are ignored until the form has a window handle, since the resulting ListChanged work
    /// relies on BeginInvoke, which needs one. A single chatter is wrapped in a one-item list so
    /// the channel only ever carries batches.
    /// </summary>
    private void OnChatterAdded(object sender, Chatter chatter)
    {
        if (!IsHandleCreated)
        {
            return;
        }
        pendingItems.Writer.TryWrite(new List<Chatter>
        {
            chatter
        });
    }

    private void OnChattersAdded(object sender, IList<Chatter> chatters)
    {
        if (!IsHandleCreated)
        {
            return;
        }
        // The TryWrite result is ignored, so batches arriving after the writer is completed are
        // dropped.
        pendingItems.Writer.TryWrite(chatters);
    }

    private void OnChattersUpdated(object sender, IList<Chatter> chatters)
    {
        if (!IsHandleCreated)
        {
            return;
        }
        pendingItems.Writer.TryWrite(chatters);
    }

    private void OnChatterUpdated(object sender, Chatter chatter)
    {
        if (!IsHandleCreated)
        {
            return;
        }
        pendingItems.Writer.TryWrite(new List<Chatter>
        {
            chatter
        });
    }

    private void OnRecordViewListChanged(object sender, ListChangedEventArgs e)
    {
        // ListChangeHandler captures this event's arguments and the form, so the deferred call
        // works on the same change that fired.
        ListChangeHandler handler = new ListChangeHandler();
        handler.ChangeArgs = e;
        handler.Host = this;
        BeginInvoke(new Action(handler.HandleListChanged));
    }

    /// <summary>
    /// Reads the id column of the selected row under stateLock and resolves it through the catalog.
    /// It returns null when nothing is selected or the column lookup throws
    /// IndexOutOfRangeException; otherwise it returns whatever TryGetChatter puts in its out value.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private Chatter GetSelectedChatter()
    {
        bool flag = false;
        Monitor.Enter(stateLock, ref flag);
        try
        {
            DataRowView selectedRow = hiddenItemsList.SelectedItem as DataRowView;
            if (selectedRow == null)
            {
                return null;
            }
            string id = selectedRow[Module.s<string>(-1293876506)].ToString();
            Chatter chatter;
            catalog.TryGetChatter(id, out chatter);
            return chatter;
        }
        catch (IndexOutOfRangeException)
        {
            Log.Error(Module.s<string>(1506104198));
            return null;
        }
        finally
        {
            // With Monitor.Enter(ref flag), the lock is released only if it was actually taken.
            if (flag)
            {
                Monitor.Exit(stateLock);
            }
        }
    }

    private void OnViewerSelectionChanged(object sender, EventArgs e)
    {
        System.Windows.Forms.Timer timer = uiTimer;
        timer?.Stop();
        ShowSelectedViewer();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ShowSelectedViewer()
    {
        // RecordHolder carries the profile so its MatchesVoice predicate can compare each device
        // against it.
        RecordHolder holder = new RecordHolder();
        holder.Profile = GetSelectedChatter();
        if (holder.Profile == null)
        {
            columnsList.SelectedItems.Clear();
            columnsList.Items.Clear();
            return;
        }
        bool flag = false;
        Monitor.Enter(pendingLock, ref flag);
        try
        {
            commentTextBox.Text = holder.Profile?.Id ?? string.Empty;
            pathTextBox.Text = holder.Profile?.Display ?? string.Empty;
            searchTextBox.Text = holder.Profile?.Role.ToString() ?? string.Empty;
            nameTextBox3.Text = holder.Profile?.LastActive.ToString(Module.s<string>(-629696189)) ?? string.Empty;
            wholeWordCheck.Checked = holder.Profile?.Ignored ?? false;
            regularCheck.Checked = holder.Profile?.Regular ?? false;
            verboseLoggingCheck.Checked = holder.Profile?.Forced ?? false;
            traceCheck.Checked = importer.Contains(holder.Profile.Id);
            // The handler is detached while the nickname is filled in, so setting it from code
            // does not fire OnNicknameChanged as if the user had typed it.
            dateTextBox.TextChanged -= new EventHandler(OnNicknameChanged);
            dateTextBox.Text = holder.Profile?.Nickname ?? string.Empty;
            dateTextBox.TextChanged += new EventHandler(OnNicknameChanged);
            // FindIndex returns -1 when no device matches, and a SelectedIndex of -1 leaves the
            // combo box with no selection.
            int num = devices.ToList().FindIndex(new Predicate<AudioSourceView>(holder.MatchesVoice));
            cipherCombo.SelectedIndex = num;
            List<ListViewItem> list = new List<ListViewItem>();
            foreach (VoiceHistoryStore.VoiceHistoryEntry current in searchEngine.GetPastVoicesFor(holder.Profile))
            {
                list.Add(new ProfileListItem(current));
            }
            columnsList.SelectedItems.Clear();
            columnsList.Items.Clear();
            columnsList.Items.AddRange(list.ToArray());
            try
            {
                // The count check avoids index -1 on an empty list. Both return paths still run
                // the finally block, so pendingLock is always released.
                if (columnsList.Items.Count > 0)
                {
                    columnsList.Items[columnsList.Items.Count - 1].EnsureVisible();
                }
                return;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                Log.Error(ex, Module.p<string>(-496460575));
                return;
            }
        }
        finally
        {
            if (flag)
            {
                Monitor.Exit(pendingLock);
            }
        }
    }
}
