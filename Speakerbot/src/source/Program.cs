/*
 * Starts a Windows Forms desktop app. Main can first wait for an earlier process to exit after a
 * restart, then checks the install folder and deletes leftover files. It then takes a machine-wide
 * mutex keyed on a hash of the install folder, so only one copy runs per folder.
 * RunApplicationWindow reads the version, attaches exception handlers, sets up logging and DPI
 * awareness, loads the bot instance settings and builds the service container before it runs the
 * main form. When the form closes, or a fatal exception reaches either handler,
 * CloseRemoteControlConnection saves and disposes the shared services held in the static Services
 * provider.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Common;
using Microsoft.Extensions.DependencyInjection;
using Semver;
using Serilog;
using Serilog.Core;
using Serilog.Events;

internal static class Program
{
    /// <summary>
    /// Set in RunApplicationWindow from the product version and only logged in this class.
    /// </summary>
    public static Semver.SemVersion AppVersion;

    public static OsPlatform HostPlatform;

    /// <summary>
    /// Holds the MainForm2 singleton resolved from Services once startup succeeds.
    /// </summary>
    public static Form MainForm;

    /// <summary>
    /// Both switches stay at Debug during startup and move to the bot instance's log level once the
    /// services are built. ConsoleLevelSwitch sets the minimum for most events, and FileLevelSwitch
    /// sets it for events whose source context starts with Microsoft or System.
    /// </summary>
    public static LoggingLevelSwitch ConsoleLevelSwitch;
    public static LoggingLevelSwitch FileLevelSwitch;

    [DllImport("Shcore.dll", EntryPoint = "SetProcessDpiAwareness")]
    private static extern int SetProcessDpiAwareness(int PROCESS_DPI_AWARENESS);

    public static string AppName => Assembly.GetExecutingAssembly().GetName().Name;

    /// <summary>
    /// Null until SetupDependancy runs; the shutdown path and both exception handlers resolve
    /// everything through it.
    /// </summary>
    public static IServiceProvider Services { get; set; }

    /// <summary>
    /// Fixed prefix of the mutex name; Main appends the hex hash of the install folder.
    /// </summary>
    private static string MutexId = "XqUDy51p3UG816LZF5Sk9Q==";

    /// <summary>
    /// Passed to SetProcessDpiAwareness as an int, so these values match the Windows
    /// PROCESS_DPI_AWARENESS numbers.
    /// </summary>
    private enum DpiAwareness
    {
        None = 0,
        SystemAware = 1,
        PerMonitorAware = 2,
    }

    /// <summary>
    /// Stores that read data are created and loaded here, before registration, so their data is
    /// read once at startup. Types registered without an instance are built by the container on
    /// first resolve, as one shared instance each, except the transient forms, which are new on
    /// every resolve. ProfileStore is loaded before ViewerStore because the viewer store receives
    /// it in its constructor. A failing Load propagates out of this method.
    /// </summary>
    private static void SetupDependancy(AppSettings instance_data)
    {
        var services = new ServiceCollection();
        var tokenStore = TokenStore.OpenStore();
        services.AddSingleton<AppSettings>(instance_data);
        services.AddSingleton<TokenStore>(tokenStore);
        var profileStore = new ProfileStore();
        profileStore.Load();
        services.AddSingleton<ProfileStore>(profileStore);
        var viewerStore = new ViewerStore(instance_data, profileStore);
        viewerStore.LoadViewers();
        services.AddSingleton<ViewerStore>(viewerStore);
        var voiceStore = new VoiceStore();
        services.AddSingleton<VoiceStore>(voiceStore);
        var resourceHandle = new ResourceHandle();
        services.AddSingleton<ResourceHandle>(resourceHandle);
        var configStore = new ConfigStore();
        configStore.Load();
        services.AddSingleton<ConfigStore>(configStore);
        services.AddSingleton<TrayService>();
        services.AddSingleton<SpeechService>();
        services.AddSingleton<PageLoader>();
        services.AddSingleton<DonationAlertListener>();
        services.AddSingleton<BotSocketClient>();
        services.AddSingleton<StreamerBotClient>();
        services.AddTransient<PageCacheForm>();
        services.AddSingleton<ServiceLocator>();
        services.AddSingleton<RemoteControlServer>();
        services.AddSingleton<MainForm2>();
        services.AddTransient<DialogForm>();
        services.AddSingleton<ServiceResolver>();
        services.AddSingleton<UdpMessageReceiver>();

        Services = services.BuildServiceProvider();
    }

    /// <summary>
    /// Hashes the UTF-8 bytes of text, so equal strings always give the same 32-byte digest.
    /// </summary>
    public static byte[] ComputeSha256(string text)
    {
        using (var sha = SHA256.Create())
        {
            return sha.ComputeHash(Encoding.UTF8.GetBytes(text));
        }
    }

    /// <summary>
    /// Formats each byte as two uppercase hex digits, so the 32-byte digest becomes a 64-character
    /// string; a byte of 10 becomes 0A.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string ComputeHashHex(string text)
    {
        StringBuilder stringBuilder = new StringBuilder();
        byte[] array = ComputeSha256(text);
        for (int i = 0; i < array.Length; i++)
        {
            stringBuilder.Append(array[i].ToString("X2"));
        }

        return stringBuilder.ToString();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [STAThread]
    private static void Main()
    {
        // Every later path is resolved against the folder that holds the executable.
        ArchiveBuilder.RootPath = Path.GetDirectoryName(Application.ExecutablePath);
        string[] args = Environment.GetCommandLineArgs().Skip(1).ToArray();
        // A relaunch passes restart, the old process id and one more argument; with exactly these
        // three arguments the new process waits for the old one to end.
        if (args.Length == 3 && string.Equals(args[0], "restart", StringComparison.OrdinalIgnoreCase))
        {
            var Pid = Convert.ToInt32(args[1]);
            bool exited = false;
            // Makes up to 101 checks 200 ms apart, about 20 seconds in all. GetProcessById throws
            // once no process has that id, and that ends the wait.
            for (int i = 0; i <= 100; i++)
            {
                try
                {
                    Process.GetProcessById(Pid);
                }
                catch (Exception)
                {
                    exited = true;
                    break;
                }
                Thread.Sleep(200);
            }

            if (!exited)
            {
                MessageBox.Show(AppName + " is still running. Please close " + AppName + " and try again." + Environment.NewLine + Environment.NewLine,
                    "Restart failed", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
        }

        // Startup stops before any file is touched when the folder check fails.
        if (!LicenseValidator.IsValid(ArchiveBuilder.RootPath))
        {
            MessageBox.Show(AppName + " could not validate its folder. Please reinstall " + AppName + ".",
                "Startup Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return;
        }

        // Uppercase hex SHA-256 of the install path, so copies in different folders get different
        // mutex names.
        string name = ComputeHashHex(ArchiveBuilder.RootPath);
        string[] obsoleteFiles = new string[]
        {
            "ObsoleteFile01", "ObsoleteFile02", "ObsoleteFile03", "ObsoleteFile04", "ObsoleteFile05",
            "ObsoleteFile06", "ObsoleteFile07", "ObsoleteFile08", "ObsoleteFile09", "ObsoleteFile10",
            "ObsoleteFile11", "ObsoleteFile12", "ObsoleteFile13", "ObsoleteFile14", "ObsoleteFile15",
            "ObsoleteFile16", "ObsoleteFile17", "ObsoleteFile18", "ObsoleteFile19", "ObsoleteFile20",
            "ObsoleteFile21"
        };
        // Deletion happens before the single-instance check, so a second launch also removes these
        // files while the first copy is running.
        foreach (string file in obsoleteFiles)
        {
            if (File.Exists(Path.Combine(ArchiveBuilder.RootPath, file)))
            {
                File.Delete(Path.Combine(ArchiveBuilder.RootPath, file));
            }
        }

        // The Global prefix puts the name in the machine-wide namespace shared by all sessions.
        // The using block keeps the mutex handle open for the whole run of the app.
        using (var mutex = new Mutex(false, "Global\\" + MutexId + "_" + name))
        {
            // A zero timeout tests ownership without waiting; false means another process holds
            // this name.
            if (!mutex.WaitOne(0, false))
            {
                MessageBox.Show("An instance of " + AppName + " is already running.", AppName + " - Already Running",
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            RunApplicationWindow();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void RunApplicationWindow()
    {
        // ProductVersion must be a strict semantic version such as 1.2.3, or Parse throws; this
        // runs before the exception handlers below are attached.
        AppVersion = Semver.SemVersion.Parse(Application.ProductVersion, SemVersionStyles.Strict);
        HostPlatform = Logger2.GetCurrentPlatform();
        ArchiveBuilder.Initialize();

        // Visual styles, text rendering and the exception mode must be set before the first window
        // is created.
        Application.EnableVisualStyles(); //DPI
        Application.SetCompatibleTextRenderingDefault(false);

        Application.ThreadException += MainThreadException;
        // CatchException sends exceptions on the UI thread to MainThreadException instead of the
        // AppDomain handler.
        Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
        AppDomain.CurrentDomain.UnhandledException += MainUnhandledException;

        ArchiveBuilder.CreateBackupArchive();
        // Each switch is built at Information and then lowered to Debug, so Debug messages during
        // startup are kept until the instance settings set the real level.
        ConsoleLevelSwitch = new LoggingLevelSwitch(LogEventLevel.Information);
        ConsoleLevelSwitch.MinimumLevel = LogEventLevel.Debug;
        FileLevelSwitch = new LoggingLevelSwitch(LogEventLevel.Information);
        FileLevelSwitch.MinimumLevel = LogEventLevel.Debug;

        // The sink accepts Verbose, so the two switches alone decide what is written. Daily
        // rolling puts the date into the file name, each file is capped at 1073741824 bytes (1
        // GiB), and a null retained count keeps every old file.
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.ControlledBy(ConsoleLevelSwitch)
            .MinimumLevel.Override("Microsoft", FileLevelSwitch)
            .MinimumLevel.Override("Microsoft.Extensions.DependencyInjection", FileLevelSwitch)
            .MinimumLevel.Override("System", FileLevelSwitch)
            .WriteTo.File(Path.Combine(ArchiveBuilder.DataPath, "Log/LOG_.txt"), LogEventLevel.Verbose,
                "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz}|{SourceContext}|{Level:w}|{Message:lj}{NewLine}{Exception}",
                fileSizeLimitBytes: 1073741824, rollingInterval: RollingInterval.Day, retainedFileCountLimit: null)
            .CreateLogger().ForContext("Application", AppName ?? "");

        // A null result and a thrown exception both end startup before the services are built;
        // Main's using block still releases the mutex.
        AppSettings Instance = null;
        try
        {
            Instance = AppSettings.Load();
            if (Instance == null)
            {
                Log.Error("Cant find the selected bot instance! Make sure you have one in bot instance? Please run the Setup again!");
                MessageBox.Show("Somehow, Your selected bot instance can not be found!" + Environment.NewLine +
                                "Make sure you have configured your bot instance?" + Environment.NewLine +
                                "Please run the Setup Window again!",
                    AppName + " - Error", MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
                return;
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to get Instance!");
            MessageBox.Show("Somehow, Failed to get the bot instance settings.." + Environment.NewLine +
                            "Please run the Setup Window again!",
                AppName + " - Error", MessageBoxButtons.OK,
                MessageBoxIcon.Exclamation);
            return;
        }

        // Per-monitor awareness is requested only on major version 6 and up, and before the main
        // form exists.
        if (Environment.OSVersion.Version.Major >= 6)
        {
            SetProcessDpiAwareness((int)DpiAwareness.PerMonitorAware);
        }

        Log.Information(string.Format("{0} - Version: {1}", AppName, AppVersion));
        Log.Information("Root Path: " + ArchiveBuilder.RootPath);
        Log.Information("Log Level: " + ConsoleLevelSwitch.MinimumLevel.ToString());
        Log.Information(string.Format("BotInstance Id: {0}", Instance.InstanceId));
        Log.Information("BotInstance: " + Instance.InstanceName);
        Log.Information(string.Format("Platform: {0}", HostPlatform));
        try
        {
            // Leftover SpeakerUpdater folders are deleted recursively. The first failure is logged
            // and skips the remaining folders, but startup goes on.
            foreach (var item in Directory.GetDirectories(ArchiveBuilder.RootPath, "SpeakerUpdater*"))
            {
                Log.Information("Clean Update Cache: " + item);
                Directory.Delete(item, true);
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to clear SpeakerUpdater cache");
        }

        SetupDependancy(Instance);
        // Verbose is capped at Debug for Microsoft and System sources. For example, Verbose gives
        // Verbose for other events and Debug for those sources, while Information gives
        // Information for both.
        ConsoleLevelSwitch.MinimumLevel = Instance.LogLevel;
        FileLevelSwitch.MinimumLevel = Instance.LogLevel == LogEventLevel.Verbose
            ? LogEventLevel.Debug
            : Instance.LogLevel;
        try
        {
            // Application.Run blocks until the main form closes; the finally block then runs the
            // shutdown even if the form threw.
            MainForm = Services.GetService<MainForm2>();
            Application.Run(MainForm);
        }
        catch (Exception e)
        {
            Log.Fatal(e, "Testing CreateWindow Got Error");
        }
        finally
        {
            CloseRemoteControlConnection();
        }
    }

    /// <summary>
    /// Runs in two phases: first the stores save or dispose in parallel, then the services stop,
    /// reset or disconnect in parallel. If a task in the first phase throws, WaitAll rethrows it as
    /// an AggregateException once all tasks finish, and the second phase does not run.
    /// </summary>
    private static void CloseRemoteControlConnection()
    {
        List<Task> tasks = new List<Task>
        {
            Task.Run(() => { Services.GetService<ViewerStore>().SaveViewers(); }),
            Task.Run(() => { Services.GetService<AppSettings>().Save(); }),
            Task.Run(() => { Services.GetService<ProfileStore>().Save(); }),
            Task.Run(() => { Services.GetService<TokenStore>().Dispose(); }),
            Task.Run(() => { Services.GetService<VoiceStore>().Dispose(); }),
            Task.Run(() => { Services.GetService<ConfigStore>().Save(); }),
            Task.Run(() => { Services.GetService<ResourceHandle>().Dispose(); })
        };
        Task.WaitAll(tasks.ToArray());
        tasks.Clear();
        tasks.Add(Task.Run(() =>
        {
            SpeechService speech = Services.GetService<SpeechService>();
            if (speech.IsSpeaking)
            {
                speech.Stop();
                speech.Reset();
            }
            speech.InitializeAsync();
        }));
        // Task.Run unwraps the async lambda, so the WaitAll below waits until ReconnectAsync and
        // Reload have both finished.
        tasks.Add(Task.Run(async () =>
        {
            PageLoader loader = Services.GetService<PageLoader>();
            await loader.ReconnectAsync(true);
            loader.Reload();
        }));
        tasks.Add(Task.Run(() => { Services.GetService<RemoteControlServer>().Stop(); }));
        tasks.Add(Task.Run(() => { Services.GetService<DonationAlertListener>().Connect(true); }));
        tasks.Add(Task.Run(() => { Services.GetService<BotSocketClient>().Disconnect(true); }));
        Task.WaitAll(tasks.ToArray());
    }

    /// <summary>
    /// Logs the exception, shows the user the log folder, runs the same shutdown as a normal close
    /// and exits. ExceptionObject is logged as null when it is not an Exception.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void MainUnhandledException(object b, UnhandledExceptionEventArgs x)
    {
        Log.Fatal(x.ExceptionObject as Exception, "Application Threw a Exception Outside the Main Window!");
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.AppendLine("An unexpected error occurred and the application has to close.");
        stringBuilder.AppendLine();
        stringBuilder.AppendLine("This can be caused by a damaged installation or a faulty setting.");
        stringBuilder.AppendLine();
        stringBuilder.AppendLine("Please report this error together with the log file.");
        stringBuilder.AppendLine();
        stringBuilder.AppendLine("Log folder: " + ArchiveBuilder.DataPath);
        MessageBox.Show(stringBuilder.ToString(), "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        CloseRemoteControlConnection();
        Application.Exit();
    }

    /// <summary>
    /// Handles exceptions raised on the UI thread, which CatchException mode routes here; it gives
    /// the same report and shutdown as the AppDomain handler.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void MainThreadException(object sender, ThreadExceptionEventArgs e)
    {
        Log.Fatal(e.Exception, "Application Threw a Exception Outside a Window!");
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.AppendLine("An unexpected error occurred in a window and the application has to close.");
        stringBuilder.AppendLine();
        stringBuilder.AppendLine("This can be caused by a damaged installation or a faulty setting.");
        stringBuilder.AppendLine();
        stringBuilder.AppendLine("Please report this error together with the log file.");
        stringBuilder.AppendLine();
        stringBuilder.AppendLine("Log folder: " + ArchiveBuilder.DataPath);
        MessageBox.Show(stringBuilder.ToString(), "Unhandled Exception", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        CloseRemoteControlConnection();
        Application.Exit();
    }
}
