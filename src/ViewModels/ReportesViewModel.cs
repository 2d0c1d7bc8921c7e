/*
 * Backs the sales report screen for a chosen date range. It loads the range's sales, fills the
 * history list, computes totals and payment-method sums, ranks garments, groups sales by day and
 * lists low-stock variants. FechaDesde and FechaHasta reload everything whenever their value
 * actually changes, so both the filter commands and bound date pickers drive CargarReportes
 * through those setters. Export and A4 printing work from the already loaded data, while reprint
 * reloads one sale by Id. Each load or reprint opens its own short-lived AppDbContext.
 */
using ZalmeTro.Data;
using ZalmeTro.Models;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ZalmeTro.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;

namespace ZalmeTro.ViewModels;

public class ReportesViewModel : ViewModelBase
{
    private readonly MainViewModel _main;

    private Venta? _ventaSeleccionada;
    public Venta? VentaSeleccionada
    {
        get => _ventaSeleccionada;
        set => SetProperty(ref _ventaSeleccionada, value);
    }

    /// <summary>
    /// Holds every sale in range, including cancelled and returned ones. CSV export and the A4
    /// print use this full list, while the metrics use only the remaining sales.
    /// </summary>
    public ObservableCollection<Venta> HistorialVentas { get; } = new();
    public ObservableCollection<ReporteFilaPrenda> TopPrendas { get; } = new();
    public ObservableCollection<ReporteFilaPrenda> VentasPorDia { get; } = new();
    public ObservableCollection<ArticuloVariante> StockBajo { get; } = new();

    /// <summary>
    /// Field initializers bypass the setter, so the first load happens only at the end of the
    /// constructor.
    /// </summary>
    private DateTime _fechaDesde = DateTime.Today.AddDays(-7);
    public DateTime FechaDesde
    {
        get => _fechaDesde;
        set { if (SetProperty(ref _fechaDesde, value)) CargarReportes(); }
    }

    private DateTime _fechaHasta = DateTime.Today;
    public DateTime FechaHasta
    {
        get => _fechaHasta;
        set { if (SetProperty(ref _fechaHasta, value)) CargarReportes(); }
    }

    // Métricas
    private decimal _totalVentas;
    public decimal TotalVentas { get => _totalVentas; set => SetProperty(ref _totalVentas, value); }

    private decimal _totalGanancia;
    public decimal TotalGanancia { get => _totalGanancia; set => SetProperty(ref _totalGanancia, value); }

    private int _totalTickets;
    public int TotalTickets { get => _totalTickets; set => SetProperty(ref _totalTickets, value); }

    private decimal _ticketPromedio;
    public decimal TicketPromedio { get => _ticketPromedio; set => SetProperty(ref _ticketPromedio, value); }

    private decimal _ventasEfectivo;
    public decimal VentasEfectivo { get => _ventasEfectivo; set => SetProperty(ref _ventasEfectivo, value); }

    private decimal _ventasTarjeta;
    public decimal VentasTarjeta { get => _ventasTarjeta; set => SetProperty(ref _ventasTarjeta, value); }

    private decimal _ventasQr;
    public decimal VentasQr { get => _ventasQr; set => SetProperty(ref _ventasQr, value); }

    private decimal _ventasFiado;
    public decimal VentasFiado { get => _ventasFiado; set => SetProperty(ref _ventasFiado, value); }

    // Comandos
    public ICommand FiltrarHoyCommand { get; }
    public ICommand FiltrarSemanaCommand { get; }
    public ICommand FiltrarMesCommand { get; }
    public ICommand ExportarCsvCommand { get; }
    public ICommand ImprimirA4Command { get; }
    public ICommand ReimprimirTicketCommand { get; }

    public ReportesViewModel(MainViewModel main)
    {
        _main = main;

        // Each filter sets FechaDesde before FechaHasta, and each setter reloads on change. One
        // click can therefore run CargarReportes up to twice, the first time with only the start
        // date updated.
        FiltrarHoyCommand = new RelayCommand(_ =>
        {
            FechaDesde = DateTime.Today;
            FechaHasta = DateTime.Today;
        });

        FiltrarSemanaCommand = new RelayCommand(_ =>
        {
            FechaDesde = DateTime.Today.AddDays(-7);
            FechaHasta = DateTime.Today;
        });

        FiltrarMesCommand = new RelayCommand(_ =>
        {
            // Runs from the first day of the current month through today; on the 18th, for
            // example, this spans 18 days.
            FechaDesde = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            FechaHasta = DateTime.Today;
        });

        ExportarCsvCommand = new RelayCommand(_ => ExportarCsv());

        ImprimirA4Command = new RelayCommand(_ =>
        {
            PrintService.ImprimirReporteVentasA4(FechaDesde, FechaHasta, HistorialVentas.ToList(), TotalVentas, TotalGanancia, TotalTickets);
        });

        ReimprimirTicketCommand = new RelayCommand(p =>
        {
            // The command does nothing unless its parameter is a Venta.
            if (p is Venta v) ReimprimirTicket(v);
        });

        CargarReportes();
    }

    public void CargarReportes()
    {
        try
        {
            using var db = new AppDbContext();
            var desde = FechaDesde.Date;
            // Moves the end to one tick before the next midnight so sales at any time on
            // FechaHasta count. A range from the 3rd to the 3rd covers 00:00 up to
            // 23:59:59.9999999.
            var hasta = FechaHasta.Date.AddDays(1).AddTicks(-1);

            var ventasDbList = db.Ventas
                .Include(v => v.Cliente)
                .Include(v => v.Detalles)
                .Where(v => v.FechaHora >= desde && v.FechaHora <= hasta)
                .OrderByDescending(v => v.FechaHora)
                .ToList();

            HistorialVentas.Clear();
            foreach (var v in ventasDbList) HistorialVentas.Add(v);

            // Sales whose Estado is Anulada or Devolucion stay in the history but are left out of
            // every total, ranking and daily group below.
            var ventasValidas = ventasDbList.Where(v => v.Estado != "Anulada" && v.Estado != "Devolucion").ToList();

            // Métricas
            TotalVentas = ventasValidas.Sum(v => v.Total);
            TotalTickets = ventasValidas.Count;
            // With zero tickets the average is 0 rather than a division by zero.
            TicketPromedio = TotalTickets > 0 ? TotalVentas / TotalTickets : 0;

            // Cash needs an exact match, while the other buckets match substrings. A payment text
            // containing keywords from several buckets adds its total to each, so the four sums
            // need not add up to TotalVentas.
            VentasEfectivo = ventasValidas.Where(v => v.MetodoPago == "Efectivo").Sum(v => v.Total);
            VentasTarjeta = ventasValidas.Where(v => v.MetodoPago.Contains("Tarjeta")).Sum(v => v.Total);
            VentasQr = ventasValidas.Where(v => v.MetodoPago.Contains("Transferencia") || v.MetodoPago.Contains("MP")).Sum(v => v.Total);
            VentasFiado = ventasValidas.Where(v => v.MetodoPago.Contains("Corriente") || v.MetodoPago.Contains("Fiado")).Sum(v => v.Total);

            // Top prendas
            TopPrendas.Clear();
            // Grouping and ranking leave out cancelled and returned sales, like the totals above.
            var groupedPrendas = ventasValidas.SelectMany(v => v.Detalles)
                .GroupBy(it => $"{it.Descripcion} [{it.Talle}/{it.Color}]")
                .Select(g => new ReporteFilaPrenda
                {
                    Concepto = g.Key,
                    Cantidad = g.Sum(x => x.Cantidad),
                    MontoTotal = g.Sum(x => x.Subtotal),
                    Ganancia = g.Sum(x => x.Subtotal * 0.40m)
                })
                .OrderByDescending(x => x.Cantidad)
                .ToList();

            // Rows group by the description, size and colour text, so one article sold in two
            // sizes gives two rows. Profit is estimated as 40% of line subtotals; a 15,000
            // subtotal counts as 6,000. Rows are ranked by units sold, and ties keep the order in
            // which they were first seen.
            foreach (var g in groupedPrendas.Take(25)) TopPrendas.Add(g);
            // Every garment of the valid sales counts, not only the 25 ranked rows.
            TotalGanancia = groupedPrendas.Sum(p => p.Ganancia);

            // Ventas por Día
            VentasPorDia.Clear();
            // One row per calendar day of valid sales; Cantidad counts sales (tickets), not units.
            var groupedDias = ventasValidas.GroupBy(v => v.FechaHora.Date)
                .OrderByDescending(g => g.Key)
                .Select(g => new ReporteFilaPrenda
                {
                    Concepto = g.Key.ToString("dd/MM/yyyy (ddd)"),
                    Cantidad = g.Count(),
                    MontoTotal = g.Sum(x => x.Total),
                    Ganancia = g.Sum(x => x.Total * 0.40m)
                })
                .ToList();
            // Days are listed newest first, and each label uses the current culture's abbreviated
            // weekday name.
            foreach (var d in groupedDias) VentasPorDia.Add(d);

            // Stock Bajo
            StockBajo.Clear();
            // The stock filter runs in the database; sorting by StockActual and the 30-row limit
            // are applied in memory after the first ToList.
            var variantesBajas = db.ArticuloVariantes.Include(v => v.Articulo)
                .Where(v => v.Activo && v.StockActual <= 2)
                .ToList()
                .OrderBy(v => v.StockActual)
                .Take(30)
                .ToList();
            foreach (var v in variantesBajas) StockBajo.Add(v);
        }
        catch (Exception ex)
        {
            // A failure partway leaves each collection as far as it had been refilled before the
            // message is shown.
            MessageBox.Show("Error al cargar reportes: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void ReimprimirTicket(Venta v)
    {
        try
        {
            using var db = new AppDbContext();
            // Reloads the sale with its lines and client from a fresh context instead of printing
            // the listed instance. If no sale has that Id, nothing is printed and no message
            // appears.
            var ventaDb = db.Ventas.Include(x => x.Detalles).Include(x => x.Cliente).FirstOrDefault(x => x.Id == v.Id);
            if (ventaDb != null)
            {
                PrintService.ImprimirTicketVenta(ventaDb);
                MessageBox.Show($"✓ Ticket #{ventaDb.NumeroTicket} enviado a la impresora térmica.", "Reimpresión", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void ExportarCsv()
    {
        if (HistorialVentas.Count == 0)
        {
            MessageBox.Show("No hay datos en el rango seleccionado para exportar.", "ZalmeTro", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        var sfd = new SaveFileDialog
        {
            FileName = $"Reporte_Indumentaria_{FechaDesde:yyyyMMdd}_al_{FechaHasta:yyyyMMdd}.csv",
            Filter = "Archivo CSV (*.csv)|*.csv"
        };

        if (sfd.ShowDialog() == true)
        {
            try
            {
                var sb = new System.Text.StringBuilder();
                // Fields are separated by semicolons and not quoted. Total uses the current
                // culture's default decimal format.
                sb.AppendLine("NroTicket;Fecha;Hora;Cliente;MedioPago;Total");
                foreach (var v in HistorialVentas)
                {
                    var cliente = v.Cliente?.NombreCompleto ?? "Consumidor Final";
                    sb.AppendLine($"{v.NumeroTicket};{v.FechaHora:dd/MM/yyyy};{v.FechaHora:HH:mm};{cliente};{v.MetodoPago};{v.Total}");
                }
                // Encoding.UTF8 writes a byte order mark at the start of the file.
                File.WriteAllText(sfd.FileName, sb.ToString(), System.Text.Encoding.UTF8);
                MessageBox.Show("✓ Reporte exportado exitosamente:\n" + sfd.FileName, "Exportación Exitosa", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al exportar: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
