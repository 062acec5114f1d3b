/*
 * Creates and shows the main window when the WPF application starts.
 */
using System.Windows;

public partial class App : Application {
    public App() {
    }

    protected override void OnStartup(StartupEventArgs e) {
        base.OnStartup(e);

        MainWindow = new MainWindow();
        MainWindow.Show();
    }
}
