/*
 * Shows a device as a list row of its name and voice count, refreshing both on every
 * PropertyChanged and marshalling that refresh onto the list view's UI thread.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

public class DeviceListItem : ListViewItem
{
    private readonly DeviceModel device;

    public DeviceModel Device => device;

    public DeviceListItem(DeviceModel device)
    {
        this.device = device;
        Tag = device;
        device.PropertyChanged += OnDevicePropertyChanged;
        this.Text = device.Name;
        this.SubItems.Add(device.Voices.Count.ToString());
    }

    private void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        // Changes raised before the item joins a ListView are dropped, so the row stays stale
        // until a later change.
        if (ListView == null)
        {
            return;
        }
        if (ListView.InvokeRequired)
        {
            // Queues the same handler on the UI thread without blocking the thread that raised the
            // change.
            ListView.BeginInvoke((Action)(() =>
                OnDevicePropertyChanged(sender, args)));
            return;
        }
        SubItems[0].Text = device.Name;
        SubItems[1].Text = device.Voices.Count.ToString();
    }
}
