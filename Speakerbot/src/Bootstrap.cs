/*
 * Starts the desktop application. Main may first wait for a process whose id is given on the
 * command line to exit. It stops if RuntimeChecks.IsDebuggerAttached returns false, then deletes a
 * fixed list of files and takes a named mutex built from a SHA-256 hash of the install directory,
 * so only one instance runs per directory. While holding that mutex it parses the product version,
 * installs UI and AppDomain exception handlers, builds a Serilog logger driven by two level
 * switches, loads TtsSettings, builds the container in ConfigureServices and runs the main form
 * resolved from it. When the form closes, or either exception handler fires, ShutdownServices
 * resolves the registered services from the static Services provider and saves, disposes or stops
 * them in two parallel phases. The short internal methods at the end each forward to one
 * framework, library or helper call, or join strings.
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
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Sinks.File;

internal static class Bootstrap
{
  /// <summary>
  /// Set once in Main from Application.ProductVersion using strict SemVer parsing, and null until
  /// Main reaches that step.
  /// </summary>
  public static SemVersion CurrentVersion;
  public static OsPlatform Platform;
  /// <summary>
  /// Assigned just before Application.Run, so it is still null while the container builds services
  /// and stays null if resolving the form throws.
  /// </summary>
  public static Form MainForm;
  /// <summary>
  /// Drives the logger's global minimum level. It is lowered to Debug during startup and later set
  /// to settings.LogLevel; because the logger reads the switch on every event, a change to
  /// MinimumLevel at run time takes effect at once.
  /// </summary>
  public static LoggingLevelSwitch ConsoleLevelSwitch;
  /// <summary>
  /// Drives only the three per-source overrides in the logger configuration, not the file sink,
  /// which gets no switch. It is Debug during startup, then settings.LogLevel with Verbose lowered
  /// to Debug.
  /// </summary>
  public static LoggingLevelSwitch FileLevelSwitch;

  /// <summary>
  /// Middle part of the single-instance mutex name built in Main. The name also includes the
  /// install-directory hash, so instances started from different directories do not block each
  /// other.
  /// </summary>
  private static string MutexKey = Module.q<string>(1878310221);

  /// <summary>
  /// Called only when the Windows major version is 6 or above. Its int result is ignored, and Main
  /// catches a missing DLL or entry point.
  /// </summary>
  [DllImport("Shcore.dll", EntryPoint = "SetProcessDpiAwareness")]
  private static extern int SetProcessDpiAwareness(int value);

  /// <summary>
  /// Recomputed from the executing assembly's simple name on every access. It is used in message
  /// texts, captions and as the logger's context property.
  /// </summary>
  internal static string AssemblyName => Bootstrap.GetAssemblyNameText(Bootstrap.GetAssemblyName(Bootstrap.CurrentAssembly()));

  /// <summary>
  /// Set at the end of ConfigureServices. Every shutdown helper resolves from it, so
  /// ShutdownServices depends on ConfigureServices having completed.
  /// </summary>
  public static IServiceProvider Services { get; set; }

  /// <summary>
  /// Stores that need loading are created and loaded here and registered as ready instances; the
  /// remaining types are registered by type and built by the provider on first resolve.
  /// </summary>
  private static void ConfigureServices(TtsSettings settings)
  {
    ServiceCollection services = Bootstrap.CreateServiceCollection();
    // Opened during startup rather than on first resolve, so a failure to open surfaces here,
    // outside the try that guards the main form.
    TokenStore2 tokenStore = TokenStore2.Open();
    services.AddSingleton<TtsSettings>(settings);
    services.AddSingleton<TokenStore2>(tokenStore);
    // Loaded before ViewerRegistry is built, because the registry takes this store in its
    // constructor and its Initialize runs right away.
    ViewerStore viewerStore = new ViewerStore();
    viewerStore.Load();
    services.AddSingleton<ViewerStore>(viewerStore);
    ViewerRegistry viewerRegistry = new ViewerRegistry(settings, viewerStore);
    viewerRegistry.Initialize();
    services.AddSingleton<ViewerRegistry>(viewerRegistry);
    // The provider does not dispose instances handed to AddSingleton, so ShutdownServices saves,
    // disposes or closes them explicitly.
    services.AddSingleton<VoiceHistory>(new VoiceHistory());
    services.AddSingleton<RewardRedemptionStore>(new RewardRedemptionStore());
    UsageTracker usageTracker = new UsageTracker();
    usageTracker.Load();
    services.AddSingleton<UsageTracker>(usageTracker);
    // From here on the provider constructs each type lazily, resolving constructor arguments from
    // the registrations above.
    services.AddSingleton<ConnectionPool>();
    services.AddSingleton<SpeechService>();
    services.AddSingleton<PageLoader>();
    services.AddSingleton<BotWebSocketClient>();
    services.AddSingleton<SocketBridge>();
    services.AddSingleton<IntegrationService>();
    // Transient, so each resolve of EditorForm or DeviceForm yields a new form, unlike the
    // singletons around it.
    services.AddTransient<EditorForm>();
    services.AddSingleton<ServiceLocator2>();
    services.AddSingleton<PlaybackManager>();
    services.AddSingleton<MainForm>();
    services.AddTransient<DeviceForm>();
    services.AddSingleton<ServiceLocator>();
    services.AddSingleton<UdpDiscoveryListener>();
    Bootstrap.Services = Bootstrap.BuildServices(services);
  }

  /// <summary>
  /// Hashes the UTF-8 bytes of text with SHA-256, giving 32 bytes; the using block disposes the
  /// hash object once the digest is taken. A null text makes GetBytes throw.
  /// </summary>
  public static byte[] ComputeSha256(string text)
  {
    using (HashAlgorithm hashAlgorithm = Bootstrap.CreateSha256())
      return Bootstrap.ComputeHash(hashAlgorithm, Bootstrap.GetBytes(Bootstrap.GetUtf8Encoding(), text));
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public static string ToHexString(string text)
  {
    // The same input always yields the same digest, so the result is stable for a given install
    // directory, which the mutex name in Main relies on.
    byte[] hash = Bootstrap.ComputeSha256(text);
    StringBuilder stringBuilder = Bootstrap.CreateStringBuilder();
    // Each of the 32 digest bytes is formatted with the same format string and appended in order.
    for (int index = 0; index < hash.Length; ++index)
    {
      byte num = hash[index];
      Bootstrap.AppendText(stringBuilder, num.ToString(Module.p<string>(-1106527128)));
    }
    return Bootstrap.BuilderToString((object) stringBuilder);
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  [STAThread]
  private static void Main()
  {
    // Taken from the executable's own path, so the deletions, archiving and directory clean-up
    // below act on the install folder regardless of the working directory.
    FileArchiver.BaseDirectory = Bootstrap.GetDirectoryOfPath(Bootstrap.GetExecutablePath());
    // Skip(1) drops the executable path that Environment.GetCommandLineArgs puts first.
    string[] arguments = ((IEnumerable<string>) Bootstrap.GetCommandLineArgs()).Skip<string>(1).ToArray<string>();
    // Wait mode needs exactly three arguments, with the first matching a fixed keyword
    // case-insensitively; the third is read but not used.
    if (arguments.Length == 3 && Bootstrap.IsStringEqual(arguments[0], Module.q<string>(-1712145786), StringComparison.OrdinalIgnoreCase))
    {
      // Convert.ToInt32 throws on non-numeric text, and no exception handler has been registered
      // yet at this point.
      int processId = Bootstrap.ParseInt(arguments[1]);
      _ = arguments[2];
      bool processExited = false;
      // Up to 101 checks, with a 200 ms sleep after each one where the process still exists, so
      // the wait lasts about 20.2 seconds at most before giving up.
      for (int attempt = 0; attempt <= 100; ++attempt)
      {
        try
        {
          // GetProcessById throws when no process has the id, which is how the loop detects the
          // exit. Any exception type counts as exited.
          Bootstrap.GetProcessById(processId);
        }
        catch (Exception)
        {
          processExited = true;
          break;
        }
        Bootstrap.SleepMilliseconds(200);
      }
      if (!processExited)
      {
        // The message repeats the assembly name twice around fixed text and ends with two line
        // breaks. Main then returns before any file is touched.
        Bootstrap.ShowMessage(Bootstrap.ConcatAll(new string[6]
        {
          Bootstrap.AssemblyName,
          Module.s<string>(1082235217),
          Bootstrap.AssemblyName,
          Module.t<string>(1968402353),
          Bootstrap.GetNewLine(),
          Bootstrap.GetNewLine()
        }), Module.q<string>(1687714982), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        return;
      }
    }
    // Startup goes on only when the check, given the base directory, returns true. Otherwise a
    // message is shown and Main returns before any file is deleted.
    if (!Bootstrap.IsDebuggerAttached(FileArchiver.BaseDirectory))
    {
      Bootstrap.ShowMessage(Bootstrap.JoinFour(Bootstrap.AssemblyName, Module.s<string>(-1280294635), Bootstrap.AssemblyName, Module.s<string>(716358831)), Module.t<string>(-352865866), MessageBoxButtons.OK, MessageBoxIcon.Hand);
      return;
    }
    // Hash of the install directory, used to make the mutex name specific to this directory.
    string directoryHash = Bootstrap.ToHexString(FileArchiver.BaseDirectory);
    string[] obsoleteFiles = new string[21]
    {
      Module.q<string>(1747903430),
      Module.q<string>(567288994),
      Module.t<string>(343892655),
      Module.q<string>(-587861215),
      Module.p<string>(-1006633943),
      Module.t<string>(-1861339157),
      Module.p<string>(-1610396148),
      Module.q<string>(17878822),
      Module.q<string>(1600519479),
      Module.t<string>(925154848),
      Module.p<string>(1316337023),
      Module.p<string>(-1473132426),
      Module.q<string>(-1615690289),
      Module.q<string>(-1239128295),
      Module.t<string>(809118441),
      Module.p<string>(-1618211479),
      Module.p<string>(-640028645),
      Module.r<string>(-958188883),
      Module.t<string>(693622113),
      Module.t<string>(-467282036),
      Module.r<string>(-365940204)
    };
    // Each name is looked up under the base directory only, and names absent on disk are skipped.
    // Nothing here catches a failing delete.
    for (int index = 0; index < obsoleteFiles.Length; ++index)
    {
      string fileName = obsoleteFiles[index];
      if (Bootstrap.FileExists(Bootstrap.CombinePaths(FileArchiver.BaseDirectory, fileName)))
        Bootstrap.DeleteFile(Bootstrap.CombinePaths(FileArchiver.BaseDirectory, fileName));
    }
    // Created unowned. The using block keeps the handle open until the form has closed and
    // shutdown has finished, so a second launch from the same directory during that time finds it
    // held.
    using (Mutex mutex = Bootstrap.CreateMutex(false, Bootstrap.JoinFour(Module.r<string>(2091485056), Bootstrap.MutexKey, Module.t<string>(154945583), directoryHash)))
    {
      // A zero timeout makes this a non-blocking attempt: false means another process holds the
      // same name, so this one warns and exits. If a previous holder ended without releasing the
      // mutex, WaitOne throws AbandonedMutexException instead.
      if (!Bootstrap.WaitOne((WaitHandle) mutex, 0, false))
      {
        Bootstrap.ShowMessage(Bootstrap.JoinThree(Module.q<string>(338110951), Bootstrap.AssemblyName, Module.p<string>(2019992413)), Bootstrap.JoinTwo(Bootstrap.AssemblyName, Module.r<string>(2041742875)), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        return;
      }
      // Strict style rejects strings that are not full SemVer, and 1024 caps the accepted input
      // length; a rejected string throws here.
      Bootstrap.CurrentVersion = Bootstrap.ParseVersion(Bootstrap.GetProductVersion(), SemVersionStyles.Strict, 1024);
      Bootstrap.Platform = Bootstrap.DetectPlatform();
      FileArchiver.MoveMatchingFiles();
      Bootstrap.EnableVisualStyles();
      // Must run before the first window is created, because WinForms throws if it is called
      // afterwards.
      Bootstrap.SetCompatibleTextRendering(false);
      Bootstrap.AddThreadExceptionHandler(new ThreadExceptionEventHandler(Bootstrap.OnThreadException));
      // CatchException routes UI-thread exceptions to OnThreadException. WinForms requires this
      // call before any control exists, so it comes before the form is created.
      Bootstrap.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
      // Exceptions on other threads reach OnUnhandledException instead.
      Bootstrap.AddUnhandledExceptionHandler(Bootstrap.GetCurrentDomain(), new UnhandledExceptionEventHandler(Bootstrap.OnUnhandledException));
      FileArchiver.CreateZipArchive();
      // Both switches start at Information and are lowered to Debug straight away, so startup logs
      // at Debug until the settings level is applied after ConfigureServices.
      LoggingLevelSwitch consoleLevelSwitch = Bootstrap.CreateLevelSwitch(LogEventLevel.Information);
      Bootstrap.SetMinimumLevel(consoleLevelSwitch, LogEventLevel.Debug);
      Bootstrap.ConsoleLevelSwitch = consoleLevelSwitch;
      LoggingLevelSwitch fileLevelSwitch = Bootstrap.CreateLevelSwitch(LogEventLevel.Information);
      Bootstrap.SetMinimumLevel(fileLevelSwitch, LogEventLevel.Debug);
      Bootstrap.FileLevelSwitch = fileLevelSwitch;
      // The global minimum follows ConsoleLevelSwitch. Three source-context prefixes are
      // overridden to follow FileLevelSwitch, so events from those sources are filtered by that
      // switch instead.
      LoggerSinkConfiguration writeTo = Bootstrap.WriteTo(Bootstrap.OverrideLevel(Bootstrap.OverrideLevelOf(Bootstrap.OverrideLevel(Bootstrap.OverrideLevelOf(Bootstrap.OverrideLevel(Bootstrap.OverrideLevelOf(Bootstrap.ControlledBy(Bootstrap.MinimumLevelOf(Bootstrap.CreateLoggerConfiguration()), Bootstrap.ConsoleLevelSwitch)), Module.p<string>(-234346692), Bootstrap.FileLevelSwitch)), Module.q<string>(287182497), Bootstrap.FileLevelSwitch)), Module.t<string>(-1278996806), Bootstrap.FileLevelSwitch));
      string path = Bootstrap.CombinePaths(FileArchiver.SourceDirectory, Module.p<string>(-838108897));
      LogEventLevel restrictedToMinimumLevel = LogEventLevel.Verbose;
      string outputTemplate = Module.q<string>(-1295458160);
      // The sink is restricted to Verbose, so it keeps every event the switches let through. It
      // caps each file at 1073741824 bytes (1 GiB), rolls daily and does not roll on size, so
      // events past the cap are dropped until the next day's file. A null retained-file count
      // keeps all old files.
      LoggerConfiguration loggerConfiguration = Bootstrap.AddFileSink(writeTo, path, restrictedToMinimumLevel, outputTemplate, (IFormatProvider) null, new long?(1073741824L), (LoggingLevelSwitch) null, false, false, new TimeSpan?(), RollingInterval.Day, false, new int?(), (Encoding) null, (FileLifecycleHooks) null, new TimeSpan?());
      // Every event written through the global logger carries the assembly name as a property, or
      // an empty string if the name is null.
      Bootstrap.SetGlobalLogger(Bootstrap.ForContext(Bootstrap.CreateLogger(loggerConfiguration), Module.q<string>(2073536970), (object) (Bootstrap.AssemblyName ?? ""), false));
      TtsSettings settings = (TtsSettings) null;
      try
      {
        // Runs after the logger exists, so a failure is written to the log file before the message
        // box appears.
        settings = TtsSettings.Load();
        // A null result and a thrown exception both end startup with the same caption; only the
        // message text and the log entry differ.
        if (settings == null)
        {
          Bootstrap.LogError(Module.p<string>(-700845175));
          Bootstrap.ShowMessage(Module.s<string>(-1745473446), Bootstrap.JoinTwo(Bootstrap.AssemblyName, Module.r<string>(-1059722490)), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
          return;
        }
      }
      catch (Exception ex)
      {
        Bootstrap.LogErrorWithException(ex, Module.s<string>(-2121059705));
        Bootstrap.ShowMessage(Module.q<string>(-1083257277), Bootstrap.JoinTwo(Bootstrap.AssemblyName, Module.r<string>(-1059722490)), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        return;
      }
      // Major version 6 and above gets per-monitor DPI awareness, and a missing DLL or entry point
      // is swallowed so startup continues without it. Older versions only log a line.
      if (Bootstrap.GetMajorVersion(Bootstrap.GetVersion(Bootstrap.GetOsVersion())) >= 6)
      {
        try
        {
          Bootstrap.SetProcessDpiAwareness((int) DpiAwareness.PerMonitorAware);
        }
        catch (DllNotFoundException)
        {
        }
        catch (EntryPointNotFoundException)
        {
        }
      }
      else
        Bootstrap.LogInformation(Bootstrap.FormatText(Module.s<string>(-1834411697), (object) Bootstrap.AssemblyName, (object) Bootstrap.CurrentVersion));
      Bootstrap.LogInformation(Bootstrap.JoinTwo(Module.q<string>(-381061743), FileArchiver.BaseDirectory));
      Bootstrap.LogInformation(Bootstrap.JoinTwo(Module.p<string>(2052244596), Bootstrap.GetMinimumLevel(Bootstrap.ConsoleLevelSwitch).ToString()));
      Bootstrap.LogInformation(Bootstrap.FormatOne(Module.r<string>(717023547), (object) settings.InstanceId));
      Bootstrap.LogInformation(Bootstrap.JoinTwo(Module.q<string>(1832783178), settings.InstanceName));
      Bootstrap.LogInformation(Bootstrap.FormatOne(Module.r<string>(-489581447), (object) Bootstrap.Platform));
      try
      {
        // Each subdirectory matching the pattern is deleted with all its contents. The try wraps
        // the whole loop, so the first failure logs an error, leaves the remaining matches in
        // place and lets startup carry on.
        string[] directories = Bootstrap.GetDirectories(FileArchiver.BaseDirectory, Module.s<string>(-771868942));
        for (int index = 0; index < directories.Length; ++index)
        {
          string directory = directories[index];
          Bootstrap.LogInformation(Bootstrap.JoinTwo(Module.r<string>(119247959), directory));
          Bootstrap.DeleteDirectory(directory, true);
        }
      }
      catch (Exception ex)
      {
        Bootstrap.LogErrorWithException(ex, Module.t<string>(-812150783));
      }
      Bootstrap.ConfigureServices(settings);
      Bootstrap.SetMinimumLevel(Bootstrap.ConsoleLevelSwitch, settings.LogLevel);
      // For example, LogLevel Verbose gives Verbose on the console switch and Debug on the file
      // switch, while Warning gives Warning on both.
      Bootstrap.SetMinimumLevel(Bootstrap.FileLevelSwitch, settings.LogLevel == LogEventLevel.Verbose ? LogEventLevel.Debug : settings.LogLevel);
      try
      {
        // Resolving MainForm builds its singleton dependencies through the provider.
        // Application.Run blocks until the form closes.
        Bootstrap.MainForm = (MainForm) Bootstrap.GetService(Bootstrap.Services, Bootstrap.GetTypeFromHandle(typeof (MainForm).TypeHandle));
        Bootstrap.RunForm(Bootstrap.MainForm);
      }
      catch (Exception ex)
      {
        // A failure to resolve or run the form is logged as fatal and not rethrown, so the finally
        // block still saves and stops services.
        Bootstrap.LogFatal(ex, Module.r<string>(711496638));
      }
      finally
      {
        Bootstrap.ShutdownServices();
      }
    }
  }

  /// <summary>
  /// Two phases, each run in parallel on the thread pool and waited in full: first the stores are
  /// saved, disposed or closed, then the speech, page, playback and connection services.
  /// Task.WaitAll throws AggregateException once every task of a phase ends if any failed, so a
  /// failure in the first phase skips the second.
  /// </summary>
  private static void ShutdownServices()
  {
    List<Task> tasks = new List<Task>()
    {
      Bootstrap.RunTask(Bootstrap.SaveViewerState),
      Bootstrap.RunTask(Bootstrap.SaveSettings),
      Bootstrap.RunTask(Bootstrap.SaveViewerStore),
      Bootstrap.RunTask(Bootstrap.DisposeTokenStore),
      Bootstrap.RunTask(Bootstrap.DisposeVoiceHistory),
      Bootstrap.RunTask(Bootstrap.CloseUsageTracker),
      Bootstrap.RunTask(Bootstrap.DisposeRedemptionStore)
    };
    Bootstrap.WaitForAll(tasks.ToArray());
    tasks.Clear();
    tasks.Add(Bootstrap.RunTask(Bootstrap.ResetSpeechService));
    // Task.Run with a Func<Task> unwraps the inner task, so WaitAll waits until ReconnectAsync
    // completes, not just until it starts.
    tasks.Add(Bootstrap.RunTaskFunc(Bootstrap.ShutdownPageLoaderAsync));
    tasks.Add(Bootstrap.RunTask(Bootstrap.ShutdownPlaybackManager));
    tasks.Add(Bootstrap.RunTask(Bootstrap.DisconnectBotClient));
    tasks.Add(Bootstrap.RunTask(Bootstrap.StopSocketBridge));
    Bootstrap.WaitForAll(tasks.ToArray());
  }

  /// <summary>
  /// These stores were registered as instances in ConfigureServices, so resolving by type returns
  /// the same loaded objects.
  /// </summary>
  private static void SaveViewerState() => ((ViewerRegistry) Bootstrap.GetService(Bootstrap.Services, typeof (ViewerRegistry))).SaveState();

  private static void SaveSettings() => ((TtsSettings) Bootstrap.GetService(Bootstrap.Services, typeof (TtsSettings))).Save();

  private static void SaveViewerStore() => ((ViewerStore) Bootstrap.GetService(Bootstrap.Services, typeof (ViewerStore))).Save();

  private static void DisposeTokenStore() => ((TokenStore2) Bootstrap.GetService(Bootstrap.Services, typeof (TokenStore2))).Dispose();

  private static void DisposeVoiceHistory() => ((VoiceHistory) Bootstrap.GetService(Bootstrap.Services, typeof (VoiceHistory))).Dispose();

  private static void CloseUsageTracker() => ((UsageTracker) Bootstrap.GetService(Bootstrap.Services, typeof (UsageTracker))).CloseDatabase();

  private static void DisposeRedemptionStore() => ((RewardRedemptionStore) Bootstrap.GetService(Bootstrap.Services, typeof (RewardRedemptionStore))).Dispose();

  /// <summary>
  /// SpeechService is a type registration, so this resolve creates it if nothing did before. Stop
  /// and Resume run only while IsLoaded is true, and ReloadVoicesAsync runs in either case.
  /// </summary>
  private static void ResetSpeechService()
  {
    SpeechService service = (SpeechService) Bootstrap.GetService(Bootstrap.Services, typeof (SpeechService));
    if (service.IsLoaded)
    {
      service.Stop();
      service.Resume();
    }
    service.ReloadVoicesAsync();
  }

  private static async Task ShutdownPageLoaderAsync()
  {
    PageLoader pageLoader = (PageLoader) Bootstrap.GetService(Bootstrap.Services, typeof (PageLoader));
    pageLoader.Shutdown();
    // Awaited, so this phase's task in ShutdownServices completes only after the reconnect call
    // returns.
    await pageLoader.ReconnectAsync(true);
  }

  private static void ShutdownPlaybackManager() => ((PlaybackManager) Bootstrap.GetService(Bootstrap.Services, typeof (PlaybackManager))).Shutdown();

  private static void DisconnectBotClient() => ((BotWebSocketClient) Bootstrap.GetService(Bootstrap.Services, typeof (BotWebSocketClient))).Disconnect(true);

  private static void StopSocketBridge() => ((SocketBridge) Bootstrap.GetService(Bootstrap.Services, typeof (SocketBridge))).SetSuppressReconnect(true);

  [MethodImpl(MethodImplOptions.NoInlining)]
  private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
  {
    // ExceptionObject is typed object, so a thrown value that is not an Exception becomes null
    // here and is logged without exception details.
    Bootstrap.LogFatal(Bootstrap.GetExceptionObject(e) as Exception, Module.s<string>(-643436898));
    StringBuilder stringBuilder = Bootstrap.CreateStringBuilder();
    Bootstrap.AppendLine(stringBuilder, Module.q<string>(-1006864596));
    Bootstrap.AppendEmptyLine(stringBuilder);
    Bootstrap.AppendLine(stringBuilder, Module.q<string>(-2141951989));
    Bootstrap.AppendEmptyLine(stringBuilder);
    Bootstrap.AppendLine(stringBuilder, Module.p<string>(1854164344));
    Bootstrap.AppendEmptyLine(stringBuilder);
    Bootstrap.AppendLine(stringBuilder, Bootstrap.JoinTwo(Module.q<string>(493981969), FileArchiver.SourceDirectory));
    // MessageBox.Show is modal, so shutdown waits until the user dismisses the dialog.
    Bootstrap.ShowMessage(Bootstrap.BuilderToString((object) stringBuilder), Module.r<string>(-600119627), MessageBoxButtons.OK, MessageBoxIcon.Hand);
    // Relies on ConfigureServices having set Services, since every shutdown helper resolves from
    // it.
    Bootstrap.ShutdownServices();
    Bootstrap.ExitApplication();
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  private static void OnThreadException(object sender, ThreadExceptionEventArgs e)
  {
    Bootstrap.LogFatal(Bootstrap.GetThreadException(e), Module.r<string>(-1834359166));
    StringBuilder stringBuilder = Bootstrap.CreateStringBuilder();
    Bootstrap.AppendLine(stringBuilder, Module.r<string>(-1745928622));
    Bootstrap.AppendEmptyLine(stringBuilder);
    Bootstrap.AppendLine(stringBuilder, Module.t<string>(813439073));
    Bootstrap.AppendEmptyLine(stringBuilder);
    Bootstrap.AppendLine(stringBuilder, Module.s<string>(236167664));
    Bootstrap.AppendEmptyLine(stringBuilder);
    Bootstrap.AppendLine(stringBuilder, Bootstrap.JoinTwo(Module.t<string>(-2088011181), FileArchiver.SourceDirectory));
    Bootstrap.ShowMessage(Bootstrap.BuilderToString((object) stringBuilder), Module.p<string>(1693454629), MessageBoxButtons.OK, MessageBoxIcon.Hand);
    Bootstrap.ShutdownServices();
    // Application.Exit ends the message loop, so Application.Run in Main returns and its finally
    // calls ShutdownServices again.
    Bootstrap.ExitApplication();
  }

  internal static Assembly CurrentAssembly() => Assembly.GetExecutingAssembly();

  internal static AssemblyName GetAssemblyName(Assembly assembly) => assembly.GetName();

  internal static string GetAssemblyNameText(AssemblyName assemblyName) => assemblyName.Name;

  internal static ServiceCollection CreateServiceCollection() => new ServiceCollection();

  internal static ServiceProvider BuildServices(IServiceCollection services) => services.BuildServiceProvider();

  internal static SHA256 CreateSha256() => SHA256.Create();

  internal static Encoding GetUtf8Encoding() => Encoding.UTF8;

  internal static byte[] GetBytes(Encoding encoding, string text) => encoding.GetBytes(text);

  internal static byte[] ComputeHash(HashAlgorithm algorithm, byte[] data) => algorithm.ComputeHash(data);

  internal static void DisposeObject(IDisposable disposable) => disposable.Dispose();

  internal static StringBuilder CreateStringBuilder() => new StringBuilder();

  internal static StringBuilder AppendText(StringBuilder builder, string text) => builder.Append(text);

  /// <summary>
  /// Takes object and calls its virtual ToString, so a StringBuilder yields its accumulated text.
  /// </summary>
  internal static string BuilderToString(object value) => value.ToString();

  internal static string GetExecutablePath() => Application.ExecutablePath;

  internal static string GetDirectoryOfPath(string path) => Path.GetDirectoryName(path);

  internal static string[] GetCommandLineArgs() => Environment.GetCommandLineArgs();

  internal static bool IsStringEqual(string first, string second, StringComparison comparison) => string.Equals(first, second, comparison);

  /// <summary>
  /// Returns 0 for null and throws FormatException or OverflowException for non-numeric or
  /// out-of-range text.
  /// </summary>
  internal static int ParseInt(string text) => Convert.ToInt32(text);

  /// <summary>
  /// Throws ArgumentException when no running process has the id, which Main treats as the process
  /// having exited.
  /// </summary>
  internal static Process GetProcessById(int processId) => Process.GetProcessById(processId);

  internal static void SleepMilliseconds(int milliseconds) => Thread.Sleep(milliseconds);

  internal static string GetNewLine() => Environment.NewLine;

  internal static string ConcatAll(string[] parts) => string.Concat(parts);

  internal static DialogResult ShowMessage(
    string text,
    string caption,
    MessageBoxButtons buttons,
    MessageBoxIcon icon)
  {
    return MessageBox.Show(text, caption, buttons, icon);
  }

  /// <summary>
  /// Forwards the install directory to RuntimeChecks; Main continues only when this returns true.
  /// </summary>
  internal static bool IsDebuggerAttached(string path) => RuntimeChecks.IsDebuggerAttached(path);

  internal static string JoinFour(string first, string second, string third, string fourth) => first + second + third + fourth;

  internal static string CombinePaths(string first, string second) => Path.Combine(first, second);

  internal static bool FileExists(string path) => File.Exists(path);

  internal static void DeleteFile(string path) => File.Delete(path);

  /// <summary>
  /// Every process that opens a mutex with the same name shares the same mutex.
  /// </summary>
  internal static Mutex CreateMutex(bool initiallyOwned, string name) => new Mutex(initiallyOwned, name);

  /// <summary>
  /// With a zero timeout this returns immediately, and true means the caller now owns the mutex.
  /// </summary>
  internal static bool WaitOne(WaitHandle handle, int millisecondsTimeout, bool exitContext) => handle.WaitOne(millisecondsTimeout, exitContext);

  internal static string JoinThree(string first, string second, string third) => first + second + third;

  internal static string JoinTwo(string first, string second) => first + second;

  internal static string GetProductVersion() => Application.ProductVersion;

  /// <summary>
  /// Throws when the string does not satisfy the given style or exceeds the maximum length.
  /// </summary>
  internal static SemVersion ParseVersion(string version, SemVersionStyles style, int maxLength)
  {
    return SemVersion.Parse(version, style, maxLength);
  }

  internal static OsPlatform DetectPlatform() => Log2.GetPlatform();

  internal static void EnableVisualStyles() => Application.EnableVisualStyles();

  internal static void SetCompatibleTextRendering(bool enabled) => Application.SetCompatibleTextRenderingDefault(enabled);

  /// <summary>
  /// Application.ThreadException receives only exceptions raised on threads running a WinForms
  /// message loop.
  /// </summary>
  internal static void AddThreadExceptionHandler(ThreadExceptionEventHandler handler) => Application.ThreadException += handler;

  internal static void SetUnhandledExceptionMode(UnhandledExceptionMode mode) => Application.SetUnhandledExceptionMode(mode);

  internal static AppDomain GetCurrentDomain() => AppDomain.CurrentDomain;

  internal static void AddUnhandledExceptionHandler(AppDomain domain, UnhandledExceptionEventHandler handler) => domain.UnhandledException += handler;

  internal static LoggingLevelSwitch CreateLevelSwitch(LogEventLevel level) => new LoggingLevelSwitch(level);

  /// <summary>
  /// A switch already passed to the logger configuration applies a new MinimumLevel to later events
  /// without rebuilding the logger.
  /// </summary>
  internal static void SetMinimumLevel(LoggingLevelSwitch levelSwitch, LogEventLevel level) => levelSwitch.MinimumLevel = level;

  internal static LoggerConfiguration CreateLoggerConfiguration() => new LoggerConfiguration();

  internal static LoggerMinimumLevelConfiguration MinimumLevelOf(LoggerConfiguration configuration) => configuration.MinimumLevel;

  internal static LoggerConfiguration ControlledBy(
    LoggerMinimumLevelConfiguration minimumLevel,
    LoggingLevelSwitch levelSwitch)
  {
    return minimumLevel.ControlledBy(levelSwitch);
  }

  internal static LoggerMinimumLevelConfiguration OverrideLevelOf(LoggerConfiguration configuration) => configuration.MinimumLevel;

  internal static LoggerConfiguration OverrideLevel(
    LoggerMinimumLevelConfiguration minimumLevel,
    string source,
    LoggingLevelSwitch levelSwitch)
  {
    // The override applies to the given source context and the contexts nested under it, using the
    // switch's level instead of the global minimum.
    return minimumLevel.Override(source, levelSwitch);
  }

  internal static LoggerSinkConfiguration WriteTo(LoggerConfiguration configuration) => configuration.WriteTo;

  internal static LoggerConfiguration AddFileSink(
    LoggerSinkConfiguration sinkConfiguration,
    string path,
    LogEventLevel restrictedToMinimumLevel,
    string outputTemplate,
    IFormatProvider formatProvider,
    long? fileSizeLimitBytes,
    LoggingLevelSwitch levelSwitch,
    bool buffered,
    bool shared,
    TimeSpan? flushToDiskInterval,
    RollingInterval rollingInterval,
    bool rollOnFileSizeLimit,
    int? retainedFileCountLimit,
    Encoding encoding,
    FileLifecycleHooks hooks,
    TimeSpan? retainedFileTimeLimit)
  {
    return FileLoggerConfigurationExtensions.File(sinkConfiguration, path, restrictedToMinimumLevel, outputTemplate, formatProvider, fileSizeLimitBytes, levelSwitch, buffered, shared, flushToDiskInterval, rollingInterval, rollOnFileSizeLimit, retainedFileCountLimit, encoding, hooks, retainedFileTimeLimit);
  }

  internal static Logger CreateLogger(LoggerConfiguration configuration) => configuration.CreateLogger();

  internal static ILogger ForContext(Logger logger, string propertyName, object value, bool destructureObjects) => logger.ForContext(propertyName, value, destructureObjects);

  /// <summary>
  /// Replaces the static Serilog logger, so the LogError, LogInformation and LogFatal helpers here
  /// all write through it.
  /// </summary>
  internal static void SetGlobalLogger(ILogger logger) => Serilog.Log.Logger = logger;

  internal static void LogError(string message) => Serilog.Log.Error(message);

  internal static void LogErrorWithException(Exception exception, string message) => Serilog.Log.Error(exception, message);

  internal static OperatingSystem GetOsVersion() => Environment.OSVersion;

  internal static Version GetVersion(OperatingSystem operatingSystem) => operatingSystem.Version;

  internal static int GetMajorVersion(Version version) => version.Major;

  internal static string FormatText(string format, object first, object second) => string.Format(format, first, second);

  internal static void LogInformation(string message) => Serilog.Log.Information(message);

  internal static LogEventLevel GetMinimumLevel(LoggingLevelSwitch levelSwitch) => levelSwitch.MinimumLevel;

  internal static string FormatOne(string format, object value) => string.Format(format, value);

  internal static string[] GetDirectories(string path, string searchPattern) => Directory.GetDirectories(path, searchPattern);

  internal static void DeleteDirectory(string path, bool recursive) => Directory.Delete(path, recursive);

  internal static Type GetTypeFromHandle(RuntimeTypeHandle handle) => Type.GetTypeFromHandle(handle);

  /// <summary>
  /// Returns null for a type that was never registered, so the casts in the shutdown helpers would
  /// then yield null.
  /// </summary>
  internal static object GetService(IServiceProvider provider, Type serviceType) => provider.GetService(serviceType);

  internal static void RunForm(Form form) => Application.Run(form);

  internal static void LogFatal(Exception exception, string message) => Serilog.Log.Fatal(exception, message);

  /// <summary>
  /// Queues the action on the thread pool, and the returned task faults if the action throws.
  /// </summary>
  internal static Task RunTask(Action action) => Task.Run(action);

  /// <summary>
  /// Blocks until every task finishes, then throws AggregateException holding all faults if any
  /// task failed or was canceled.
  /// </summary>
  internal static void WaitForAll(Task[] tasks) => Task.WaitAll(tasks);

  internal static Task RunTaskFunc(Func<Task> function) => Task.Run(function);

  internal static object GetExceptionObject(UnhandledExceptionEventArgs e) => e.ExceptionObject;

  internal static StringBuilder AppendLine(StringBuilder builder, string text) => builder.AppendLine(text);

  internal static StringBuilder AppendEmptyLine(StringBuilder builder) => builder.AppendLine();

  internal static void ExitApplication() => Application.Exit();

  internal static Exception GetThreadException(ThreadExceptionEventArgs e) => e.Exception;

  /// <summary>
  /// Values are passed as int to SetProcessDpiAwareness; Main uses only PerMonitorAware.
  /// </summary>
  private enum DpiAwareness
  {
    None = 0,
    SystemAware = 1,
    PerMonitorAware = 2,
  }
}
