using System;
using System.Windows.Forms;

public partial class MainForm : Form
{
    private void OnDevicesClick(object b, EventArgs x)
    {
        if (_DGi4VHmYZiaIjP93arakFl37czI == null)
        {
            _DGi4VHmYZiaIjP93arakFl37czI = controllerFactory.CreateDeviceForm();
            BindFormClosed(_DGi4VHmYZiaIjP93arakFl37czI, new EventHandler(OnDeviceFormClosed));
        }
        _DGi4VHmYZiaIjP93arakFl37czI.ShowCentered(this);
    }
    
    private void OnDeviceFormClosed(object b, EventArgs x)
    {
        UnbindFormClosed(_DGi4VHmYZiaIjP93arakFl37czI, new EventHandler(OnDeviceFormClosed));
        _DGi4VHmYZiaIjP93arakFl37czI = null;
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
