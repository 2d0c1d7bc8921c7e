/*
 * Checks that removing a parent row through AppDbContext also deletes its child rows: an article's
 * variants, a sale's detail lines and a cash session's movements. The rows are created in one
 * context and removed in a second one that never loaded the children.
 */
using ZalmeTro.Data;
using ZalmeTro.Models;

namespace ZalmeTro.Tests;

public class CascadeDeleteTests
{
    [Fact]
    public void DeletingAnArticleSaleOrSessionDeletesItsChildren()
    {
        TestEnvironment.DeleteDatabase();
        TestEnvironment.RunStartup();
        using (var db = new AppDbContext())
        {
            var usuario = db.Usuarios.First();
            var sesion = new CajaSesion { UsuarioAperturaId = usuario.Id };
            sesion.Movimientos.Add(new MovimientoCaja { Concepto = "Fondo", Monto = 100, UsuarioId = usuario.Id });
            db.CajaSesiones.Add(sesion);
            db.SaveChanges();
            // The sale needs the session's generated Id, so the session is saved first.
            var venta = new Venta { NumeroTicket = "T-1", UsuarioId = usuario.Id, CajaSesionId = sesion.Id };
            venta.Detalles.Add(new DetalleVenta { Descripcion = "Remera", Cantidad = 1, PrecioUnitario = 100 });
            db.Ventas.Add(venta);
            db.SaveChanges();
        }

        // Each parent is removed without loading its children, so the database's own rules act.
        using (var db = new AppDbContext())
        {
            db.Articulos.Remove(db.Articulos.Single(a => a.CodigoEstilo == "REM-OVS-01"));
            db.Ventas.Remove(db.Ventas.Single());
            db.CajaSesiones.Remove(db.CajaSesiones.Single());
            db.SaveChanges();
        }

        using var check = new AppDbContext();
        // Startup seeds 30 variants and the removed article REM-OVS-01 owned 8 of them, which
        // leaves 22.
        Assert.Equal(30 - 8, check.ArticuloVariantes.Count());
        Assert.Empty(check.DetalleVentas);
        Assert.Empty(check.MovimientosCaja);
    }
}
