using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;

namespace ZalmeTro.Models
{
    /// <summary>
    /// Style-level garment. Stock and barcodes live in its variants.
    /// </summary>
    public class Articulo
    {
        public int Id { get; set; }
        
        public string CodigoEstilo { get; set; } = string.Empty; // Ej: ZARA-VEST-NOV25-01
        public string Descripcion { get; set; } = string.Empty; // Ej: Camisa de Lino Premium
        
        public int? CategoriaId { get; set; }
        public Categoria? Categoria { get; set; }
        
        public int? MarcaId { get; set; }
        public Marca? Marca { get; set; }
        
        public string Temporada { get; set; } = "Todo el año"; // Ej: Verano 2026, Invierno 2026
        public string Genero { get; set; } = "Unisex"; // Unisex, Hombre, Mujer, Niños
        
        public decimal PrecioCosto { get; set; }
        /// <summary>
        /// Stored as a whole percentage, for example 50 means 50 %. Nothing in this class derives
        /// PrecioVenta from it.
        /// </summary>
        public decimal PorcentajeGanancia { get; set; } = 50;
        public decimal PrecioVenta { get; set; }
        public decimal PrecioMayorista { get; set; }
        
        public bool Activo { get; set; } = true;
        public bool PublicarEnTienda { get; set; } = true;
        public bool DestacadoEnTienda { get; set; } = false;
        
        public string FotoUrl { get; set; } = string.Empty;
        
        // Variantes del producto
        public List<ArticuloVariante> Variantes { get; set; } = new List<ArticuloVariante>();
        
        // Propiedades de lectura directa para DataGridTextColumn binding (no mapeadas en BD)
        [NotMapped]
        public string TallesDisponibles => Variantes != null && Variantes.Any(v => v.Activo)
            ? string.Join(", ", Variantes.Where(v => v.Activo).Select(v => v.Talle).Distinct().ToList())
            : "-";
            
        /// <summary>
        /// Same rule as TallesDisponibles: only active variants, duplicates removed, "-" when none
        /// are active.
        /// </summary>
        [NotMapped]
        public string ColoresDisponibles => Variantes != null && Variantes.Any(v => v.Activo)
            ? string.Join(", ", Variantes.Where(v => v.Activo).Select(v => v.Color).Distinct().ToList())
            : "-";

        /// <summary>
        /// Counts only active variants, as the store sync does. Example: active stock 3 plus
        /// inactive stock 2 gives 3.
        /// </summary>
        [NotMapped]
        public int StockTotal => Variantes != null && Variantes.Any(v => v.Activo)
            ? Variantes.Where(v => v.Activo).Sum(v => v.StockActual)
            : 0;
    }

    /// <summary>
    /// One size and colour combination of an Articulo, carrying its own stock and barcode.
    /// </summary>
    public class ArticuloVariante
    {
        public int Id { get; set; }
        public int ArticuloId { get; set; }
        public Articulo? Articulo { get; set; }
        
        public string CodigoBarras { get; set; } = string.Empty;
        public string SKU { get; set; } = string.Empty; // Ej: ZARA-VEST-NOV25-01-M-BLK
        public string Talle { get; set; } = "M"; // XS, S, M, L, XL, XXL, 36, 38, 40, 42...
        public string Color { get; set; } = "Negro";
        
        public int StockActual { get; set; } = 0;
        public int StockMinimo { get; set; } = 2;
        
        public decimal PrecioEspecifico { get; set; } = 0; // Si es 0, hereda el del padre
        public bool Activo { get; set; } = true;
        
        /// <summary>
        /// A price of 0 or less falls back to the parent's PrecioVenta, and gives 0 if Articulo is
        /// not loaded. The store sync applies the same rule.
        /// </summary>
        public decimal PrecioFinal => PrecioEspecifico > 0 ? PrecioEspecifico : (Articulo?.PrecioVenta ?? 0);
        
        /// <summary>
        /// If Articulo is not loaded, the description part comes out empty.
        /// </summary>
        public string DisplayNombre => $"{Articulo?.Descripcion} - Talle: {Talle} | Color: {Color}";

        /// <summary>
        /// A new EAN-13 barcode: "779", nine random digits and the check digit, for which the
        /// digits are weighted 1, 3, 1, 3... from the left. It is not checked against existing
        /// barcodes.
        /// </summary>
        public static string GenerarCodigoBarras(System.Random rng)
        {
            string codigo = "779" + rng.Next(100000000, 999999999);
            int suma = codigo.Select((c, i) => (c - '0') * (i % 2 == 0 ? 1 : 3)).Sum();
            return codigo + (10 - suma % 10) % 10;
        }
    }
}
