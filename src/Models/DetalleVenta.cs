using System.ComponentModel.DataAnnotations.Schema;

namespace ZalmeTro.Models
{
    /// <summary>
    /// One line of a sale. The garment's text is copied so the ticket still reads the same if the
    /// article changes later.
    /// </summary>
    public class DetalleVenta
    {
        public int Id { get; set; }
        public int VentaId { get; set; }
        public Venta? Venta { get; set; }

        /// <summary>
        /// Null when the line has no variant; such lines are not restocked on a return.
        /// </summary>
        public int? ArticuloVarianteId { get; set; }
        public string Descripcion { get; set; } = string.Empty;
        public string Talle { get; set; } = string.Empty;
        public string Color { get; set; } = string.Empty;
        public string CodigoBarras { get; set; } = string.Empty;

        public int Cantidad { get; set; }
        public decimal PrecioUnitario { get; set; }

        [NotMapped]
        public decimal Subtotal => Cantidad * PrecioUnitario;
    }
}
