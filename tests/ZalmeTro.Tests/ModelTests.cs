/*
 * Unit tests on model members that need no database: a variant's PrecioFinal, an article's stock
 * total and its size and colour lists, and the barcode generator.
 */
using ZalmeTro.Models;

namespace ZalmeTro.Tests;

public class ModelTests
{
    [Fact]
    public void VariantWithoutItsOwnPriceSellsAtTheArticlePrice()
    {
        var articulo = new Articulo { PrecioVenta = 19000m };

        Assert.Equal(19000m, new ArticuloVariante { Articulo = articulo }.PrecioFinal);
        // Left unset, PrecioEspecifico gives way to the article's 19000; set to 15000, it takes
        // priority.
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

        // The inactive L/Rojo variant is ignored, so stock is 3 + 2 = 5, sizes read "S, M", and
        // Negro appears once although two variants share it.
        Assert.Equal((5, "S, M", "Negro"), (articulo.StockTotal, articulo.TallesDisponibles, articulo.ColoresDisponibles));
        foreach (var v in articulo.Variantes) v.Activo = false;
        // With no active variant, stock is 0 and both lists show "-" rather than an empty string.
        Assert.Equal((0, "-", "-"), (articulo.StockTotal, articulo.TallesDisponibles, articulo.ColoresDisponibles));
    }

    [Fact]
    public void NewGarmentBarcodesAreEan13WithTheirCheckDigit()
    {
        var rng = new Random();
        for (int n = 0; n < 50; n++)
        {
            // NuevaPrendaDialog and EditarPrendaDialog take each new variant's barcode from here.
            string codigo = ArticuloVariante.GenerarCodigoBarras(rng);
            // The code has thirteen digits: the 779 prefix, nine more digits and the check digit.
            Assert.Matches("^779[0-9]{10}$", codigo);
            // With the check digit, the digits weighted 1, 3, 1, 3... sum to a multiple of 10.
            Assert.Equal(0, codigo.Select((c, i) => (c - '0') * (i % 2 == 0 ? 1 : 3)).Sum() % 10);
        }
    }
}
