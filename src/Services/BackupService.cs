/*
 * Zips a timestamped copy of the application database into a Backups folder under the user's
 * roaming application data, then prunes that folder to the 30 newest archives. CreateAutoBackup
 * returns the zip path, or an empty string when the database file is missing or any step throws.
 * CleanupOldBackups runs only after a zip was written and swallows its own errors.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace ZalmeTro.Services;

public static class BackupService
{
    public static string CreateAutoBackup()
    {
        try
        {
            string dbPath = ZalmeTro.Data.AppDbContext.DbPath;
            if (!File.Exists(dbPath)) return string.Empty;

            string backupDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "ZalmeTro", "Backups");
            Directory.CreateDirectory(backupDir);

            // Names are unique only to the second. A second backup within the same second finds
            // the zip already present, ZipArchiveMode.Create throws, and the method returns empty.
            string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            string zipPath = Path.Combine(backupDir, $"ZalmeTro_Backup_{timestamp}.zip");
            string tempCopy = Path.Combine(Path.GetTempPath(), $"backup_temp_{timestamp}.db");

            File.Copy(dbPath, tempCopy, true);

            using (var archive = System.IO.Compression.ZipFile.Open(zipPath, System.IO.Compression.ZipArchiveMode.Create))
            {
                archive.CreateEntryFromFile(tempCopy, "zalmetro.db", System.IO.Compression.CompressionLevel.Optimal);
            }

            try { File.Delete(tempCopy); } catch { }

            CleanupOldBackups(backupDir, keepCount: 30);

            return zipPath;
        }
        catch
        {
            return string.Empty;
        }
    }

    private static void CleanupOldBackups(string dir, int keepCount)
    {
        try
        {
            var files = new DirectoryInfo(dir).GetFiles("*.zip");
            if (files.Length > keepCount)
            {
                // Sorting newest first by creation time puts the oldest archives from index
                // keepCount on. With 32 zips and keepCount 30, the two oldest are deleted.
                Array.Sort(files, (a, b) => b.CreationTime.CompareTo(a.CreationTime));
                for (int i = keepCount; i < files.Length; i++)
                {
                    files[i].Delete();
                }
            }
        }
        catch { }
    }
}
