using System.Security.Cryptography;
using System.Text;
using ZalmeTro.Data;

namespace ZalmeTro.Tests;

public class StartupDatabaseTests
{
    [Fact]
    public void StartupCreatesAndSeedsTheDatabaseOnce()
    {
        TestEnvironment.DeleteDatabase();

        TestEnvironment.RunStartup();
        TestEnvironment.RunStartup();

        using var db = new AppDbContext();
        Assert.Equal(2, db.Usuarios.Count());
        Assert.Equal(1, db.Configuraciones.Count());
        Assert.Equal(9, db.Categorias.Count());
        Assert.Equal(8, db.Marcas.Count());
        Assert.Equal(5, db.Articulos.Count());
        Assert.Equal(30, db.ArticuloVariantes.Count());
        Assert.Equal(3, db.Clientes.Count());
    }

    [Fact]
    public void SeededUsersLogInWithPassword1234()
    {
        TestEnvironment.DeleteDatabase();
        TestEnvironment.RunStartup();

        // LoginWindow compares the uppercase hex SHA-256 of the typed password with PasswordHash.
        string hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("1234")));
        using var db = new AppDbContext();
        Assert.Equal(new[] { "admin", "caja" }, db.Usuarios.Where(u => u.Activo && u.PasswordHash == hash).Select(u => u.Username).OrderBy(u => u).ToArray());
    }
}
