/*
 * Configures the owner's disconnect button from disconnect event state: when the flag is set, it
 * calls ReleasePollTimer, stores the countdown start in maxItems, and starts a one-second timer
 * ticking TickRetryCountdown; otherwise the button gets fixed text.
 */
using System;
using System.Windows.Forms;

public partial class MainForm : Form
{
    private sealed class PageCompleteCapture
    {
        public SpeechEventHandler.DisconnectedEventArgs ViewState;
        public MainForm Owner;

        internal void Initialize()
        {
            if (ViewState._FB4GC1xNq6yfxCAW3QjQ5N8vgqC)
            {
                Owner.ReleasePollTimer();
                Owner.maxItems = ViewState._JQbcE5juIyYw9xIqu2hMyeZbLfl;
                Owner.pollEnabled = true;
                Owner.pollTimer = new Timer();
                Owner.pollTimer.Interval = 1000;
                Owner.pollTimer.Tick += new EventHandler(Owner.TickRetryCountdown);
                Owner.pollTimer.Start();
                Owner.disconnectButton.Text = string.Format("", Owner.maxItems);
            }
            else
            {
                Owner.disconnectButton.Text = "";
            }

            // Enablement follows activationHelper.IsReady in both branches.
            Owner.disconnectButton.Enabled = Owner.activationHelper.IsReady;
        }
    }
}
