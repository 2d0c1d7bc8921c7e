/*
 * Turns sales, returns, cash-session closings and test requests into printed output through
 * System.Drawing printing. Thermal receipts are built as plain text lines padded to a fixed column
 * count (32 for "58mm", 42 otherwise) by the Generar* methods and the alignment helpers.
 * EnviarADocumentoImpresion then draws those lines one per row on a single page. Labels and A4
 * pages are drawn directly at fixed coordinates inside their own PrintPage handlers. Methods
 * taking an optional configuration read it from the database when it is null, and a blank or
 * "Default" printer name keeps the system default printer. Errors raised while printing are caught
 * and shown in a message box instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ZalmeTro.Data;
using ZalmeTro.Models;
using FontStyle = System.Drawing.FontStyle;

namespace ZalmeTro.Services
{
    /// <summary>
    /// Holds no state; every member is static, so callers need no setup beyond a reachable
    /// configuration source.
    /// </summary>
    public static class PrintService
    {
        /// <summary>
        /// Footer shared by the receipts and the A4 pages. Because it is const, App.VersionString
        /// must be a compile-time constant, and the text is fixed when this assembly is built.
        /// </summary>
        private const string SuiteVersionFooter = "LORVOTRO Suite v" + App.VersionString + " - www.suite.example";

        /// <summary>
        /// Obtiene la lista de impresoras instaladas en Windows.
        /// </summary>
        public static List<string> GetImpresorasInstaladas()
        {
            // "Default" goes first, so a selector always has at least one entry. The print methods
            // treat that exact name, like a blank one, as leaving the system default printer in
            // place.
            var lista = new List<string> { "Default" };
            // If enumerating installed printers throws, the exception is swallowed and the list
            // keeps "Default" plus any names added before the failure.
            try
            {
                foreach (string impresora in PrinterSettings.InstalledPrinters)
                {
                    lista.Add(impresora);
                }
            }
            catch { }
            return lista;
        }

        /// <summary>
        /// Imprime un ticket térmico de venta por defecto (wrapper de compatibilidad).
        /// </summary>
        public static void ImprimirTicket(Venta venta, ConfiguracionComercio? config = null)
        {
            // Keeps existing callers working and behaves exactly like ImprimirTicketVenta.
            ImprimirTicketVenta(venta, config);
        }

        public static void ImprimirTicketVenta(Venta venta, ConfiguracionComercio? config = null)
        {
            // Passing a config avoids a database read per print. When it is null, ObtenerConfig
            // supplies one and never returns null.
            if (config == null) config = ObtenerConfig();
            // Lines are built outside EnviarADocumentoImpresion's try block, so an exception while
            // building them reaches the caller instead of the warning dialog.
            List<string> lineas = GenerarLineasTicketVenta(venta, config);
            // Receipts go to the ticket printer. A print failure shows a warning dialog there and
            // is not rethrown here.
            EnviarADocumentoImpresion(lineas, config.ImpresoraTickets);
        }

        public static void ImprimirTicketDevolucion(Venta venta, ConfiguracionComercio? config = null)
        {
            if (config == null) config = ObtenerConfig();
            // Same flow as a sale receipt but with the return layout.
            List<string> lineas = GenerarLineasTicketDevolucion(venta, config);
            EnviarADocumentoImpresion(lineas, config.ImpresoraTickets);
        }

        public static void ImprimirArqueoCaja(CajaSesion sesion, List<MovimientoCaja> movs, ConfiguracionComercio? config = null)
        {
            if (config == null) config = ObtenerConfig();
            // The cash-closing summary prints on the same thermal printer as the receipts.
            List<string> lineas = GenerarLineasArqueo(sesion, movs, config);
            EnviarADocumentoImpresion(lineas, config.ImpresoraTickets);
        }

        public static void ImprimirTicketPrueba(ConfiguracionComercio? config = null)
        {
            if (config == null) config = ObtenerConfig();
            // Every line goes through the same helpers as real receipts, so the test shows the
            // true column width. A blank CUIT is replaced by fixed text, while a blank phone or
            // address centers to an empty string that still prints as a blank row.
            var lineas = new List<string>
            {
                CentrarTexto(config.NombreComercio.ToUpperInvariant(), config.AnchoTicket),
                CentrarTexto(!string.IsNullOrWhiteSpace(config.CUIT) ? "CUIT: " + config.CUIT : "RESPONSABLE MONOTRIBUTO / EXENTO", config.AnchoTicket),
                CentrarTexto(!string.IsNullOrWhiteSpace(config.Telefono) ? "TEL: " + config.Telefono : "", config.AnchoTicket),
                CentrarTexto(config.Direccion ?? "", config.AnchoTicket),
                new string('=', GetColumnWidth(config.AnchoTicket)),
                CentrarTexto("*** TICKET DE PRUEBA ***", config.AnchoTicket),
                CentrarTexto("ZALMETRO - TÉRMICA OK", config.AnchoTicket),
                new string('-', GetColumnWidth(config.AnchoTicket)),
                AlinearDerecha($"Fecha: {DateTime.Now:dd/MM/yyyy HH:mm:ss}", GetColumnWidth(config.AnchoTicket)),
                AlinearDerecha($"Impresora: {config.ImpresoraTickets}", GetColumnWidth(config.AnchoTicket)),
                AlinearDerecha($"Ancho Térmico: {config.AnchoTicket}", GetColumnWidth(config.AnchoTicket)),
                new string('=', GetColumnWidth(config.AnchoTicket)),
                CentrarTexto("¡Configuración Correcta!", config.AnchoTicket),
                "",
                CentrarTexto(!string.IsNullOrWhiteSpace(config.PoliticaCambios) ? config.PoliticaCambios : "Cambios dentro de los 30 días", config.AnchoTicket),
                "",
                CentrarTexto(SuiteVersionFooter, config.AnchoTicket),
                "",
                ""
            };
            EnviarADocumentoImpresion(lineas, config.ImpresoraTickets);
        }

        public static void ImprimirEtiquetaVariante(ArticuloVariante v, int copias = 1, ConfiguracionComercio? config = null)
        {
            if (config == null) config = ObtenerConfig();
            
            // A blank setting or "Default" resolves to null, which skips setting PrinterName so
            // the document uses the system default.
            string? printerName = string.IsNullOrWhiteSpace(config.ImpresoraEtiquetas) || config.ImpresoraEtiquetas == "Default" 
                ? null : config.ImpresoraEtiquetas;

            try
            {
                var doc = new PrintDocument();
                if (printerName != null)
                {
                    doc.PrinterSettings.PrinterName = printerName;
                }
                // Values below 1 print one copy. The count is handed to the driver through
                // PrinterSettings rather than by rendering extra pages.
                doc.PrinterSettings.Copies = (short)Math.Max(1, copias);

                // Runs inside doc.Print(), once per page. It renders one page, so the extra copies
                // come from the printer settings.
                doc.PrintPage += (s, ev) =>
                {
                    Graphics? g = ev.Graphics;
                    // Graphics can be null in the event args; the page is then left blank instead
                    // of throwing.
                    if (g == null) return;
                    
                    string descripcion = v.Articulo?.Descripcion ?? "Prenda de Indumentaria";
                    string detalle = $"TALLE: {v.Talle} | COLOR: {v.Color}";
                    // A positive PrecioEspecifico wins, otherwise the article's PrecioVenta,
                    // otherwise 0. N0 formats the number without decimals, using the current
                    // culture's grouping.
                    string precioStr = $"${(v.PrecioEspecifico > 0 ? v.PrecioEspecifico : v.Articulo?.PrecioVenta ?? 0):N0}";
                    // Without a barcode, the Id is zero-padded to six digits; for example, Id 42
                    // prints ART-000042.
                    string code = !string.IsNullOrWhiteSpace(v.CodigoBarras) ? v.CodigoBarras : $"ART-{v.Id:D6}";

                    // Fonts and brush hold GDI handles, released at the end of each page.
                    using Font fontHeader = new Font("Arial", 7f, FontStyle.Bold);
                    using Font fontDesc = new Font("Arial", 8f, FontStyle.Bold);
                    using Font fontMeta = new Font("Arial", 7.5f, FontStyle.Bold);
                    using Font fontPrecio = new Font("Arial", 13.5f, FontStyle.Bold);
                    using Font fontCode = new Font("Lucida Console", 8f, FontStyle.Regular);
                    using Font fontFoot = new Font("Arial", 6f, FontStyle.Italic);
                    using Font fontBarras = new Font("Arial", 9.5f, FontStyle.Bold);
                    using var fondoDetalle = new SolidBrush(Color.FromArgb(240, 240, 245));

                    // Every element is placed at fixed page coordinates inside this 185 by 105
                    // border, with no text measurement.
                    g.DrawRectangle(Pens.Black, 2, 2, 185, 105);
                    g.DrawString(config.NombreComercio.ToUpperInvariant(), fontHeader, Brushes.DarkSlateGray, 6, 5);
                    g.DrawLine(Pens.LightGray, 6, 17, 180, 17);
                    // Cut to 24 characters so the bold description fits the label width. Longer
                    // text is truncated with no ellipsis.
                    g.DrawString(descripcion.Length > 24 ? descripcion.Substring(0, 24) : descripcion, fontDesc, Brushes.Black, 6, 20);
                    g.FillRectangle(fondoDetalle, 6, 35, 175, 16);
                    g.DrawString(detalle, fontMeta, Brushes.DarkSlateBlue, 10, 37);
                    g.DrawString(precioStr, fontPrecio, Brushes.Black, 6, 54);
                    g.DrawString("||| || |||| ||| ||||", fontBarras, Brushes.Black, 6, 74);
                    g.DrawString(code, fontCode, Brushes.Black, 6, 88);
                    g.DrawString("ZALMETRO", fontFoot, Brushes.DarkGray, 90, 92);

                    // Single-page document, so printing ends after this handler.
                    ev.HasMorePages = false;
                };
                doc.Print();
                // Reached only when Print returned without throwing. The printer shown is the raw
                // setting, so a blank setting shows empty quotes and "Default" shows literally.
                MessageBox.Show($"✓ {copias} etiqueta(s) enviada(s) a '{config.ImpresoraEtiquetas}'.", "Impresión de Etiquetas", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Any failure, such as an invalid printer name, is reported in a dialog, and the
                // method returns normally.
                MessageBox.Show("Error imprimiendo etiqueta: " + ex.Message, "Error de Impresión", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public static void ImprimirPruebaEtiquetas(ConfiguracionComercio? config = null)
        {
            // Sample variant built in memory with both prices set, so the label shows
            // PrecioEspecifico. The 31-character description also exercises the 24-character cut,
            // printing "Remera Oversize Algodón " with its trailing space.
            var v = new ArticuloVariante
            {
                Id = 1,
                Talle = "L",
                Color = "Negro",
                CodigoBarras = "7791234567890",
                PrecioEspecifico = 25000m,
                Articulo = new Articulo { Descripcion = "Remera Oversize Algodón Premium", PrecioVenta = 25000m }
            };
            // Passes config through unchanged, so a null config is loaded inside
            // ImprimirEtiquetaVariante.
            ImprimirEtiquetaVariante(v, 1, config);
        }

        public static void ImprimirPruebaA4(ConfiguracionComercio? config = null)
        {
            if (config == null) config = ObtenerConfig();
            // Same printer resolution as the labels, but read from ImpresoraA4.
            string? printerName = string.IsNullOrWhiteSpace(config.ImpresoraA4) || config.ImpresoraA4 == "Default" 
                ? null : config.ImpresoraA4;

            try
            {
                var doc = new PrintDocument();
                if (printerName != null)
                {
                    doc.PrinterSettings.PrinterName = printerName;
                }

                doc.PrintPage += (s, ev) =>
                {
                    Graphics? g = ev.Graphics;
                    if (g == null) return;
                    using Font fontTitle = new Font("Arial", 16f, FontStyle.Bold);
                    using Font fontNormal = new Font("Arial", 10f, FontStyle.Regular);
                    using Font fontBold = new Font("Arial", 10f, FontStyle.Bold);

                    // Everything is drawn at fixed positions: text starts at x 50, rules span to x
                    // 750, and the footer sits at y 1010.
                    g.DrawString(config.NombreComercio.ToUpperInvariant(), fontTitle, Brushes.DarkBlue, 50, 50);
                    g.DrawString($"CUIT: {config.CUIT} | Teléfono: {config.Telefono} | Dirección: {config.Direccion}", fontNormal, Brushes.Black, 50, 80);
                    g.DrawLine(Pens.Gray, 50, 105, 750, 105);
                    g.DrawString("HOJA DE PRUEBA DE IMPRESIÓN A4 / DOCUMENTOS", fontBold, Brushes.Black, 50, 120);
                    g.DrawString($"Fecha: {DateTime.Now:dd/MM/yyyy HH:mm:ss}", fontNormal, Brushes.Black, 50, 145);
                    g.DrawString($"Impresora Asignada: {config.ImpresoraA4}", fontNormal, Brushes.Black, 50, 165);
                    g.DrawString("Esta hoja certifica que la impresora de documentos y reportes ejecutivos está configurada correctamente en ZalmeTro.", fontNormal, Brushes.Black, 50, 195);
                    g.DrawLine(Pens.LightGray, 50, 1000, 750, 1000);
                    g.DrawString(SuiteVersionFooter + " • Software de Gestión y Punto de Venta", fontNormal, Brushes.Gray, 50, 1010);

                    ev.HasMorePages = false;
                };
                doc.Print();
                MessageBox.Show($"✓ Hoja de prueba A4 enviada a '{config.ImpresoraA4}'.", "Impresora A4", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error imprimiendo hoja A4: " + ex.Message, "Error A4", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The summary figures come from the parameters, not from the list. The header therefore
        /// shows whatever the caller computed, even when only part of the list is printed.
        /// </summary>
        public static void ImprimirReporteVentasA4(DateTime desde, DateTime hasta, List<Venta> ventas, decimal totalVentas, decimal ganancia, int tickets, ConfiguracionComercio? config = null)
        {
            if (config == null) config = ObtenerConfig();
            string? printerName = string.IsNullOrWhiteSpace(config.ImpresoraA4) || config.ImpresoraA4 == "Default" 
                ? null : config.ImpresoraA4;

            try
            {
                var doc = new PrintDocument();
                if (printerName != null)
                {
                    doc.PrinterSettings.PrinterName = printerName;
                }

                doc.PrintPage += (s, ev) =>
                {
                    Graphics? g = ev.Graphics;
                    if (g == null) return;
                    using Font fontTitle = new Font("Arial", 15f, FontStyle.Bold);
                    using Font fontNormal = new Font("Arial", 9f, FontStyle.Regular);
                    using Font fontBold = new Font("Arial", 9.5f, FontStyle.Bold);
                    using Font fontMicro = new Font("Arial", 8.5f, FontStyle.Regular);
                    using Font fontTotalFila = new Font("Arial", 8.5f, FontStyle.Bold);
                    // The brush holds a GDI handle and is released at the end of the page, like
                    // the fonts above it.
                    using var fondoResumen = new SolidBrush(Color.FromArgb(245, 247, 250));

                    g.DrawString(config.NombreComercio.ToUpperInvariant(), fontTitle, Brushes.DarkSlateBlue, 40, 40);
                    g.DrawString($"REPORTE EJECUTIVO DE VENTAS ({desde:dd/MM/yyyy} al {hasta:dd/MM/yyyy})", fontBold, Brushes.Black, 40, 68);
                    g.DrawString($"CUIT: {config.CUIT} | Tel: {config.Telefono} | Emisión: {DateTime.Now:dd/MM/yyyy HH:mm}", fontNormal, Brushes.Gray, 40, 88);
                    g.DrawLine(Pens.Black, 40, 108, 760, 108);

                    g.FillRectangle(fondoResumen, 40, 115, 720, 45);
                    g.DrawRectangle(Pens.LightGray, 40, 115, 720, 45);
                    // The average divides the total by the ticket count only when tickets > 0; for
                    // example, 150000 over 4 tickets prints 37500. With zero tickets it prints 0
                    // instead of dividing by zero.
                    g.DrawString($"TOTAL FACTURADO: ${totalVentas:N0}   |   TICKETS: {tickets}   |   TICKET PROMEDIO: ${(tickets > 0 ? totalVentas / tickets : 0):N0}   |   GANANCIA ESTIMADA: ${ganancia:N0}", fontBold, Brushes.Black, 50, 128);

                    // Header x positions (40, 130, 250, 430, 570, 680) match the data rows below,
                    // so moving a column means changing both places.
                    float rowY = 175;
                    g.DrawString("NRO TICKET", fontBold, Brushes.Black, 40, rowY);
                    g.DrawString("FECHA / HORA", fontBold, Brushes.Black, 130, rowY);
                    g.DrawString("CLIENTE", fontBold, Brushes.Black, 250, rowY);
                    g.DrawString("MEDIO PAGO", fontBold, Brushes.Black, 430, rowY);
                    g.DrawString("TOTAL", fontBold, Brushes.Black, 570, rowY);
                    g.DrawString("ESTADO", fontBold, Brushes.Black, 680, rowY);
                    rowY += 18;
                    g.DrawLine(Pens.Black, 40, rowY, 760, rowY);
                    rowY += 6;

                    // Only the first 38 sales are listed on this single page. Rows start at y 199
                    // and step by 18, so the 38th lands at y 865, above the footer line at 1030.
                    // The 1000 check stops the loop early only if rows grow taller or the cap is
                    // raised.
                    foreach (var v in ventas.Take(38))
                    {
                        string cliente = v.Cliente?.NombreCompleto ?? "Consumidor Final";
                        // The client name is cut to 22 characters so it stays left of the payment
                        // column at x 430.
                        if (cliente.Length > 22) cliente = cliente.Substring(0, 22);

                        g.DrawString(v.NumeroTicket, fontMicro, Brushes.Black, 40, rowY);
                        g.DrawString(v.FechaHora.ToString("dd/MM/yy HH:mm"), fontMicro, Brushes.Black, 130, rowY);
                        g.DrawString(cliente, fontMicro, Brushes.Black, 250, rowY);
                        g.DrawString(v.MetodoPago, fontMicro, Brushes.Black, 430, rowY);
                        g.DrawString($"${v.Total:N0}", fontTotalFila, Brushes.DarkGreen, 570, rowY);
                        // Only rows whose Estado is exactly "Devolucion" are drawn in red.
                        g.DrawString(v.Estado, fontMicro, v.Estado == "Devolucion" ? Brushes.Red : Brushes.Black, 680, rowY);
                        rowY += 18;
                        if (rowY > 1000) break;
                    }

                    g.DrawLine(Pens.Gray, 40, 1030, 760, 1030);
                    g.DrawString(SuiteVersionFooter + " • Software POS & Gestión Comercial", fontNormal, Brushes.Gray, 40, 1040);

                    ev.HasMorePages = false;
                };
                doc.Print();
                MessageBox.Show($"✓ Reporte de ventas A4 enviado a '{config.ImpresoraA4}'.", "Reporte A4", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al imprimir reporte A4: " + ex.Message, "Error A4", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #region Métodos de Soporte de Renderizado

        /// <summary>
        /// Reads the first configuration row with a short-lived context, disposed before returning.
        /// An empty table or any database error yields a new default ConfiguracionComercio, so
        /// callers never get null.
        /// </summary>
        private static ConfiguracionComercio ObtenerConfig()
        {
            try
            {
                using var context = new AppDbContext();
                return context.Configuraciones.FirstOrDefault() ?? new ConfiguracionComercio();
            }
            catch
            {
                return new ConfiguracionComercio();
            }
        }

        private static void EnviarADocumentoImpresion(List<string> lineas, string nombreImpresora)
        {
            try
            {
                var doc = new PrintDocument();
                // Same printer rule as the other methods: blank or "Default" keeps the system
                // default.
                if (!string.IsNullOrWhiteSpace(nombreImpresora) && nombreImpresora != "Default")
                {
                    doc.PrinterSettings.PrinterName = nombreImpresora;
                }

                doc.PrintPage += (s, ev) =>
                {
                    Graphics? g = ev.Graphics;
                    if (g == null) return;
                    
                    // Both widths use the same 8.5 pt font. Only the column count from
                    // GetColumnWidth distinguishes them.
                    using Font fontTicket = new Font("Lucida Console", 8.5f, FontStyle.Regular);
                    
                    float x = 5f;
                    float y = 10f;
                    // Row height is the font height plus 2 units, measured against the printer's
                    // Graphics so it follows the device.
                    float lineH = fontTicket.GetHeight(g) + 2f;

                    // All lines go on one page with no page-break check. Lines below the printable
                    // area are not carried to a second page.
                    foreach (var linea in lineas)
                    {
                        g.DrawString(linea, fontTicket, Brushes.Black, x, y);
                        y += lineH;
                    }

                    ev.HasMorePages = false;
                };
                doc.Print();
            }
            catch (Exception ex)
            {
                // Shown as a warning and swallowed, so the calling Imprimir method returns
                // normally even when nothing printed.
                MessageBox.Show("No se pudo imprimir en '" + nombreImpresora + "':\n" + ex.Message, "Aviso de Impresión", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Builds the sale receipt as strings already padded to the column count. The header leaves
        /// out the CUIT, address and phone lines when they are blank.
        /// </summary>
        private static List<string> GenerarLineasTicketVenta(Venta venta, ConfiguracionComercio config)
        {
            int width = GetColumnWidth(config.AnchoTicket);
            var lineas = new List<string>();

            lineas.Add(CentrarTexto(config.NombreComercio.ToUpperInvariant(), config.AnchoTicket));
            if (!string.IsNullOrWhiteSpace(config.CUIT)) lineas.Add(CentrarTexto("CUIT: " + config.CUIT, config.AnchoTicket));
            if (!string.IsNullOrWhiteSpace(config.Direccion)) lineas.Add(CentrarTexto(config.Direccion, config.AnchoTicket));
            if (!string.IsNullOrWhiteSpace(config.Telefono)) lineas.Add(CentrarTexto("Tel: " + config.Telefono, config.AnchoTicket));

            lineas.Add(new string('=', width));
            lineas.Add(AlinearDerecha("TICKET NRO: #" + venta.NumeroTicket, width));
            lineas.Add(AlinearDerecha($"FECHA: {venta.FechaHora:dd/MM/yyyy HH:mm}", width));

            // A missing client or user falls back to fixed names. Trim removes outer spaces before
            // right-aligning.
            string cliente = (venta.Cliente?.NombreCompleto ?? "Consumidor Final").Trim();
            lineas.Add(AlinearDerecha("CLIENTE: " + cliente, width));

            string vendedor = (venta.Usuario?.NombreCompleto ?? "Vendedor").Trim();
            lineas.Add(AlinearDerecha("ATENDIÓ: " + vendedor, width));

            lineas.Add(new string('-', width));
            lineas.Add(AlinearColumnas("CANT/PRENDA", "TOTAL", width));
            lineas.Add(new string('-', width));

            foreach (var det in venta.Detalles)
            {
                string desc = $"{det.Descripcion} [{det.Talle}/{det.Color}]";
                // Leaves 12 columns for the quantity and prices: the description keeps 20
                // characters at width 32 and 30 at width 42. The "{Cantidad} x " prefix is added
                // after the cut.
                if (desc.Length > width - 12) desc = desc.Substring(0, width - 12);
                lineas.Add($"{det.Cantidad} x {desc}");
                // Second line per item: the unit price indented on the left, the subtotal on the
                // right.
                lineas.Add(AlinearColumnas($"  @ ${det.PrecioUnitario:N0}", $"${det.Subtotal:N0}", width));
            }

            lineas.Add(new string('-', width));

            // Subtotal and discount lines appear only when a discount exists; otherwise TOTAL
            // stands alone.
            if (venta.DescuentoMonto > 0)
            {
                lineas.Add(AlinearColumnas("SUBTOTAL:", $"${venta.Subtotal:N0}", width));
                lineas.Add(AlinearColumnas("DESCUENTO:", $"-${venta.DescuentoMonto:N0}", width));
            }

            lineas.Add(AlinearColumnas("TOTAL:", $"${venta.Total:N0}", width));
            lineas.Add(new string('=', width));

            lineas.Add(AlinearColumnas("FORMA DE PAGO:", venta.MetodoPago, width));
            // The tendered amount and change appear only for "Efectivo" sales with a positive
            // amount entered. Vuelto is read from the sale, not computed here.
            if (venta.MontoEntregado > 0 && venta.MetodoPago == "Efectivo")
            {
                lineas.Add(AlinearColumnas("PAGÓ CON:", $"${venta.MontoEntregado:N0}", width));
                lineas.Add(AlinearColumnas("SU VUELTO:", $"${venta.Vuelto:N0}", width));
            }

            lineas.Add("");
            // Blank configuration text falls back to a fixed message. CentrarTexto cuts anything
            // longer than the column count, so a long footer or policy loses its tail.
            string foot = !string.IsNullOrWhiteSpace(config.MensajePieTicket) ? config.MensajePieTicket : "¡Muchas gracias por su compra!";
            lineas.Add(CentrarTexto(foot, config.AnchoTicket));
            lineas.Add("");
            lineas.Add(CentrarTexto("POLÍTICAS DE CAMBIO:", config.AnchoTicket));
            string change = !string.IsNullOrWhiteSpace(config.PoliticaCambios) ? config.PoliticaCambios : "Cambios dentro de los 30 días con este ticket y prenda sin uso.";
            lineas.Add(CentrarTexto(change, config.AnchoTicket));
            lineas.Add("");
            lineas.Add(CentrarTexto(SuiteVersionFooter, config.AnchoTicket));
            lineas.Add("");
            lineas.Add("");

            return lineas;
        }

        /// <summary>
        /// Return receipt. Unlike the sale receipt, it omits the address, discount and cash-change
        /// lines and prints the sale's Total as the amount refunded.
        /// </summary>
        private static List<string> GenerarLineasTicketDevolucion(Venta venta, ConfiguracionComercio config)
        {
            int width = GetColumnWidth(config.AnchoTicket);
            var lineas = new List<string>();

            lineas.Add(CentrarTexto(config.NombreComercio.ToUpperInvariant(), config.AnchoTicket));
            if (!string.IsNullOrWhiteSpace(config.CUIT)) lineas.Add(CentrarTexto("CUIT: " + config.CUIT, config.AnchoTicket));
            if (!string.IsNullOrWhiteSpace(config.Telefono)) lineas.Add(CentrarTexto("Tel: " + config.Telefono, config.AnchoTicket));

            lineas.Add(new string('=', width));
            lineas.Add(CentrarTexto("*** COMPROBANTE DE DEVOLUCIÓN ***", config.AnchoTicket));
            lineas.Add(new string('-', width));

            lineas.Add(AlinearDerecha("REF. TICKET: #" + venta.NumeroTicket, width));
            // The issue date is the time of printing, not the original sale time.
            lineas.Add(AlinearDerecha($"FECHA EMISIÓN: {DateTime.Now:dd/MM/yyyy HH:mm}", width));

            string cliente = (venta.Cliente?.NombreCompleto ?? "Consumidor Final").Trim();
            lineas.Add(AlinearDerecha("CLIENTE: " + cliente, width));

            string vendedor = (venta.Usuario?.NombreCompleto ?? "Vendedor").Trim();
            lineas.Add(AlinearDerecha("ATENDIÓ: " + vendedor, width));

            lineas.Add(new string('-', width));
            lineas.Add(AlinearColumnas("PRENDAS DEVUELTAS", "MONTO", width));
            lineas.Add(new string('-', width));

            foreach (var det in venta.Detalles)
            {
                string desc = $"{det.Descripcion} [{det.Talle}/{det.Color}]";
                if (desc.Length > width - 12) desc = desc.Substring(0, width - 12);
                lineas.Add($"{det.Cantidad} x {desc}");
                lineas.Add(AlinearColumnas($"  @ ${det.PrecioUnitario:N0}", $"${det.Subtotal:N0}", width));
            }

            lineas.Add(new string('-', width));
            lineas.Add(AlinearColumnas("TOTAL REINTEGRADO:", $"${venta.Total:N0}", width));
            lineas.Add(AlinearColumnas("FORMA DE REINTEGRO:", venta.MetodoPago, width));
            lineas.Add(new string('=', width));
            lineas.Add("");
            lineas.Add(CentrarTexto("Prendas reintegradas a stock correctamente", config.AnchoTicket));
            lineas.Add(CentrarTexto("Comprobante de anulación y cambio", config.AnchoTicket));
            lineas.Add("");
            lineas.Add(CentrarTexto(SuiteVersionFooter, config.AnchoTicket));
            lineas.Add("");
            lineas.Add("");

            return lineas;
        }

        /// <summary>
        /// Closing receipt built entirely from the totals stored on the session.
        /// </summary>
        private static List<string> GenerarLineasArqueo(CajaSesion sesion, List<MovimientoCaja> movs, ConfiguracionComercio config)
        {
            int width = GetColumnWidth(config.AnchoTicket);
            var lineas = new List<string>();

            lineas.Add(CentrarTexto(config.NombreComercio.ToUpperInvariant(), config.AnchoTicket));
            // Unlike the sale receipt, a blank CUIT or phone still adds a line, which CentrarTexto
            // turns into an empty row.
            lineas.Add(CentrarTexto(!string.IsNullOrWhiteSpace(config.CUIT) ? "CUIT: " + config.CUIT : "", config.AnchoTicket));
            lineas.Add(CentrarTexto(!string.IsNullOrWhiteSpace(config.Telefono) ? "Tel: " + config.Telefono : "", config.AnchoTicket));

            lineas.Add(new string('=', width));
            lineas.Add(CentrarTexto("*** CIERRE DE CAJA / ARQUEO Z ***", config.AnchoTicket));
            lineas.Add(new string('-', width));

            lineas.Add(AlinearDerecha($"SESIÓN NRO: #{sesion.Id}", width));
            lineas.Add(AlinearDerecha($"CAJERO: {sesion.UsuarioApertura?.NombreCompleto ?? "Vendedor"}", width));
            lineas.Add(AlinearDerecha($"APERTURA: {sesion.FechaApertura:dd/MM/yyyy HH:mm}", width));
            // The closing time printed is the moment of printing.
            lineas.Add(AlinearDerecha($"CIERRE:   {DateTime.Now:dd/MM/yyyy HH:mm}", width));
            lineas.Add(new string('-', width));

            lineas.Add(AlinearColumnas("FONDO INICIAL:", $"${sesion.MontoInicial:N0}", width));
            lineas.Add(AlinearColumnas("(+) VTAS EFECTIVO:", $"${sesion.TotalVentasEfectivo:N0}", width));
            lineas.Add(AlinearColumnas("(+) VTAS TARJETA:", $"${sesion.TotalVentasTarjeta:N0}", width));
            lineas.Add(AlinearColumnas("(+) VTAS TRANSF/QR:", $"${sesion.TotalVentasTransferencia:N0}", width));
            lineas.Add(AlinearColumnas("(+) VTAS CTA CTE:", $"${sesion.TotalVentasCuentaCorriente:N0}", width));
            
            // Sales total is summed here from the four payment-type totals; for example, 100 cash
            // + 200 card + 50 transfer + 0 account prints 350. Expected cash, real cash and the
            // difference below are printed as stored, not recalculated.
            decimal totTodas = sesion.TotalVentasEfectivo + sesion.TotalVentasTarjeta + sesion.TotalVentasTransferencia + sesion.TotalVentasCuentaCorriente;
            lineas.Add(new string('-', width));
            lineas.Add(AlinearColumnas("TOTAL VENTAS:", $"${totTodas:N0}", width));
            lineas.Add(new string('-', width));

            lineas.Add(AlinearColumnas("(+) INGRESOS CAJA:", $"${sesion.TotalIngresosVarios:N0}", width));
            lineas.Add(AlinearColumnas("(-) EGRESOS/PAGOS:", $"${sesion.TotalEgresosVarios:N0}", width));
            lineas.Add(new string('-', width));

            lineas.Add(AlinearColumnas("EFECTIVO ESPERADO:", $"${sesion.MontoCierreEfectivoEsperado:N0}", width));
            lineas.Add(AlinearColumnas("EFECTIVO REAL:", $"${sesion.MontoCierreEfectivoReal:N0}", width));
            lineas.Add(AlinearColumnas("DIFERENCIA:", $"${sesion.DiferenciaEfectivo:N0}", width));

            lineas.Add(new string('=', width));
            lineas.Add("");
            lineas.Add(CentrarTexto("FIRMA RESPONSABLE: ________________", config.AnchoTicket));
            lineas.Add("");
            lineas.Add(CentrarTexto(SuiteVersionFooter, config.AnchoTicket));
            lineas.Add("");
            lineas.Add("");

            return lineas;
        }

        /// <summary>
        /// Only the exact value "58mm" selects 32 columns. Any other value, including null or
        /// "80mm", gives 42.
        /// </summary>
        private static int GetColumnWidth(string ancho) => ancho == "58mm" ? 32 : 42;

        /// <summary>
        /// Centers by padding on the left only; for example, a 10-character text at 32 columns gets
        /// 11 spaces and no trailing padding. Blank text returns an empty string, and text at or
        /// over the width is cut to the width.
        /// </summary>
        private static string CentrarTexto(string texto, string ancho)
        {
            if (string.IsNullOrWhiteSpace(texto)) return "";
            int width = GetColumnWidth(ancho);
            if (texto.Length >= width) return texto.Substring(0, width);
            int esp = (width - texto.Length) / 2;
            return new string(' ', esp) + texto;
        }

        /// <summary>
        /// Pads on the left to exactly width characters; for example, a 20-character text at width
        /// 32 gets 12 spaces. Blank text returns empty, and longer text keeps only its first width
        /// characters, dropping the end.
        /// </summary>
        private static string AlinearDerecha(string texto, int width)
        {
            if (string.IsNullOrWhiteSpace(texto)) return "";
            if (texto.Length >= width) return texto.Substring(0, width);
            return texto.PadLeft(width);
        }

        /// <summary>
        /// Puts izq at the left edge and der at the right edge; for example, "TOTAL:" and a
        /// 6-character amount at 32 columns are separated by 20 spaces. When the two together fill
        /// or exceed the width, a single space joins them. The line then runs past the width and
        /// nothing is truncated.
        /// </summary>
        private static string AlinearColumnas(string izq, string der, int anchoTotal)
        {
            int espacio = anchoTotal - izq.Length - der.Length;
            if (espacio <= 0) return izq + " " + der;
            return izq + new string(' ', espacio) + der;
        }

        #endregion
    }
}
