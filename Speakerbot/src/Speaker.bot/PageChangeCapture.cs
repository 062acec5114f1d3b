/*
 * Sets up the owner's redeem-time control from disconnect event state: when the flag is set, it
 * calls ReleaseRefreshTimer, shows the countdown value, and starts a new one-second timer ticking
 * TickCancelCountdown; otherwise it shows "Refreshing Now".
 */
using System;
using System.Windows.Forms;

public partial class MainForm : Form
{
    private sealed class PageChangeCapture
    {
        public SpeechEventHandler.DisconnectedEventArgs ViewState;
        public MainForm Owner;

        internal void Initialize()
        {
            if (ViewState._FB4GC1xNq6yfxCAW3QjQ5N8vgqC)
            {
                Owner.ReleaseRefreshTimer();
                Owner._G7MLuuN0H5CY2ETIB8O4oJKUmB = ViewState._JQbcE5juIyYw9xIqu2hMyeZbLfl;
                Owner._l6tiDuWodr6JOpdFG5JE15DaqmM.Text = $"Channel Points Redeem Time: {Owner._G7MLuuN0H5CY2ETIB8O4oJKUmB:c}";
                Owner.refreshTimer2 = new Timer();
                Owner.refreshTimer2.Interval = 1000;
                Owner.refreshTimer2.Tick += new EventHandler(Owner.TickCancelCountdown);
                Owner.refreshTimer2.Start();
                Owner.refreshEnabled = true;
            }
            else
            {
                Owner._l6tiDuWodr6JOpdFG5JE15DaqmM.Text = "Refreshing Now";
            }

            // Enabled tracks activationHelper.IsReady whichever branch ran.
            Owner._l6tiDuWodr6JOpdFG5JE15DaqmM.Enabled = Owner.activationHelper.IsReady;
        }
    }
}
