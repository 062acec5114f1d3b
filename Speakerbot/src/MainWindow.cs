/*
 * Main window, whose content InitializeComponent loads when it is constructed.
 */
using System.Windows;

public partial class MainWindow : Window {
    public MainWindow() {
        InitializeComponent();
    }
}
