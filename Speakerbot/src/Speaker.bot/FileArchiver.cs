/*
 * Sorts files in a base directory into fixed subfolders and packs chosen data files into a zip
 * archive named with the current time. MoveMatchingFiles creates the source, output and work
 * folders. It moves loose base-directory files into the first two, but only in the run that first
 * creates each folder. CreateZipArchive then reads from the output folder that step filled. Every
 * path comes from the shared static BaseDirectory, so it must be set before either method runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;

internal static class FileArchiver
{
    /// <summary>
    /// Every folder property combines this value; Path.Combine throws ArgumentNullException if it
    /// is still null when one is read.
    /// </summary>
    internal static string BaseDirectory;

    internal static string SourceDirectory
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get { return CombinePaths(BaseDirectory, "SourceFolder"); }
    }

    internal static string OutputDirectory
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get { return CombinePaths(BaseDirectory, "OutputFolder"); }
    }

    internal static string WorkDirectory
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get { return CombinePaths(BaseDirectory, "WorkFolder"); }
    }

    internal static string CombineWithOutput(string fileName)
    {
        return CombinePaths(OutputDirectory, fileName);
    }

    internal static string CombineWithWork(string fileName)
    {
        return CombinePaths(WorkDirectory, fileName);
    }

    internal static string ArchiveDirectory
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get { return CombinePaths(BaseDirectory, "ArchiveFolder"); }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void MoveMatchingFiles()
    {
        // Moving is tied to first creation, so .log files that appear in the base directory later
        // stay where they are.
        if (!DirectoryExists(SourceDirectory))
        {
            EnsureDirectory(SourceDirectory);

            // Directory.GetFiles without a search option looks only at the top level, not
            // subfolders.
            var files = GetFilesMatching(BaseDirectory, "*.log");
            foreach (var file in files)
            {
                MoveFile(file, CombinePaths(SourceDirectory, GetFileNameOf(file)));
            }
        }

        if (!DirectoryExists(OutputDirectory))
        {
            EnsureDirectory(OutputDirectory);

            var extensions = new[] { ".json", ".db" };
            // Paths are lowercased before the suffix test, so "Speaker.DB" matches too; ToList
            // gathers the list before any file is moved out of the folder being enumerated.
            var programFiles = EnumerateFilePaths(BaseDirectory)
                .Where(file => extensions.Any(ToLowerInvariantText(file).EndsWith))
                .ToList();

            foreach (var file in programFiles)
            {
                MoveFile(file, CombineWithOutput(GetFileNameOf(file)));
            }
        }

        if (!DirectoryExists(WorkDirectory))
        {
            EnsureDirectory(WorkDirectory);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void CreateZipArchive()
    {
        // The name uses local time to the second, and CreateNew below throws IOException if an
        // archive with that name already exists, as with two calls in the same second.
        var archivePath = CombinePaths(ArchiveDirectory, FormatText("Archive_{0:yyyyMMdd_HHmmss}.zip", DateTime.Now));

        var fileNames = new[]
        {
            "settings.json",
            "viewers.json",
            "aliases.json",
            "speaker.db",
            "stats.db",
            "PointRedeem.db",
            "TTSUsage.db",
            "data.db"
        };

        // The archive folder is created even when the early return below leaves it empty.
        if (!DirectoryExists(ArchiveDirectory))
        {
            EnsureDirectory(ArchiveDirectory);
        }

        // Only names from the fixed list are archived, and any that are missing from the output
        // folder are skipped.
        List<string> existingFiles = fileNames
            .Where(name => File.Exists(CombinePaths(OutputDirectory, name)))
            .ToList();

        if (existingFiles.Count <= 0) return;

        // The nested usings dispose the archive before its stream, so the zip's central directory
        // is written before the file closes.
        using (var stream = OpenFileStream(archivePath, FileMode.CreateNew))
        using (var archive = OpenZipArchive(stream, ZipArchiveMode.Create))
        {
            foreach (var name in existingFiles)
            {
                // The entry name is the bare file name, so the archive has no folder structure.
                AddFileToArchive(archive, CombinePaths(OutputDirectory, name), name);
            }
        }
    }

    internal static string CombinePaths(string first, string second)
    {
        return Path.Combine(first, second);
    }

    internal static bool DirectoryExists(string path)
    {
        return Directory.Exists(path);
    }

    internal static DirectoryInfo EnsureDirectory(string path)
    {
        return Directory.CreateDirectory(path);
    }

    internal static string[] GetFilesMatching(string path, string pattern)
    {
        return Directory.GetFiles(path, pattern);
    }

    internal static string GetFileNameOf(string path)
    {
        return Path.GetFileName(path);
    }

    internal static void MoveFile(string source, string destination)
    {
        File.Move(source, destination);
    }

    internal static IEnumerable<string> EnumerateFilePaths(string path)
    {
        return Directory.EnumerateFiles(path);
    }

    internal static string FormatText(string format, object value)
    {
        return string.Format(format, value);
    }

    internal static FileStream OpenFileStream(string path, FileMode mode)
    {
        return new FileStream(path, mode);
    }

    internal static ZipArchive OpenZipArchive(Stream stream, ZipArchiveMode mode)
    {
        return new ZipArchive(stream, mode);
    }

    internal static ZipArchiveEntry AddFileToArchive(ZipArchive archive, string sourceFile, string entryName)
    {
        return archive.CreateEntryFromFile(sourceFile, entryName);
    }

    internal static void DisposeResource(IDisposable resource)
    {
        resource.Dispose();
    }

    private static string ToLowerInvariantText(string text)
    {
        // The invariant culture keeps the extension match the same under any system locale.
        return text.ToLowerInvariant();
    }
}
