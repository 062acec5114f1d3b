using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

public partial class MainForm : Form
{
    private sealed class DisplayUpdater
    {
        public MainForm Host;
        public PageInfo Source;

        internal void UpdateDisplay()
        {
            Host.AddEntry(Module.s<string>(1365434250), Module.s<string>(-1804879686), null);
            Bitmap image = Host.LoadImage(Source.GetImageUrl());
            Host.helpImage.SizeMode = PictureBoxSizeMode.Normal;
            Host.helpImage.Image = image;
            Host.headerLabel.Text = Source.GetTitle();

            string title = Module.p<string>(-1377153683);
            if (Source.IsReady())
            {
                title = Module.s<string>(-999558605);
            }
            // Checked after IsReady, so when both are true the active title wins.
            if (Source.IsActive())
            {
                title = Module.p<string>(35137878);
            }
            Host.helpTitleLabel.Text = title;

            Host.aboutCloseButton.Text = Module.s<string>(1369671594);
            Host.aboutCloseButton.Enabled = true;
            Host.aboutLinkButton.Enabled = false;
        }
    }

    private sealed class IdMatcher
    {
        public MainForm Host;
        public object Key;
        public RewardEventArgs RowSource;

        internal void ApplyFilter()
        {
            Host.HandleRewardUpdated(Key, RowSource);
        }

        internal bool Matches(IListItem item)
        {
            // An item matches when its Id equals the id of the command carried by the event.
            return item.Id == RowSource.GetCommand().GetId();
        }
    }

    private sealed class ItemBinder
    {
        public MainForm Host;
        public object Items;
        public StatusEventArgs Binder;

        internal void BindItems()
        {
            Host.HandleStatusChanged(Items, Binder);
        }
    }

    private sealed class PageChangedState
    {
        public ChatCommandHandler.CountdownEventArgs RunState;
        public MainForm Host;

        internal void RunStatusTimer()
        {
            if (RunState.IsRunning)
            {
                // The previous countdown is stopped first so two timers never tick against the
                // same fields at once.
                Host.StopCountdown();
                Host.reconnectAttempts = RunState.Seconds;
                Host.countdownRunning = true;
                Host.countdownTimer = new Timer();
                // A 1000 ms interval gives one tick per second, matching RunState.Seconds as the
                // starting value.
                Host.countdownTimer.Interval = 1000;
                Host.countdownTimer.Tick += Host.OnCountdownTick;
                Host.countdownTimer.Start();
                Host.aboutSupportButton.Text = string.Format(Module.s<string>(140457405), Host.reconnectAttempts);
            }
            else
            {
                Host.aboutSupportButton.Text = Module.p<string>(1177474658);
            }
            // The button's enabled state follows the controller in both branches, whether or not a
            // countdown started.
            Host.aboutSupportButton.Enabled = Host.controller.IsEnabled;
        }
    }

    private sealed class PageSelectionClosure
    {
        public ChatCommandHandler.CountdownEventArgs RunState;
        public MainForm Host;

        internal void RunReminderTimer()
        {
            if (RunState.IsRunning)
            {
                // Stopped before the replacement timer is created so only one retry timer is ever
                // live.
                Host.StopRetry();
                Host.maxReconnectAttempts = RunState.Seconds;
                Host.pollEnabled = true;
                Host.pollTimer2 = new Timer();
                Host.pollTimer2.Interval = 1000;
                Host.pollTimer2.Tick += Host.OnRetryTick;
                Host.pollTimer2.Start();
                Host.aboutUpdateButton.Text = string.Format(Module.p<string>(392997469), Host.maxReconnectAttempts);
            }
            else
            {
                Host.aboutUpdateButton.Text = Module.s<string>(-33261358);
            }
            Host.aboutUpdateButton.Enabled = Host.controller.IsEnabled;
        }
    }

    private sealed class KeyMatcher
    {
        public MainForm Host;
        public object Key;
        public RewardEventArgs RowSource;

        internal void ApplyKeyFilter()
        {
            Host.HandleRewardRemoved(Key, RowSource);
        }

        internal bool MatchesKey(IListItem item)
        {
            return item.Id == RowSource.GetCommand().GetId();
        }
    }

    private sealed class AlertTimer
    {
        public ChatCommandHandler.CountdownEventArgs RunState;
        public MainForm Host;

        internal void RunAlertTimer()
        {
            if (RunState.IsRunning)
            {
                // Stopped first so an earlier auto-save timer does not keep firing beside the new
                // one.
                Host.StopAutoSave();
                Host.pollIntervalMs = RunState.Seconds;
                Host.autoSaveEnabled = true;
                Host.autoSaveTimer = new Timer();
                Host.autoSaveTimer.Interval = 1000;
                Host.autoSaveTimer.Tick += Host.OnPollTick;
                Host.autoSaveTimer.Start();
                Host.aboutOkButton.Text = string.Format(Module.t<string>(-267478665), Host.pollIntervalMs);
            }
            else
            {
                Host.aboutOkButton.Text = Module.q<string>(-1471942635);
            }
            Host.aboutOkButton.Enabled = Host.controller.IsEnabled;
        }
    }

    private sealed class RowPopulator
    {
        public IList<Chatter> Records;
        public MainForm Host;

        internal void PopulateRows()
        {
            foreach (Chatter chatter in Records)
            {
                DataRow row;
                // Rows are keyed by chatter Id, so a chatter seen again updates its existing row
                // in place instead of adding a duplicate.
                if (Host.rowCache.TryGetValue(chatter.Id, out row))
                {
                    row[Module.s<string>(-851560444)] = chatter.Display;
                    row[Module.p<string>(307078267)] = chatter.LastActive;
                    row[Module.s<string>(-1423451713)] = chatter.Present;
                    row[Module.s<string>(1272674386)] = row.Field<int>(Module.t<string>(1216630708)) + 1;
                }
                else
                {
                    row = Host.recordTable.NewRow();
                    row[Module.r<string>(1976178005)] = chatter.Display;
                    row[Module.t<string>(-496228415)] = chatter.LastActive;
                    row[Module.s<string>(-1423451713)] = chatter.Present;
                    row[Module.q<string>(-906439359)] = chatter.Id;
                    // A new row's count starts at zero; later passes for the same Id add one each
                    // time.
                    row[Module.p<string>(-1044681246)] = 0;
                    Host.recordTable.Rows.Add(row);
                    // The row goes into the cache only after it is in the table, so the cache
                    // never points at a row the table lacks.
                    Host.rowCache.TryAdd(chatter.Id, row);
                }
            }
        }
    }

    private sealed class ListChangeHandler
    {
        public ListChangedEventArgs ChangeArgs;
        public MainForm Host;

        internal void HandleListChanged()
        {
            // Only in-place item edits matter here; adds, removes and resets are ignored.
            if (ChangeArgs.ListChangedType != ListChangedType.ItemChanged)
            {
                return;
            }

            int index = Host.hiddenItemsList.SelectedIndex;
            // SelectedIndex is -1 with no selection, so nothing refreshes then or when another
            // item changed.
            if (index != -1 && ChangeArgs.NewIndex == index)
            {
                Host.RefreshSelectedItem();
            }
        }
    }

    private sealed partial class RecordHolder
    {
        public Chatter Profile;
    }
}
