using System;
using System.IO;

/// <summary>
/// The first-run folder check (missing from the first commit; the start calls it, and its other versions are
/// LicenseValidator.IsValid and RuntimeChecks.IsDebuggerAttached): the program keeps its data and logs in its own
/// folder, so the folder is valid when a file can be created and deleted in it.
/// </summary>
public static class PathChecker
{
    public static bool IsValid(string folder)
    {
        try
        {
            var path = Path.Combine(folder, Path.GetRandomFileName());
            File.WriteAllText(path, string.Empty);
            File.Delete(path);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
