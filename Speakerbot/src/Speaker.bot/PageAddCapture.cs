/*
 * Sets up the owner's close button from disconnect event state: when the flag is set, it calls
 * StopRefreshTimer, stores the countdown start, and starts a new one-second timer ticking
 * TickCloseCountdown; otherwise it shows fixed text.
 */
using System;
using System.Windows.Forms;

public partial class MainForm : Form
{
    private sealed class PageAddCapture
    {
        public SpeechEventHandler.DisconnectedEventArgs ViewState;
        public MainForm Owner;

        internal void Initialize()
        {
            if (ViewState._FB4GC1xNq6yfxCAW3QjQ5N8vgqC)
            {
                Owner.StopRefreshTimer();
                Owner.reconnectCount = ViewState._JQbcE5juIyYw9xIqu2hMyeZbLfl;
                Owner._cZOFdrUE02H04IPEK65I20Sp6NB = true;
                Owner.refreshTimer = new Timer();
                Owner.refreshTimer.Interval = 1000;
                Owner.refreshTimer.Tick += new EventHandler(Owner.TickCloseCountdown);
                Owner.refreshTimer.Start();
                Owner.closeButton2.Text = string.Format("", Owner.reconnectCount);
            }
            else
            {
                Owner.closeButton2.Text = "";
            }

            // Enabled follows activationHelper.IsReady in both branches, whether or not a
            // countdown started.
            Owner.closeButton2.Enabled = Owner.activationHelper.IsReady;
        }
    }
}
