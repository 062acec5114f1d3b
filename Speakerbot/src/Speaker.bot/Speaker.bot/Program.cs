/*
 * Starts the application either with a window or, when run with --headless, as a background
 * process, and keeps it running until shutdown. A --dotnet8 launch does something different: it
 * only connects over IPC to the headless instance started from the same folder, signals it and
 * exits. Any other launch sets up error reporting and waits for an old process after an update. It
 * then allows one instance per install folder, using a named mutex plus a lock on a temp file,
 * configures logging, loads settings and builds the service container through SetupServices. The
 * static Services provider is shared by ResolveService and HandleApplicationClosing, so
 * SetupServices must run before either one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using Semver;
using Sentry;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Exception = System.Exception;

internal static class Program {
    /// <summary>
    /// Upper-cased assembly name. Joined with the hash of the install folder, it names the mutex,
    /// the lock file and the IPC channel, so copies installed in different folders do not block
    /// each other.
    /// </summary>
    private static string AppGuid;

    public static SemVersion CurrentVersion;
    public static OsPlatform OsPlatform;

    public static Form MainWindow;

    /// <summary>
    /// Set from the --headless argument. It decides whether message boxes are shown, which services
    /// SetupServices registers, and whether Main runs PageCache or the main form.
    /// </summary>
    public static bool HeadlessStart;

    public static bool IsSilent;

    private static IpcServerChannel _serverChannel;

    /// <summary>
    /// Maps a file name, relative to the base directory, to the expected Base64 SHA-256 of its
    /// contents. Main compares these with ComputeFileHash, and a mismatch only logs a warning.
    /// </summary>
    private static readonly Dictionary<string, string> FileHashes;

    /// <summary>
    /// Sets the default minimum level for all events written by the logger configured in Main.
    /// </summary>
    public static LoggingLevelSwitch ConsoleLevelSwitch;

    /// <summary>
    /// Overrides the minimum level for events from the IrcDotNet, TwitchLib and StreamLabs sources.
    /// </summary>
    public static LoggingLevelSwitch FileLevelSwitch;

    /// <summary>
    /// Created already owned in Main and held for the life of the process. The error handlers close
    /// it before exiting.
    /// </summary>
    private static Mutex InstanceMutex;

    /// <summary>
    /// Kept in a static field so the byte-range lock taken in LockInstance lasts as long as the
    /// process.
    /// </summary>
    private static FileStream InstanceLock;

    /// <summary>
    /// Name under which the headless instance publishes RemoteLogger; RemoteActivation appends it
    /// to the channel URI.
    /// </summary>
    const string BackendServiceName = "SpeakerBotHeadlessService";

    /// <summary>
    /// https://stackoverflow.com/questions/32164122/dpi-sensitive-c-sharp-desktop-application
    /// </summary>
    [DllImport("Shcore.dll", EntryPoint = "SetProcessDpiAwareness")]
    private static extern int SetProcessDpiAwareness(int PROCESS_DPI_AWARENESS);

    public static string AssemblyNameText => Assembly.GetExecutingAssembly().GetName().Name;

    /// <summary>
    /// Falls back to "0.0.0" until Main has parsed CurrentVersion.
    /// </summary>
    public static string InformationalVersion {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => CurrentVersion?.ToString() ?? "0.0.0";
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static Program() {
        AppGuid = AssemblyNameText.ToUpper();
        HeadlessStart = false;
        IsSilent = false;
        FileHashes = new Dictionary<string, string> { { "Speaker.dll", "FILE_HASH" } };
    }

    public static IServiceProvider Services { get; set; }

    /// <summary>
    /// Services is assigned only inside SetupServices, so this must not be called before that has
    /// run.
    /// </summary>
    public static T ResolveService<T>() {
        return Services.GetService<T>();
    }

    /// <summary>
    /// Objects created here, such as the started dispatcher, the loaded presets, the viewer
    /// registry and the usage tracker, are registered as ready instances. Types registered by type
    /// alone are built by the provider on first resolve, with their dependencies injected. Every
    /// service that HandleApplicationClosing resolves is registered in both the headless and the
    /// windowed branch.
    /// </summary>
    internal static ServiceCollection SetupServices(TtsSettings settings) {
        var services = new ServiceCollection();

        var voiceStore = TokenStore2.Open();
        var dispatcher = new EventDispatcher();
        dispatcher.Start();

        services.AddSingleton(dispatcher);
        services.AddSingleton(settings);
        services.AddSingleton(voiceStore);

        var presets = new SpeakerPersistence();
        presets.Load();
        services.AddSingleton(presets);

        // Needs both the settings and the presets, so the presets must be loaded before this line.
        var viewerCache = new ViewerRegistry(settings, presets);
        viewerCache.LoadFromLocalDatabase();
        services.AddSingleton(viewerCache);

        var repository = new VoiceHistory();
        services.AddSingleton(repository);

        var channels = new ChannelDatabase();
        services.AddSingleton(channels);
        services.AddSingleton(new RewardRedemptionStore());

        var config = new UsageTracker();
        config.Load();
        services.AddSingleton(config);

        services.AddSingleton<SpeechEngine>();
        services.AddSingleton<SpeechService>();
        services.AddSingleton<UdpDiscoveryListener>();
        services.AddSingleton<PageLoader>();
        services.AddSingleton<EventBridge>();
        services.AddSingleton<DonationSpeechClient>();
        services.AddSingleton<StreamerBotClient>();
        services.AddSingleton<BotWebSocketHost>();

        LazyServiceExtensions.AddLazyTransient<UpdateForm>(services);

        // Headless mode registers only PageCache. Windowed mode registers the device notifier,
        // ServiceLocator, the two lazy forms and MainForm.
        if (HeadlessStart)
            services.AddSingleton<PageCache>();
        else {
            var devices = new DeviceNotifier();
            devices.RefreshDevices();
            services.AddSingleton(devices);
            services.AddSingleton<ServiceLocator>();
            LazyServiceExtensions.AddLazyTransient<ProfileEditorForm>(services);
            LazyServiceExtensions.AddLazyTransient<DeviceSelectionForm>(services);
            services.AddSingleton<MainForm>();
        }

        // Services is built from the registrations made so far. Anything added later to the
        // returned collection does not reach Services.
        Services = services.BuildServiceProvider();
        return services;
    }

    /// <summary>
    /// Hashes the UTF-8 bytes of the string, always giving 32 bytes.
    /// </summary>
    public static byte[] ComputeSha256(string input) {
        using var algorithm = SHA256.Create();
        return algorithm.ComputeHash(Encoding.UTF8.GetBytes(input));
    }

    /// <summary>
    /// Hashes the input first and then writes each of the 32 bytes as two lowercase hex digits, 64
    /// characters in all; for example, byte 0x0A becomes "0a". The same folder path therefore
    /// always gives the same name suffix.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string ToHex(string input) {
        var result = new StringBuilder();
        var bytes = ComputeSha256(input);

        for (var i = 0; i < bytes.Length; i++) {
            var b = bytes[i];
            result.Append(b.ToString("x2"));
        }

        return result.ToString();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string VersionString() {
        var running = CurrentVersion;
        if (!running.IsPrerelease) return "release";
        var releases = running.PrereleaseIdentifiers;
        return releases[0].Value.ToLowerInvariant();
    }

    /// <summary>
    /// The order matters. The install folder and its hash come first, because the IPC, mutex and
    /// lock names depend on them, and logging and settings must be ready before the services are
    /// built.
    /// </summary>
    [STAThread]
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void Main() {
        string releaseVersion = null;
        FileArchiver.BaseDirectory = Path.GetDirectoryName(Application.ExecutablePath);
        var hash = ToHex(FileArchiver.BaseDirectory);
        var args = Environment.GetCommandLineArgs().Skip(1).ToArray();

        // Matched case-insensitively at any position among the arguments.
        HeadlessStart = args.Any(e => e.Equals("--headless", StringComparison.OrdinalIgnoreCase));

        // Returns before version parsing, error reporting and the instance lock. The channel name
        // matches the one StartIpcServer uses, so only a headless instance from the same folder is
        // reached.
        if (args.Any(e => e.Equals("--dotnet8", StringComparison.OrdinalIgnoreCase))) {
            RemoteActivation("ipc-" + AppGuid + "-" + hash);
            return;
        }

        // Strict parsing with a maximum length of 1024. A malformed product version throws here,
        // before any exception handler is installed.
        CurrentVersion = SemVersion.Parse(Application.ProductVersion, SemVersionStyles.Strict, 1024);
        releaseVersion = VersionString();

        // The error-reporting client stays active until the end of this block, which includes
        // shutdown.
        using (SentrySdk.Init(options => {
                   options.Dsn = "https://examplePublicKey@sentry.example/0";
                   options.Release = string.Format("{0}@{1}", AssemblyNameText, CurrentVersion);
                   options.IsGlobalModeEnabled = true;
                   options.AttachStacktrace = true;
                   options.Environment = releaseVersion;
                   options.TracesSampleRate = 0.5;
               })) {
            TtsSettings runtime = null;

            SentrySdk.ConfigureScope(scope => scope.SetTag("mode", HeadlessStart ? "headless" : IsSilent ? "silent" : "normal"));
            EnvironmentHelper.Initialize();

            // Expects exactly "--updated <pid> <third>". It polls the old process every 200 ms,
            // and any failure to find it counts as exited. After 101 sleeps, about 20.2 seconds,
            // it gives up and aborts the start.
            if (args.Length == 3 && string.Equals(args[0], "--updated", StringComparison.OrdinalIgnoreCase)) {
                var processId = Convert.ToInt32(args[1]);
                var count = 0;
                while (true) {
                    try {
                        if (Process.GetProcessById(processId).HasExited)
                            break;
                    }
                    catch (Exception) {
                        break;
                    }

                    Thread.Sleep(200);
                    count++;
                    if (count > 100) {
                        MessageBox.Show(string.Concat(AssemblyNameText, " could not finish the update because the previous ", AssemblyNameText, " process is still running.", Environment.NewLine, Environment.NewLine),
                            "Update", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
            }

            // The folder check runs only on the first run.
            if (EnvironmentHelper.IsFirstRun() && !PathChecker.IsValid(FileArchiver.BaseDirectory)) {
                MessageBox.Show(AssemblyNameText + " cannot run from this folder. Move " + AssemblyNameText + " to another folder.",
                    "Invalid location", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            var obsoleteFiles = new[] {
                "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", ""
            };
            foreach (var file in obsoleteFiles) {
                var path = Path.Combine(FileArchiver.BaseDirectory, file);
                if (File.Exists(path))
                    File.Delete(path);
            }

            // createdNew is false if another process already owns this name. The non-short-circuit
            // &= still calls LockInstance, and both checks must succeed.
            InstanceMutex = new Mutex(true, "Local\\" + AppGuid + "-" + hash, out var createdNew);
            createdNew &= LockInstance(AppGuid + "-" + hash);
            if (!createdNew) {
                if (!HeadlessStart)
                    MessageBox.Show("Another instance of " + AssemblyNameText + " is already running.", "Already running", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                InstanceMutex.Close();
                return;
            }

            // Started only after the single-instance check, so only one process registers this
            // channel name.
            if (HeadlessStart)
                StartIpcServer("ipc-" + AppGuid + "-" + hash);

            // Finished once the services are built and the old runtimes are removed, so it
            // measures startup.
            var transaction = SentrySdk.StartTransaction("startup", "launch");
            OsPlatform = EnvironmentHelper.GetOsPlatform();
            FileArchiver.MoveMatchingFiles();

            if (!HeadlessStart) {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
            }

            // CatchException sends exceptions from the UI thread to Application_ThreadException
            // instead of the domain handler. WinForms requires this mode to be set before any
            // window is created.
            Application.ThreadException += Application_ThreadException;
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            FileArchiver.CreateZipArchive();

            // The Information argument is replaced at once: Verbose for prerelease builds, Debug
            // otherwise. Both switches are set again from the settings after they load.
            var commandSwitch = new LoggingLevelSwitch(LogEventLevel.Information);
            commandSwitch.MinimumLevel = CurrentVersion.IsPrerelease ? LogEventLevel.Verbose : LogEventLevel.Debug;
            ConsoleLevelSwitch = commandSwitch;

            var eventSwitch = new LoggingLevelSwitch(LogEventLevel.Information);
            eventSwitch.MinimumLevel = LogEventLevel.Debug;
            FileLevelSwitch = eventSwitch;

            // All events go to a single file sink, which starts a new dated file each day and
            // keeps every old file. Because it does not roll on size, writing to a day's file
            // stops once that file reaches 1 GiB.
            LoggerConfiguration logConfig = new LoggerConfiguration()
                                           .MinimumLevel.ControlledBy(ConsoleLevelSwitch)
                                           .MinimumLevel.Override("IrcDotNet", FileLevelSwitch)
                                           .MinimumLevel.Override("TwitchLib", FileLevelSwitch)
                                           .MinimumLevel.Override("StreamLabs", FileLevelSwitch)
                                           .WriteTo.File(
                                                Path.Combine(FileArchiver.SourceDirectory, "bot-.log"),
                                                LogEventLevel.Verbose,
                                                outputTemplate:
                                                "[{Timestamp:yyyy/MM/dd HH:mm:ss zzz} {Level:u3} {ThreadId, 2}] {Message:lj}{NewLine}{Exception}",
                                                fileSizeLimitBytes: 1024L * 1024 * 1024,
                                                rollingInterval: RollingInterval.Day,
                                                retainedFileCountLimit: null
                                            );

            // Every event carries a Component property with the assembly name.
            Log.Logger = logConfig.CreateLogger().ForContext("Component", AssemblyNameText ?? "");

            // A null result and an exception both stop the start. The mutex and the file lock are
            // then held until the process exits.
            try {
                runtime = TtsSettings.Load();
                if (runtime == null) {
                    Log.Error("Settings could not be loaded");
                    if (!HeadlessStart)
                        MessageBox.Show("The settings could not be loaded.", AssemblyNameText + " - Settings", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    return;
                }
            }
            catch (Exception exception) {
                Log.Error(exception, "Settings could not be read");
                if (!HeadlessStart)
                    MessageBox.Show("The settings file could not be read.", AssemblyNameText + " - Settings", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                return;
            }

            // Tags error reports with the instance id from the settings.
            SentrySdk.ConfigureScope(scope => {
                scope.Contexts["instance"] = new SerializedValue<Guid>(runtime.InstanceId);
                scope.SetTag("instance", runtime.InstanceId.ToString());
            });

            if (CurrentVersion.IsPrerelease)
                runtime.LogLevel = LogEventLevel.Verbose;

            ConsoleLevelSwitch.MinimumLevel = runtime.LogLevel;
            // Third-party sources never go below Debug. Verbose becomes Debug, while any other
            // level, such as Warning, is used as it is.
            FileLevelSwitch.MinimumLevel = runtime.LogLevel == LogEventLevel.Verbose ? LogEventLevel.Debug : runtime.LogLevel;

            Log.Information(string.Format("Starting {0} {1}", AssemblyNameText, CurrentVersion));
            Log.Information("Root directory: " + FileArchiver.BaseDirectory);
            Log.Information("Arguments: " + string.Join(" ", Environment.GetCommandLineArgs().Skip(1)));
            Log.Information("Mode: " + (HeadlessStart ? "headless" : IsSilent ? "silent" : "normal"));
            Log.Information(string.Format("Console log level: {0}", ConsoleLevelSwitch.MinimumLevel));
            Log.Information(string.Format("Instance id: {0}", runtime.InstanceId));
            Log.Information("Instance name: " + runtime.InstanceName);
            Log.Information(string.Format("Platform: {0}", OsPlatform));

            // Only for windowed mode on OS major version 6 or later. A missing Shcore.dll or entry
            // point is logged and startup continues; the returned value is not checked.
            if (!HeadlessStart && Environment.OSVersion.Version.Major >= 6) {
                try {
                    SetProcessDpiAwareness((int)DpiAwareness.PerMonitorAware);
                }
                catch (DllNotFoundException) {
                    Log.Error("Could not set DPI awareness");
                }
                catch (EntryPointNotFoundException) {
                    Log.Error("Could not set DPI awareness");
                }
            }

            // A missing file hashes to null, which never equals an expected value, so it is
            // reported as modified as well.
            foreach (KeyValuePair<string, string> file in FileHashes) {
                if (!string.Equals(ComputeFileHash(Path.Combine(FileArchiver.BaseDirectory, file.Key)), file.Value))
                    Log.Warning("File " + file.Key + " has been modified");
            }

            var programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            var programFiles64 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            // The trailing backslash makes this a folder-prefix test, so "C:\Program Files\" does
            // not match a path under "C:\Program Files (x86)".
            if (FileArchiver.BaseDirectory.IndexOf(programFiles64 + "\\") == 0 || FileArchiver.BaseDirectory.IndexOf(programFiles + "\\") == 0) {
                Log.Warning("Move to either the user profile folder or any non-OS drives for this to work correctly.");
            }

            // Must come before ResolveService and HandleApplicationClosing, because both read
            // Services.
            SetupServices(runtime);

            try {
                // Removes every runtimes-* subfolder of the base directory. A failure is logged
                // and startup continues.
                string[] directories = Directory.GetDirectories(FileArchiver.BaseDirectory, "runtimes-*");

                foreach (string directory in directories) {
                    Log.Information($"Deleting {directory}");
                    Directory.Delete(directory, true);
                }
            }
            catch (Exception exception) {
                Log.Error(exception, "Could not delete outdated runtimes");
            }

            transaction.Finish();

            // Blocks the main thread until PageCache finishes. It then shuts down and unregisters
            // the IPC channel that StartIpcServer opened.
            if (HeadlessStart) {
                ResolveService<PageCache>().StartAsync().GetAwaiter().GetResult();
                HandleApplicationClosing();
                CloseChannel(_serverChannel);
                return;
            }

            // Application.Run blocks until the main form closes, and the finally block runs
            // shutdown even if Run throws.
            try {
                MainWindow = ResolveService<MainForm>();
                Application.Run(MainWindow);
            }
            catch (Exception exception) {
                Log.Fatal(exception, "Main window failed");
            }
            finally {
                HandleApplicationClosing();
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void HandleApplicationClosing() {
        Log.Information("Application closing");
        var events = new List<Task>();

        events.Add(Task.Run(() => Services.GetService<EventDispatcher>().Stop()));
        Task.WaitAll(events.ToArray());

        events.Clear();
        events.Add(Task.Run(() => Services.GetService<ViewerRegistry>().SaveState()));
        events.Add(Task.Run(() => Services.GetService<TtsSettings>().Save()));
        events.Add(Task.Run(() => Services.GetService<SpeakerPersistence>().Save()));
        events.Add(Task.Run(() => Services.GetService<TokenStore2>().Dispose()));
        events.Add(Task.Run(() => Services.GetService<VoiceHistory>().Dispose()));
        events.Add(Task.Run(() => Services.GetService<UsageTracker>().CloseDatabase()));
        events.Add(Task.Run(() => Services.GetService<ChannelDatabase>().Dispose()));
        events.Add(Task.Run(() => Services.GetService<RewardRedemptionStore>().Dispose()));
        Task.WaitAll(events.ToArray());

        events.Clear();
        // Pauses and clears the queue only while speaking; Shutdown is always called.
        events.Add(Task.Run(() => {
            var speech = Services.GetService<SpeechService>();
            if (speech.IsSpeaking) {
                speech.Pause();
                speech.ClearQueue();
            }

            speech.Shutdown();
        }));
        // Task.Run unwraps the async lambda, so WaitAll waits until both DisconnectAsync and
        // Shutdown have finished.
        events.Add(Task.Run(async () => {
            var handler = Services.GetService<PageLoader>();
            await handler.DisconnectAsync(true);
            handler.Shutdown();
        }));
        events.Add(Task.Run(() => Services.GetService<UdpDiscoveryListener>().Stop()));
        events.Add(Task.Run(() => Services.GetService<BotWebSocketHost>().Shutdown()));
        events.Add(Task.Run(() => Services.GetService<EventBridge>().Disconnect(true)));
        events.Add(Task.Run(() => Services.GetService<DonationSpeechClient>().Disconnect(true)));

        try {
            Task.WaitAll(events.ToArray());
        }
        catch (AggregateException e) {
            // Flatten merges nested aggregates so every inner exception is logged.
            Log.Warning(e.Flatten(), "Error during pool");
        }

        SentrySdk.AddBreadcrumb(AppGuid + " application closed", AssemblyNameText, null, null, BreadcrumbLevel.Info);

        Log.Information(AssemblyNameText + " application closed");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
        Log.Fatal(e.ExceptionObject as Exception, "Globally unhandled exception");

        if (!HeadlessStart) {
            var message = new StringBuilder();
            message.AppendLine("An unexpected error occurred.");
            message.AppendLine();
            message.AppendLine("The application has to close.");
            message.AppendLine();
            message.AppendLine("Please report this error together with the log files.");
            message.AppendLine();
            message.AppendLine("Log folder: " + FileArchiver.SourceDirectory);
            MessageBox.Show(message.ToString(), "Unhandled exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        HandleApplicationClosing();
        InstanceMutex.Close();
        Environment.Exit(-1);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e) {
        Log.Fatal(e.Exception, "Globally thread exception");

        if (!HeadlessStart) {
            var message = new StringBuilder();
            message.AppendLine("An unexpected error occurred.");
            message.AppendLine();
            message.AppendLine("A thread failed and the application has to close.");
            message.AppendLine();
            message.AppendLine("Please report this error together with the log files.");
            message.AppendLine();
            message.AppendLine("Log folder: " + FileArchiver.SourceDirectory);
            MessageBox.Show(message.ToString(), "Thread exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        HandleApplicationClosing();
        InstanceMutex.Close();
        Environment.Exit(-1);
    }

    // Under Mono a named mutex is seen by its own process only; a lock on a file of the same name is seen by every process.
    private static bool LockInstance(string name) {
        // FileShare.ReadWrite lets a second process open the file, so the conflict shows up when
        // it tries to lock byte 0 and gets an IOException, which returns false. The lock file
        // stays in the temp folder after exit.
        try {
            InstanceLock = new FileStream(Path.Combine(Path.GetTempPath(), name + ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            InstanceLock.Lock(0, 1);
            return true;
        }
        catch (IOException) {
            return false;
        }
    }

    /// <summary>
    /// Returns null for a missing file, otherwise the Base64 SHA-256 of its contents (44
    /// characters). This is the same format as the values in FileHashes.
    /// </summary>
    private static string ComputeFileHash(string path) {
        if (!File.Exists(path)) return null;
        using var algorithm = SHA256.Create();
        using var stream = File.OpenRead(path);
        return Convert.ToBase64String(algorithm.ComputeHash(stream));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static void RemoteActivation(string channelName) {
        var channel = new IpcClientChannel();
        // Secured where the channel is a Windows named pipe; under Mono elsewhere it is a Unix socket, which it cannot secure.
        ChannelServices.RegisterChannel(channel, EnvironmentHelper.GetOsPlatform() == OsPlatform.Windows);

        string URI = "ipc://" + channelName + "/" + BackendServiceName;
        var serverObject = (RemoteLogger)RemotingServices.Connect(typeof(RemoteLogger), URI);
        if (serverObject != null) {
            serverObject.RunLoop();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void StartIpcServer(string channelName) {
        var provider = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Low };
        var properties = new Dictionary<string, string> {
            ["name"] = channelName,
            ["portName"] = channelName,
            ["secure"] = "true"
        };

        _serverChannel = new IpcServerChannel(properties, provider);
        ChannelServices.RegisterChannel(_serverChannel, EnvironmentHelper.GetOsPlatform() == OsPlatform.Windows);
        RemotingServices.Marshal(new RemoteLogger(), BackendServiceName);
    }

    private static void CloseChannel(IpcServerChannel channel) {
        ChannelServices.UnregisterChannel(channel);
    }

    /// <summary>
    /// The object the --dotnet8 process calls through its proxy. RunLoop logs the arrival and then
    /// calls PageCache.CancelShutdown.
    /// </summary>
    private class RemoteLogger : MarshalByRefObject {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RunLoop() {
            LogInfo("<arrived>");
            PageCache.CancelShutdown();
        }

        public override object InitializeLifetimeService() {
            // NB: Returning null tells the remoting engine not to remote the lease with the client (or server)
            return null;
        }

        internal static void LogInfo(string message) {
            Log.Information(message);
        }
    }

    /// <summary>
    /// Cast to int and passed to SetProcessDpiAwareness; Main uses only PerMonitorAware (2).
    /// </summary>
    private enum DpiAwareness {
        None = 0,
        SystemAware = 1,
        PerMonitorAware = 2,
    }
}
