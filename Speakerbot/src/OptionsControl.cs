/*
 * User control whose content InitializeComponent loads when it is constructed.
 */
using System.Windows.Controls;

public partial class OptionsControl : UserControl {
    public OptionsControl() {
        InitializeComponent();
    }
}
