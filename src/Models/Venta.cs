using System;
using System.Collections.Generic;

namespace ZalmeTro.Models
{
    /// <summary>
    /// One ticket. The Monto fields split Total by payment method; MontoEntregado and Vuelto are
    /// the cash handed over and the change given.
    /// </summary>
    public class Venta
    {
        public int Id { get; set; }
        public string NumeroTicket { get; set; } = string.Empty;
        public DateTime FechaHora { get; set; } = DateTime.Now;

        public int? ClienteId { get; set; }
        public Cliente? Cliente { get; set; }

        public int UsuarioId { get; set; }
        public Usuario? Usuario { get; set; }

        public int CajaSesionId { get; set; }

        public decimal Subtotal { get; set; }
        public decimal DescuentoPorcentaje { get; set; }
        public decimal DescuentoMonto { get; set; }
        public decimal Total { get; set; }

        public string MetodoPago { get; set; } = "Efectivo"; // Efectivo / Tarjeta / Transferencia / Mixto / Cuenta Corriente
        public decimal MontoEfectivo { get; set; }
        public decimal MontoTarjeta { get; set; }
        public decimal MontoTransferencia { get; set; }
        public decimal MontoCuentaCorriente { get; set; }
        public decimal MontoEntregado { get; set; }
        public decimal Vuelto { get; set; }

        public string Estado { get; set; } = "Completada"; // Completada / Anulada / Devolucion
        public string Observaciones { get; set; } = string.Empty;

        public List<DetalleVenta> Detalles { get; set; } = new List<DetalleVenta>();
    }
}
