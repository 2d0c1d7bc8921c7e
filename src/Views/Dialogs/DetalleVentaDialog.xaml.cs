/*
 * Shows one sale, loaded by id with its customer, user and detail lines, and lets the operator
 * reprint its ticket or register a full return. The constructor loads the sale into _venta, and
 * both button handlers work from it. The return handler reloads the sale in a fresh context,
 * restocks the variants, records a cash outflow in the open cash session, lowers the customer's
 * account balance and marks the sale returned. It saves all of this in one call and then prints a
 * return receipt. Failures are shown in message boxes instead of being thrown.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.EntityFrameworkCore;
using ZalmeTro.Data;
using ZalmeTro.Models;

namespace ZalmeTro.Views.Dialogs
{
    public partial class DetalleVentaDialog : Window
    {
        /// <summary>
        /// Holds the id given by the caller; the return handler uses _venta.Id instead.
        /// </summary>
        private readonly int _ventaId;
        /// <summary>
        /// Stays null when the sale is not found or the lookup throws, which is why every handler
        /// checks it first.
        /// </summary>
        private Venta _venta = null!;

        /// <summary>
        /// InitializeComponent must run before CargarVenta, because CargarVenta writes into the
        /// named controls.
        /// </summary>
        public DetalleVentaDialog(int ventaId)
        {
            InitializeComponent();
            _ventaId = ventaId;
            CargarVenta();
        }

        private void CargarVenta()
        {
            try
            {
                // The context is disposed when the method ends, so the grid is bound to detached
                // Venta and Detalles objects.
                using var context = new AppDbContext();
                _venta = context.Ventas
                    .Include(v => v.Cliente)
                    .Include(v => v.Usuario)
                    .Include(v => v.Detalles)
                    .FirstOrDefault(v => v.Id == _ventaId);

                // When the sale is missing the window closes as soon as it is shown, so the caller's
                // ShowDialog returns instead of failing on a window closed in the constructor.
                if (_venta == null)
                {
                    MessageBox.Show("No se encontró la venta seleccionada.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    Loaded += (s, e) => Close();
                    return;
                }

                TxtTituloTicket.Text = "🧾 Comprobante Ticket #" + _venta.NumeroTicket;
                TxtFechaCajero.Text = $"Fecha: {_venta.FechaHora:dd/MM/yyyy HH:mm} | Cajero: {_venta.Usuario?.NombreCompleto ?? "Vendedor"}";

                // A cancelled or returned sale gets different badge colours and a disabled return
                // button; any other state keeps the XAML defaults.
                if (_venta.Estado == "Anulada" || _venta.Estado == "Devolucion")
                {
                    BadgeEstado.Background = new SolidColorBrush(Color.FromRgb(254, 226, 226));
                    TxtEstado.Foreground = new SolidColorBrush(Color.FromRgb(239, 68, 68));
                    TxtEstado.Text = "❌ ANULADA / DEVUELTA";
                    BtnDevolver.IsEnabled = false;
                }

                TxtCliente.Text = _venta.Cliente?.NombreCompleto ?? "Consumidor Final";
                TxtMedioPago.Text = _venta.MetodoPago;
                // N0 formats with no decimals and culture group separators, so 15300.4 shows as
                // "15,300" under en-US; the total and grand total show the same value.
                TxtTotal.Text = $"${_venta.Total:N0}";
                TxtGranTotal.Text = $"${_venta.Total:N0}";

                // If either field is positive, both are shown: an amount of 500 with a percent of
                // 0 gives "Descuento aplicado: $500 (0%)".
                if (_venta.DescuentoMonto > 0 || _venta.DescuentoPorcentaje > 0)
                {
                    TxtDescuentoInfo.Text = $"Descuento aplicado: ${_venta.DescuentoMonto:N0} ({_venta.DescuentoPorcentaje:0.##}%)";
                }
                else
                {
                    TxtDescuentoInfo.Text = "Sin descuentos aplicados.";
                }

                TxtObservaciones.Text = string.IsNullOrEmpty(_venta.Observaciones) ? "Sin observaciones" : _venta.Observaciones;
                GridDetalles.ItemsSource = _venta.Detalles;
            }
            catch (Exception ex)
            {
                // After a failure the window stays open with whatever fields were already filled
                // in.
                MessageBox.Show("Error al cargar venta: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnReimprimir_Click(object sender, RoutedEventArgs e)
        {
            if (_venta != null)
            {
                // Passes null as the second argument, whereas the return receipt gets the store
                // configuration.
                Services.PrintService.ImprimirTicket(_venta, null);
                MessageBox.Show($"✓ Ticket #{_venta.NumeroTicket} enviado a la impresora de tickets.", "Reimpresión Exitosa", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void BtnDevolver_Click(object sender, RoutedEventArgs e)
        {
            if (_venta == null) return;

            var result = MessageBox.Show(
                $"¿Desea registrar la DEVOLUCIÓN TOTAL del Ticket #{_venta.NumeroTicket} por ${_venta.Total:N0}?\n\n" +
                "• Todas las prendas se reintegrarán automáticamente al stock en sus respectivos talles y colores.\n" +
                "• Si la venta fue en Efectivo, se registrará el egreso correspondiente en la caja del turno.",
                "Confirmar Devolución / Cambio",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            // Any answer other than Yes, including closing the box, cancels the return.
            if (result != MessageBoxResult.Yes) return;

            try
            {
                // This context tracks every entity changed below, so a single SaveChanges persists
                // them all together.
                using var context = new AppDbContext();
                var ventaDb = context.Ventas.Include(v => v.Detalles).FirstOrDefault(v => v.Id == _venta.Id);
                if (ventaDb == null) return;
                // The stored state is checked again, so a sale returned meanwhile from another
                // dialog is not restocked and refunded a second time.
                if (ventaDb.Estado == "Anulada" || ventaDb.Estado == "Devolucion")
                {
                    MessageBox.Show($"El Ticket #{ventaDb.NumeroTicket} ya fue anulado o devuelto.", "Aviso", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // 1. Reintegrar stock
                foreach (var det in ventaDb.Detalles)
                {
                    // Detail lines without a variant id are not restocked.
                    if (det.ArticuloVarianteId.HasValue)
                    {
                        var av = context.ArticuloVariantes.FirstOrDefault(x => x.Id == det.ArticuloVarianteId.Value);
                        if (av != null)
                        {
                            av.StockActual += det.Cantidad;
                        }
                    }
                }

                // 2. Registrar salida de efectivo en caja si corresponde
                var caja = context.CajaSesiones.FirstOrDefault(c => c.Estado == "Abierta");
                // With no open session, no cash outflow is recorded, but the return still goes
                // ahead.
                if (caja != null)
                {
                    if (ventaDb.MontoEfectivo > 0 || ventaDb.MetodoPago == "Efectivo")
                    {
                        // The cash portion is refunded when it is positive; otherwise a
                        // cash-method sale refunds its Total. For example, Efectivo with
                        // MontoEfectivo 0 and a Total of 8000 gives 8000, and a mixed payment with
                        // MontoEfectivo 3000 gives 3000.
                        decimal montoDevuelto = ventaDb.MontoEfectivo > 0 ? ventaDb.MontoEfectivo : ventaDb.Total;
                        context.MovimientosCaja.Add(new MovimientoCaja
                        {
                            CajaSesionId = caja.Id,
                            FechaHora = DateTime.Now,
                            Tipo = "Egreso",
                            Concepto = "Devolución / Anulación Ticket #" + ventaDb.NumeroTicket,
                            Monto = montoDevuelto,
                            // The dialog has no logged-in user, so the refund is recorded under
                            // the user who opened the session.
                            UsuarioId = caja.UsuarioAperturaId
                        });
                        // Keeps the session's running outflow total in step with the movement just
                        // added.
                        caja.TotalEgresosVarios += montoDevuelto;
                    }
                }

                // 3. Descontar de cuenta corriente
                if (ventaDb.ClienteId.HasValue && ventaDb.MontoCuentaCorriente > 0)
                {
                    var c = context.Clientes.FirstOrDefault(x => x.Id == ventaDb.ClienteId.Value);
                    if (c != null)
                    {
                        c.SaldoCuentaCorriente -= ventaDb.MontoCuentaCorriente;
                        // The balance is clamped at zero: a balance of 2000 minus an account
                        // portion of 5000 becomes 0, not -3000.
                        if (c.SaldoCuentaCorriente < 0) c.SaldoCuentaCorriente = 0;
                    }
                }

                // 4. Marcar venta como Devolucion
                ventaDb.Estado = "Devolucion";
                // Overwrites any earlier observations on the sale.
                ventaDb.Observaciones = $"Devolución procesada el {DateTime.Now:dd/MM/yyyy HH:mm}";

                // If saving throws, nothing is printed and the catch reports the error.
                context.SaveChanges();

                // 5. Imprimir comprobante de devolución
                var config = context.Configuraciones.FirstOrDefault() ?? new ConfiguracionComercio();
                // Printing runs after the save, so a print failure lands in the catch even though
                // the return is already stored.
                Services.PrintService.ImprimirTicketDevolucion(ventaDb, config);

                MessageBox.Show($"✓ Devolución del Ticket #{ventaDb.NumeroTicket} procesada con éxito.\n" +
                                "El stock de todas las prendas fue restablecido y se emitió el comprobante de cambio.",
                    "Devolución Exitosa", MessageBoxButton.OK, MessageBoxImage.Information);

                // Lets the caller's ShowDialog return true, so it knows a return was recorded.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al procesar devolución: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnCerrar_Click(object sender, RoutedEventArgs e)
        {
            // Closes without setting DialogResult, so the caller sees no return recorded.
            Close();
        }
    }
}
