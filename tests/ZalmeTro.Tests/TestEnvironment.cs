using System.Runtime.CompilerServices;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using ZalmeTro.Data;

// Every test shares the one database path and licence folder, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalmeTro.Tests;

/// <summary>
/// Points the profile folders at a fresh temporary folder before AppDbContext or LicenciaService
/// read them, so no test writes into the real profile.
/// </summary>
internal static class TestEnvironment
{
    public static string Root { get; private set; } = string.Empty;

    [ModuleInitializer]
    internal static void Init()
    {
        Root = Path.Combine(Path.GetTempPath(), "zalmetro-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(Root, "ZalmeTro"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Root);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
        AppDomain.CurrentDomain.ProcessExit += (_, _) =>
        {
            SqliteConnection.ClearAllPools();
            try { Directory.Delete(Root, true); } catch (IOException) { }
        };
    }

    public static string AppFolder => Path.Combine(Root, "ZalmeTro");

    /// <summary>
    /// Removes the database file; pooled connections are closed first so none keeps the old file.
    /// </summary>
    public static void DeleteDatabase()
    {
        SqliteConnection.ClearAllPools();
        foreach (var suffix in new[] { "", "-wal", "-shm" })
        {
            File.Delete(AppDbContext.DbPath + suffix);
        }
    }

    /// <summary>
    /// The database step of App.OnStartup, line for line.
    /// </summary>
    public static void RunStartup()
    {
        using var db = new AppDbContext();
        db.Database.EnsureCreated();
        db.Database.ExecuteSqlRaw("PRAGMA journal_mode=WAL;");
        db.Database.ExecuteSqlRaw("PRAGMA synchronous=NORMAL;");
        AppDbContext.EjecutarMigracionesSeguras(db);
        AppDbContext.SeedInitialData(db);
    }
}
