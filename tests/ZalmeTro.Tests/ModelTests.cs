using ZalmeTro.Models;

namespace ZalmeTro.Tests;

public class ModelTests
{
    [Fact]
    public void VariantWithoutItsOwnPriceSellsAtTheArticlePrice()
    {
        var articulo = new Articulo { PrecioVenta = 19000m };

        Assert.Equal(19000m, new ArticuloVariante { Articulo = articulo }.PrecioFinal);
        Assert.Equal(15000m, new ArticuloVariante { Articulo = articulo, PrecioEspecifico = 15000m }.PrecioFinal);
    }

    [Fact]
    public void ListColumnsCountActiveVariantsOnly()
    {
        var articulo = new Articulo
        {
            Variantes =
            {
                new ArticuloVariante { Talle = "S", Color = "Negro", StockActual = 3 },
                new ArticuloVariante { Talle = "M", Color = "Negro", StockActual = 2 },
                new ArticuloVariante { Talle = "L", Color = "Rojo", StockActual = 5, Activo = false }
            }
        };

        Assert.Equal((5, "S, M", "Negro"), (articulo.StockTotal, articulo.TallesDisponibles, articulo.ColoresDisponibles));
        foreach (var v in articulo.Variantes) v.Activo = false;
        Assert.Equal((0, "-", "-"), (articulo.StockTotal, articulo.TallesDisponibles, articulo.ColoresDisponibles));
    }
}
