/*
 * Lets the user find a sale by typing a ticket number or by picking one of the 25 newest sales in
 * a grid, then opens DetalleVentaDialog for it. The search tries an exact ticket number first,
 * then the sale Id if the text is numeric, then any ticket containing the text. Each time a detail
 * dialog returns true, HuboCambios is set and the grid reloads; the Close button hands that flag
 * back as DialogResult.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ZalmeTro.Data;
using Microsoft.EntityFrameworkCore;

namespace ZalmeTro.Views.Dialogs
{
    public partial class BuscarTicketDialog : Window
    {
        /// <summary>
        /// Once set to true, it stays true for the life of the dialog, so a single change made in
        /// any opened detail is enough for the caller to see it.
        /// </summary>
        public bool HuboCambios { get; private set; } = false;

        public BuscarTicketDialog()
        {
            InitializeComponent();
            CargarVentasRecientes();
            // Focus is set on Loaded so that typing goes straight into the search box.
            Loaded += (s, e) => TxtBuscarTicket.Focus();
        }

        private void CargarVentasRecientes()
        {
            try
            {
                // A new context per load, disposed at the end, so each refresh reads current data.
                using var db = new AppDbContext();

                // Buscar sesión activa para priorizar las ventas de la caja actual
                var sesionActiva = db.CajaSesiones.FirstOrDefault(s => s.Estado == "Abierta");

                var rawVentas = db.Ventas
                    .Include(v => v.Cliente)
                    .AsQueryable();

                if (sesionActiva != null)
                {
                    // With an open session, keeps sales tied to it or dated since it opened. With
                    // none, every sale qualifies.
                    rawVentas = rawVentas.Where(v => v.CajaSesionId == sesionActiva.Id || v.FechaHora >= sesionActiva.FechaApertura);
                }

                var recientes = rawVentas
                    .OrderByDescending(v => v.FechaHora)
                    .Take(25)
                    .ToList();

                GridVentasRecientes.ItemsSource = recientes;
            }
            catch { /* Silencioso */ }
        }

        private void TxtBuscarTicket_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter reuses the button handler, so both paths share the same validation and
                // search.
                BtnBuscar_Click(sender, e);
            }
            else if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        private void BtnBuscar_Click(object sender, RoutedEventArgs e)
        {
            string txt = TxtBuscarTicket.Text.Trim();
            if (string.IsNullOrWhiteSpace(txt))
            {
                MessageBox.Show("Por favor ingrese el número de ticket a buscar.", "Aviso", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            try
            {
                using var db = new AppDbContext();

                // Example: "#00045" becomes "00045"; if no ticket equals that, 45 is tried as an
                // Id, and only then a ticket containing "00045".
                string clean = txt.Replace("#", "").Trim();

                // 1. Buscar exacto
                var venta = db.Ventas.FirstOrDefault(v => v.NumeroTicket == clean);

                // 2. Fallback a ID si es numérico
                if (venta == null && int.TryParse(clean, out int idVenta))
                {
                    // Because the Id lookup runs before the substring match, "45" finds sale Id 45
                    // even when some ticket number contains "45".
                    venta = db.Ventas.FirstOrDefault(v => v.Id == idVenta);
                }

                // 3. Por último, un ticket que contenga el texto
                if (venta == null)
                {
                    // No ordering is applied, so when several tickets contain the text, whichever
                    // row the query yields first is opened.
                    venta = db.Ventas.FirstOrDefault(v => v.NumeroTicket.Contains(clean));
                }

                if (venta == null)
                {
                    MessageBox.Show($"No se encontró ningún comprobante con el número '{txt}'.", "Ticket no encontrado", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                AbrirDetalle(venta.Id);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al buscar ticket: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void GridVentasRecientes_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Nothing happens when no row is selected.
            if (GridVentasRecientes.SelectedItem is ZalmeTro.Models.Venta venta)
            {
                AbrirDetalle(venta.Id);
            }
        }

        private void BtnVerSeleccionado_Click(object sender, RoutedEventArgs e)
        {
            if (GridVentasRecientes.SelectedItem is ZalmeTro.Models.Venta venta)
            {
                AbrirDetalle(venta.Id);
            }
            else
            {
                // With no row selected, this falls back to the typed search, which warns if the
                // box is empty.
                BtnBuscar_Click(sender, e);
            }
        }

        private void AbrirDetalle(int ventaId)
        {
            var detalle = new DetalleVentaDialog(ventaId) { Owner = this };
            // Only a true result counts as a change; false or null leaves the flag as it was.
            if (detalle.ShowDialog() == true)
            {
                HuboCambios = true;
                CargarVentasRecientes(); // Refrescar por si hubo devoluciones
                // No cerramos este diálogo para que el usuario pueda consultar otro ticket si quiere
            }
        }

        private void BtnCerrar_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = HuboCambios;
            this.Close();
        }
    }
}
