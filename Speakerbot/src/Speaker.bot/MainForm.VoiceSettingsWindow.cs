/*
 * Opens the voice settings child window on demand, reusing one instance until it closes, then
 * clears the reference so the next click builds a new window; disposing also releases the form's
 * components.
 */
using System;
using System.Windows.Forms;

public partial class MainForm : Form
{
    private void OnVoiceSettingsClick(object b, EventArgs x)
    {
        if (deviceForm == null)
        {
            deviceForm = controllerFactory.GetDeviceForm();
            BindFormClosed(deviceForm, new EventHandler(OnDeviceFormClosed));
        }
        deviceForm.ShowAsChild(this);
    }
    
    private void OnDeviceFormClosed(object b, EventArgs x)
    {
        UnbindFormClosed(deviceForm, new EventHandler(OnDeviceFormClosed));
        // Clearing the field makes the next OnVoiceSettingsClick request a fresh form rather than
        // showing the closed one.
        deviceForm = null;
    }
    
    protected override void Dispose(bool b)
    {
        if (b && components != null)
        {
            DisposeObject(components);
        }

        base.Dispose(b);
    }
}
