/*
 * Tests AppDbContext.EjecutarMigracionesSeguras on a seeded database that has lost some columns.
 * The missing columns come back filled with their defaults. A column already present under other
 * letter case is kept and not added a second time. A second run changes nothing.
 */
using Microsoft.EntityFrameworkCore;
using ZalmeTro.Data;

namespace ZalmeTro.Tests;

public class MigrationTests
{
    private static List<string> Columnas(string tabla)
    {
        using var db = new AppDbContext();
        return db.Database.SqlQuery<string>($"SELECT name AS Value FROM pragma_table_info({tabla})").ToList();
    }

    [Fact]
    public void UpgradeAddsMissingColumnsWithTheirDefaultsAndCanRunAgain()
    {
        TestEnvironment.DeleteDatabase();
        TestEnvironment.RunStartup();
        using (var db = new AppDbContext())
        {
            // An older database: the seeded rows stay, some columns are gone, and one column
            // exists under other letter case with a default of its own.
            db.Database.ExecuteSqlRaw("ALTER TABLE Articulos DROP COLUMN Activo;");
            db.Database.ExecuteSqlRaw("ALTER TABLE Articulos DROP COLUMN FotoUrl;");
            db.Database.ExecuteSqlRaw("ALTER TABLE Articulos DROP COLUMN PrecioMayorista;");
            db.Database.ExecuteSqlRaw("ALTER TABLE Articulos ADD COLUMN preciomayorista REAL DEFAULT 7;");
            db.Database.ExecuteSqlRaw("ALTER TABLE Configuraciones DROP COLUMN PermitirVentasSinStock;");
            db.Database.ExecuteSqlRaw("ALTER TABLE ArticuloVariantes DROP COLUMN PrecioEspecifico;");
            AppDbContext.EjecutarMigracionesSeguras(db);
        }
        var columnas = Columnas("Articulos");

        using (var db = new AppDbContext())
        {
            AppDbContext.EjecutarMigracionesSeguras(db);
        }

        // The second run must leave the column list exactly as the first run left it.
        Assert.Equal(columnas, Columnas("Articulos"));
        Assert.Single(columnas, c => c.Equals("PrecioMayorista", StringComparison.OrdinalIgnoreCase));
        using var check = new AppDbContext();
        Assert.All(check.Articulos.ToList(), a =>
        {
            Assert.True(a.Activo);
            Assert.Equal(string.Empty, a.FotoUrl);
            // The 7 comes from the lowercase column's own default, which shows that the existing
            // column was reused.
            Assert.Equal(7m, a.PrecioMayorista);
        });
        Assert.True(check.Configuraciones.Single().PermitirVentasSinStock);
        Assert.All(check.ArticuloVariantes.ToList(), v => Assert.Equal(0m, v.PrecioEspecifico));
    }
}
