using System.Security.Cryptography;
using System.Text;
using ZalmeTro.Data;
using ZalmeTro.Models;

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

        // LoginWindow lets a user in when Usuario.VerificarPassword accepts the typed password.
        using var db = new AppDbContext();
        var usuarios = db.Usuarios.Where(u => u.Activo).OrderBy(u => u.Username).ToList();
        Assert.Equal(new[] { "admin", "caja" }, usuarios.Select(u => u.Username));
        Assert.All(usuarios, u => Assert.True(u.VerificarPassword("1234")));
        // Salted: the same password is stored under two different hashes, and neither the other
        // word nor the stored hash itself opens the account.
        Assert.NotEqual(usuarios[0].PasswordHash, usuarios[1].PasswordHash);
        Assert.All(usuarios, u => Assert.False(u.VerificarPassword("admin") || u.VerificarPassword(u.PasswordHash)));
        Assert.DoesNotContain(usuarios, u => u.TieneHashAntiguo);

        // A database made before salting still logs in with its unsalted SHA-256 hash, which the
        // login then replaces.
        var antiguo = new Usuario { PasswordHash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("1234"))) };
        Assert.True(antiguo.TieneHashAntiguo && antiguo.VerificarPassword("1234"));
        Assert.False(antiguo.VerificarPassword("12345") || new Usuario().VerificarPassword(""));
    }
}
