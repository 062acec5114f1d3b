using System;
using System.IO;

/// <summary>The operating system the program runs on, as the start logs it.</summary>
public enum OsPlatform
{
    Unknown,
    Windows,
    Linux,
    MacOS,
}

/// <summary>
/// What the start asks about the machine (missing from the first commit; written from its caller, Program.Main):
/// whether this is the program's first run in its folder, taken before the start lays out its folders, and the platform.
/// </summary>
public static class EnvironmentHelper
{
    private static bool _firstRun;

    public static void Initialize()
    {
        _firstRun = !Directory.Exists(FileArchiver.OutputDirectory);
    }

    public static bool IsFirstRun() => _firstRun;

    public static OsPlatform GetOsPlatform()
    {
        switch (Environment.OSVersion.Platform)
        {
            case PlatformID.Win32NT:
            case PlatformID.Win32Windows:
                return OsPlatform.Windows;
            case PlatformID.MacOSX:
                return OsPlatform.MacOS;
            case PlatformID.Unix:
                return Directory.Exists("/System/Library/CoreServices") ? OsPlatform.MacOS : OsPlatform.Linux;
            default:
                return OsPlatform.Unknown;
        }
    }
}
