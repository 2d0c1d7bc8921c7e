/*
 * Tests BackupService.CreateAutoBackup in the temporary profile that TestEnvironment sets up. With
 * no database file, it returns an empty string. With a database, it writes a zip whose single
 * entry is zalmetro.db, byte for byte, and it trims the Backups folder to 30 zip files.
 */
using System.IO.Compression;
using Microsoft.Data.Sqlite;
using ZalmeTro.Data;
using ZalmeTro.Services;

namespace ZalmeTro.Tests;

public class BackupServiceTests
{
    private static readonly string BackupDir = Path.Combine(TestEnvironment.AppFolder, "Backups");

    [Fact]
    public void NoDatabaseMakesNoBackup()
    {
        TestEnvironment.DeleteDatabase();

        Assert.Equal(string.Empty, BackupService.CreateAutoBackup());
    }

    [Fact]
    public void BackupZipsTheDatabaseAndKeepsThe30Newest()
    {
        TestEnvironment.DeleteDatabase();
        TestEnvironment.RunStartup();
        // Pooled connections from startup are cleared so that none stays open on the database file
        // while it is read and zipped.
        SqliteConnection.ClearAllPools();
        if (Directory.Exists(BackupDir)) Directory.Delete(BackupDir, true);
        Directory.CreateDirectory(BackupDir);
        var viejos = new List<string>();
        for (int i = 0; i < 31; i++)
        {
            viejos.Add(Path.Combine(BackupDir, $"viejo_{i:D2}.zip"));
            File.WriteAllBytes(viejos[i], new byte[] { 0 });
            // The pause gives each old zip a later write time than the one before it, so viejo_00
            // and viejo_01 are the oldest.
            Thread.Sleep(10);
        }
        byte[] contenido = File.ReadAllBytes(AppDbContext.DbPath);

        string zip = BackupService.CreateAutoBackup();

        using (var archive = ZipFile.OpenRead(zip))
        {
            var entry = Assert.Single(archive.Entries);
            Assert.Equal("zalmetro.db", entry.FullName);
            using var copia = new MemoryStream();
            entry.Open().CopyTo(copia);
            Assert.Equal(contenido, copia.ToArray());
        }
        var quedan = Directory.GetFiles(BackupDir, "*.zip");
        // The 31 old files plus the new one make 32, and keeping 30 removes the two oldest.
        Assert.Equal(30, quedan.Length);
        Assert.Contains(zip, quedan);
        Assert.DoesNotContain(viejos[0], quedan);
        Assert.DoesNotContain(viejos[1], quedan);
    }
}
