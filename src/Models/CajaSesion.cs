/*
 * Holds a cash register session, with its opening data, sales totals per payment method,
 * miscellaneous income and expense totals and closing counts, plus the individual cash movements
 * tied to it. The totals and closing figures are plain settable values that nothing here computes,
 * apart from one derived sum.
 */
using System;
using System.Collections.Generic;

namespace ZalmeTro.Models
{
    public class CajaSesion
    {
        public int Id { get; set; }
        
        /// <summary>
        /// Defaults to the local clock at the moment the object is constructed, not when it is
        /// saved.
        /// </summary>
        public DateTime FechaApertura { get; set; } = DateTime.Now;
        public DateTime? FechaCierre { get; set; }
        
        public string Estado { get; set; } = "Abierta"; // Abierta / Cerrada
        
        public int UsuarioAperturaId { get; set; }
        public Usuario? UsuarioApertura { get; set; }
        
        public decimal MontoInicial { get; set; } = 0;
        
        public decimal TotalVentasEfectivo { get; set; } = 0;
        public decimal TotalVentasTarjeta { get; set; } = 0;
        public decimal TotalVentasTransferencia { get; set; } = 0;
        /// <summary>
        /// A read-only sum with no setter; for example, 1200 by card plus 800 by transfer gives
        /// 2000.
        /// </summary>
        public decimal TotalVentasTarjetaYTransferencia => TotalVentasTarjeta + TotalVentasTransferencia;
        public decimal TotalVentasCuentaCorriente { get; set; } = 0;
        
        public decimal TotalIngresosVarios { get; set; } = 0;
        public decimal TotalEgresosVarios { get; set; } = 0;
        
        public decimal MontoCierreEfectivoEsperado { get; set; } = 0;
        public decimal MontoCierreEfectivoReal { get; set; } = 0;
        public decimal DiferenciaEfectivo { get; set; } = 0; // Real - Esperado
        
        public string Observaciones { get; set; } = string.Empty;
        
        public List<MovimientoCaja> Movimientos { get; set; } = new List<MovimientoCaja>();
    }

    public class MovimientoCaja
    {
        public int Id { get; set; }
        public int CajaSesionId { get; set; }
        public CajaSesion? CajaSesion { get; set; }
        
        public DateTime FechaHora { get; set; } = DateTime.Now;
        public string Tipo { get; set; } = "Egreso"; // Ingreso / Egreso
        public string Concepto { get; set; } = string.Empty;
        public decimal Monto { get; set; } = 0;
        public string MetodoPago { get; set; } = "Efectivo"; // Efectivo / Transferencia / Tarjeta
        
        public int UsuarioId { get; set; }
        public Usuario? Usuario { get; set; }
        
        /// <summary>
        /// Nullable, so a movement can exist without any sale id.
        /// </summary>
        public int? VentaId { get; set; }
    }
}
