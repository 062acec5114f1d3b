/*
 * Sorts loose files in a root folder into Processed and Install subfolders, makes sure a Backup
 * folder exists, and zips a fixed list of input files from Install into a timestamped archive
 * under Export. RootDirectory must be set before any call, because every path property is built
 * from it. SortIncomingFiles moves files only when the target folder does not exist yet, so on
 * later runs new files stay in the root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

internal static class ArchiveTasks
{
    private const string processedName = "Processed";
    private const string destDirectory = "Install";
    private const string backupName = "Backup";
    private const string exportName = "Export";
    private const string processedPattern = "*.processed";
    private static readonly string[] includedExtensions = new[]
    {
        ".version",
        ".nupkg",
        ".placeholder"
    };
    private static readonly string[] archivedFiles = new[]
    {
        "input-1.dat",
        "input-2.dat",
        "input-3.dat",
        "input-4.dat",
        "input-5.dat",
        "input-6.dat",
        "input-7.dat"
    };

    /// <summary>
    /// Must be assigned before any other member is used, because Path.Combine throws on a null
    /// path.
    /// </summary>
    internal static string RootDirectory;

    internal static string ProcessedDirectory => Path.Combine(RootDirectory, processedName);

    internal static string InputDirectory => Path.Combine(RootDirectory, destDirectory);

    internal static string BackupDirectory => Path.Combine(RootDirectory, backupName);

    internal static string ExportDirectory => Path.Combine(RootDirectory, exportName);

    internal static string ResolveInputPath(string fileName)
    {
        return Path.Combine(InputDirectory, fileName);
    }

    internal static string ResolveBackupPath(string fileName)
    {
        return Path.Combine(BackupDirectory, fileName);
    }

    internal static void SortIncomingFiles()
    {
        // Files are moved only on the run that creates Processed; after that, new *.processed
        // files in the root are left where they are.
        if (!Directory.Exists(ProcessedDirectory))
        {
            string[] processedFiles = Directory.GetFiles(RootDirectory, processedPattern);
            Directory.CreateDirectory(ProcessedDirectory);
            foreach (var file in processedFiles)
            {
                File.Move(file, Path.Combine(ProcessedDirectory, Path.GetFileName(file)));
            }
        }

        if (!Directory.Exists(InputDirectory))
        {
            Directory.CreateDirectory(InputDirectory);

            // Lowercasing the path makes the extension match case-insensitive, so "Pkg.NUPKG"
            // matches ".nupkg". ToList collects the matches before any file is moved out of the
            // folder being enumerated.
            foreach (var file in Directory.EnumerateFiles(RootDirectory).Where(x => includedExtensions.Any(y => x.ToLowerInvariant().EndsWith(y))).ToList())
            {
                var fileName = Path.GetFileName(file);
                File.Move(file, ResolveInputPath(fileName));
            }
        }

        if (!Directory.Exists(BackupDirectory))
        {
            Directory.CreateDirectory(BackupDirectory);
        }
    }

    internal static void ArchiveInputFiles()
    {
        // The name is stamped to the second, and FileMode.CreateNew below throws if that file
        // already exists, for example on two calls within the same second.
        var zipFileName = Path.Combine(ExportDirectory, $"Install_{DateTime.Now:yyyyMMdd_HHmmss}.zip");
        if (!Directory.Exists(ExportDirectory))
        {
            Directory.CreateDirectory(ExportDirectory);
        }

        // Only names from the fixed list that exist in Install are archived; other files there are
        // ignored.
        List<string> includedFiles = archivedFiles.Where(x => File.Exists(Path.Combine(InputDirectory, x))).ToList();

        // When none of them exist, no zip file is created.
        if (includedFiles.Count <= 0) return;

        using FileStream createStream = new(zipFileName, FileMode.CreateNew);

        using ZipArchive archive = new(createStream, ZipArchiveMode.Create);
        foreach (var file in includedFiles)
        {
            // Each entry is named by the bare file name, so the archive has no folders.
            archive.CreateEntryFromFile(Path.Combine(InputDirectory, file), file);
        }
    }
}
