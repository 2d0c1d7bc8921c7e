/*
 * Prepares and prints barcode labels for active garment variants. Loading queries active variants
 * of active articles together with their article and brand, applies the text filter, and rebuilds
 * the row list with every row selected and set to one copy; changing the filter reloads. Bulk
 * commands set the selection of every row or set copies from current stock. Printing takes the
 * selected rows, asks for a printer once, reads the label size from the chosen format and sends
 * one rendered visual per copy, using the shop name from the stored settings.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using ZalmeTro.Data;
using ZalmeTro.Models;
using ZalmeTro.Services;

namespace ZalmeTro.ViewModels
{
    /// <summary>
    /// One printable row per variant, filled from the database. Only selection and copy count
    /// notify the view when they change.
    /// </summary>
    public class EtiquetaItemRow : ViewModelBase
    {
        public int VarianteId { get; set; }
        public string CodigoEstilo { get; set; } = string.Empty;
        public string Descripcion { get; set; } = string.Empty;
        public string Marca { get; set; } = string.Empty;
        public string Talle { get; set; } = string.Empty;
        public string Color { get; set; } = string.Empty;
        public string CodigoBarras { get; set; } = string.Empty;
        public decimal Precio { get; set; }
        public int StockActual { get; set; }

        private bool _seleccionado = true;
        public bool Seleccionado
        {
            get => _seleccionado;
            set => SetProperty(ref _seleccionado, value);
        }

        private int _copias = 1;
        public int Copias
        {
            get => _copias;
            // Copies never go below 1: entering 0 or a negative number stores 1.
            set => SetProperty(ref _copias, Math.Max(1, value));
        }
    }

    public class EtiquetasViewModel : ViewModelBase
    {
        private readonly MainViewModel _main;

        private string _filtro = string.Empty;
        public string Filtro
        {
            get => _filtro;
            set { if (SetProperty(ref _filtro, value)) CargarArticulosParaEtiquetar(); }
        }

        /// <summary>
        /// Printing parses this value as width, x, height and mm. The default gives a 50 by 30
        /// label.
        /// </summary>
        private string _formatoSeleccionado = "50x30mm";
        public string FormatoSeleccionado
        {
            get => _formatoSeleccionado;
            set => SetProperty(ref _formatoSeleccionado, value);
        }

        public ObservableCollection<EtiquetaItemRow> ListaEtiquetas { get; } = new();

        public ICommand SeleccionarTodosCommand { get; }
        public ICommand DeseleccionarTodosCommand { get; }
        public ICommand CopiasPorStockCommand { get; }
        public ICommand ImprimirEtiquetasCommand { get; }

        public EtiquetasViewModel(MainViewModel main)
        {
            _main = main;
            SeleccionarTodosCommand = new RelayCommand(() =>
            {
                foreach (var i in ListaEtiquetas) i.Seleccionado = true;
            });
            DeseleccionarTodosCommand = new RelayCommand(() =>
            {
                foreach (var i in ListaEtiquetas) i.Seleccionado = false;
            });
            CopiasPorStockCommand = new RelayCommand(() =>
            {
                // Stock of 0 or less still gives one copy, e.g. stock 4 gives 4 copies and stock
                // -2 gives 1.
                foreach (var i in ListaEtiquetas) i.Copias = Math.Max(1, i.StockActual);
            });
            ImprimirEtiquetasCommand = new RelayCommand(ImprimirEtiquetas);
        }

        public void CargarArticulosParaEtiquetar()
        {
            try
            {
                using var db = new AppDbContext();
                var query = db.ArticuloVariantes.Include(v => v.Articulo).ThenInclude(a => a.Marca)
                    .Where(v => v.Activo && v.Articulo != null && v.Articulo.Activo).AsQueryable();
                var txt = Filtro.ToLower().Trim();

                if (!string.IsNullOrWhiteSpace(txt))
                {
                    // The barcode is matched by plain containment on the stored text, while
                    // description and color are matched without regard to case. Size must equal
                    // the whole filter, so "m" finds size M but not ML.
                    query = query.Where(v => v.CodigoBarras.Contains(txt) ||
                                             (v.Articulo != null && v.Articulo.Descripcion.ToLower().Contains(txt)) ||
                                             v.Talle.ToLower() == txt ||
                                             v.Color.ToLower().Contains(txt));
                }

                // The earlier filter excludes variants without an article, which the
                // null-forgiving operator in the ordering relies on.
                var variantes = query.OrderBy(v => v.Articulo!.Descripcion).ThenBy(v => v.Talle).ToList();
                ListaEtiquetas.Clear();
                foreach (var v in variantes)
                {
                    ListaEtiquetas.Add(new EtiquetaItemRow
                    {
                        VarianteId = v.Id,
                        CodigoEstilo = v.Articulo?.CodigoEstilo ?? "",
                        Descripcion = v.Articulo?.Descripcion ?? "",
                        Marca = v.Articulo?.Marca?.Nombre ?? "",
                        Talle = v.Talle,
                        Color = v.Color,
                        CodigoBarras = v.CodigoBarras,
                        Precio = v.PrecioFinal,
                        StockActual = v.StockActual,
                        Copias = 1,
                        Seleccionado = true
                    });
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al cargar las prendas para etiquetas: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void ImprimirEtiquetas()
        {
            // Only the rows the user left selected are printed.
            var aImprimir = ListaEtiquetas.Where(i => i.Seleccionado && i.Copias > 0).ToList();
            if (!aImprimir.Any())
            {
                MessageBox.Show("Seleccione al menos una prenda para imprimir etiquetas.", "Aviso", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                var printDialog = new PrintDialog();
                // Cancelling the printer dialog prints nothing and shows no message.
                if (printDialog.ShowDialog() == true)
                {
                    using var db = new AppDbContext();
                    // With no settings row, a default object supplies the shop name.
                    var config = db.Configuraciones.FirstOrDefault() ?? new ConfiguracionComercio();
                    // The format reads width x height in millimetres, e.g. "50x30mm" gives 50 x 30.
                    var medidas = FormatoSeleccionado.Replace("mm", "").Split('x');
                    // Parsing with the invariant culture keeps '.' as the decimal separator, so a
                    // size such as 40.5 reads the same under any regional setting.
                    double ancho = double.Parse(medidas[0], System.Globalization.CultureInfo.InvariantCulture);
                    double alto = double.Parse(medidas[1], System.Globalization.CultureInfo.InvariantCulture);

                    // One printed visual per copy, so a row with 2 copies prints twice.
                    foreach (var row in aImprimir)
                    {
                        // One label description is built per row and reused for each of its
                        // copies.
                        var item = new BarcodeLabelItem
                        {
                            NombreComercio = config.NombreComercio,
                            Descripcion = row.Descripcion,
                            Marca = row.Marca,
                            Talle = row.Talle,
                            Color = row.Color,
                            Precio = row.Precio,
                            CodigoBarras = row.CodigoBarras,
                            Copias = row.Copias
                        };
                        for (int i = 0; i < row.Copias; i++)
                        {
                            printDialog.PrintVisual(BarcodeLabelService.RenderLabelVisual(item, ancho, alto), $"Etiqueta {row.CodigoBarras}");
                        }
                    }

                    // The total counts every copy, e.g. rows with 3 and 2 copies report 5 labels.
                    MessageBox.Show($"✓ Se han enviado {aImprimir.Sum(s => s.Copias)} etiquetas a la impresora.", "Impresión Iniciada", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al imprimir etiquetas: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
