/*
 * Sorts database files under a root folder into subfolders and opens LiteDB databases with a plain
 * collation. FileArchiver needs RootPath set first. BackupMatchingFiles sorts loose root files
 * into the Staging and Backup folders, and CreateZipArchive then zips the known data files it
 * finds in Backup. DatabaseRebuilder works on its own.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using LiteDB;
using LiteDB.Engine;

internal static class FileArchiver
{
	/// <summary>
	/// Must be assigned before any other member is used, because every folder path is built from
	/// it.
	/// </summary>
	internal static string RootPath;

	internal static string StagingDirectory => Path.Combine(RootPath, "Staging");

	internal static string BackupDirectory => Path.Combine(RootPath, "Backup");

	internal static string OutputDirectory => Path.Combine(RootPath, "Output");

	internal static string ToBackupPath(string fileName)
	{
		return Path.Combine(BackupDirectory, fileName);
	}

	internal static string ToOutputPath(string fileName)
	{
		return Path.Combine(OutputDirectory, fileName);
	}

	internal static string ArchiveDirectory => Path.Combine(RootPath, "Archive");

	internal static void BackupMatchingFiles()
	{
		// Files are moved only when the folder is newly created, so on a later run files left in
		// the root stay there.
		if (!Directory.Exists(StagingDirectory))
		{
			Directory.CreateDirectory(StagingDirectory);

			string[] stagedFiles = Directory.GetFiles(RootPath, "*.staged");
			for (int i = 0; i < stagedFiles.Length; i++)
			{
				string file = stagedFiles[i];
				File.Move(file, Path.Combine(StagingDirectory, Path.GetFileName(file)));
			}
		}

		if (!Directory.Exists(BackupDirectory))
		{
			Directory.CreateDirectory(BackupDirectory);

			string[] dbExtensions = { ".db", ".db.storage", ".bak" };

			var files = Directory.EnumerateFiles(RootPath)
				.Where(file =>
				{
					string lower = file.ToLowerInvariant();
					// The ending check ignores case, so "Main.DB" and "x.db.storage" are both
					// moved.
					return dbExtensions.Any(x => lower.EndsWith(x));
				})
				.ToList();

			foreach (string file in files)
			{
				File.Move(file, ToBackupPath(Path.GetFileName(file)));
			}
		}

		if (!Directory.Exists(OutputDirectory))
		{
			Directory.CreateDirectory(OutputDirectory);
		}
	}

	internal static void CreateZipArchive()
	{
		// The name has no extension and only whole-second precision, and FileMode.CreateNew throws
		// if two archives are made within the same second.
		string backupFile = Path.Combine(ArchiveDirectory, $"Backup_{DateTime.Now:yyyy-MM-dd HH.mm.ss}");

		var candidates = new[]
		{
			"data1.db", "data2.db", "data3.db", "data4.db",
			"data5.db", "data6.db", "data7.db"
		};

		if (!Directory.Exists(ArchiveDirectory))
		{
			Directory.CreateDirectory(ArchiveDirectory);
		}

		var files = candidates
			.Where(_ => File.Exists(Path.Combine(BackupDirectory, _))).ToList();

		// No archive file is written when none of the seven candidates exist in Backup.
		if (files.Count <= 0)
		{
			return;
		}

		using (FileStream zipStream = new FileStream(backupFile, FileMode.CreateNew))
		{
			using (ZipArchive archive = new ZipArchive(zipStream, ZipArchiveMode.Create))
			{
				foreach (string db in files)
				{
					archive.CreateEntryFromFile(Path.Combine(BackupDirectory, db), db);
				}
			}
		}
	}
}

public static class DatabaseRebuilder
{
	public static LiteDatabase OpenAndRebuild(string path)
	{
		var connection = new ConnectionString
		{
			Filename = path,
			Connection = ConnectionType.Shared
		};

		LiteDatabase db = new LiteDatabase(connection);
		// Each rebuild keeps the LCID but drops the compare options, and the loop repeats until
		// the reported collation has none.
		while (db.Collation.SortOptions != System.Globalization.CompareOptions.None)
		{
			db.Rebuild(new RebuildOptions
			{
				Collation = new Collation(
							db.Collation.LCID,
							System.Globalization.CompareOptions.None
							)
			});
		}

		return db;
	}
}
