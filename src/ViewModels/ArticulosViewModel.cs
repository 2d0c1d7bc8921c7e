/*
 * Lists active articles for browsing, filtering, soft deletion and Excel export. CargarArticulos
 * fills the category and brand filter lists, each headed by an "all" entry with Id 0, and then
 * calls AplicarFiltros. Changing FiltroTexto, CategoriaFiltro or MarcaFiltro also calls
 * AplicarFiltros, which rebuilds ArticulosLista with a new query. Deleting marks the selected
 * article inactive and refreshes the list. Export writes every active variant of every active
 * article, whatever filters are set. Each operation opens its own short-lived AppDbContext and
 * reports exceptions in a message box.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using ZalmeTro.Data;
using ZalmeTro.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using ClosedXML.Excel;

namespace ZalmeTro.ViewModels
{
    public class ArticulosViewModel : ViewModelBase
    {
        private readonly MainViewModel _main;
        /// <summary>
        /// Starts empty rather than null, so the first AplicarFiltros call can lowercase and trim
        /// it and then adds no text condition.
        /// </summary>
        private string _filtroTexto = string.Empty;
        /// <summary>
        /// A null value or the sentinel with Id 0 means no category filter; the same rule holds for
        /// _marcaFiltro.
        /// </summary>
        private Categoria? _categoriaFiltro;
        private Marca? _marcaFiltro;
        private Articulo? _articuloSeleccionado;

        // Colecciones observables
        public ObservableCollection<Articulo> ArticulosLista { get; } = new ObservableCollection<Articulo>();
        /// <summary>
        /// After loading, index 0 holds the "Todas las Categorías" sentinel, followed by the active
        /// categories sorted by name; Marcas has the same layout.
        /// </summary>
        public ObservableCollection<Categoria> Categorias { get; } = new ObservableCollection<Categoria>();
        public ObservableCollection<Marca> Marcas { get; } = new ObservableCollection<Marca>();

        // Propiedades Vinculadas
        public string FiltroTexto
        {
            get => _filtroTexto;
            set
            {
                // SetProperty returns true only when the value actually changed, so assigning the
                // same text again does not start another database query.
                if (SetProperty(ref _filtroTexto, value))
                {
                    AplicarFiltros();
                }
            }
        }

        public Categoria? CategoriaFiltro
        {
            get => _categoriaFiltro;
            set
            {
                if (SetProperty(ref _categoriaFiltro, value))
                {
                    AplicarFiltros();
                }
            }
        }

        public Marca? MarcaFiltro
        {
            get => _marcaFiltro;
            set
            {
                if (SetProperty(ref _marcaFiltro, value))
                {
                    AplicarFiltros();
                }
            }
        }

        public Articulo? ArticuloSeleccionado
        {
            get => _articuloSeleccionado;
            set => SetProperty(ref _articuloSeleccionado, value);
        }

        // Comandos
        public System.Windows.Input.ICommand RecargarCommand { get; }
        public System.Windows.Input.ICommand ExportarExcelCommand { get; }
        public System.Windows.Input.ICommand EliminarArticuloCommand { get; }

        public ArticulosViewModel(MainViewModel main)
        {
            _main = main;
            RecargarCommand = new RelayCommand(CargarArticulos);
            ExportarExcelCommand = new RelayCommand(ExportarCatalogoExcel);
            EliminarArticuloCommand = new RelayCommand(EliminarArticulo);
        }

        /// <summary>
        /// Must run before the filter combos have anything to choose from; the article list itself
        /// is filled by the AplicarFiltros call at the end.
        /// </summary>
        public void CargarArticulos()
        {
            try
            {
                using var db = new AppDbContext();

                // Cargar catálogos de filtros
                var cats = db.Categorias.Where(c => c.Activo).OrderBy(c => c.Nombre).ToList();
                var mars = db.Marcas.Where(m => m.Activo).OrderBy(m => m.Nombre).ToList();

                Categorias.Clear();
                // The sentinel is created in memory and never added to the context, so it is not
                // saved; its Id of 0 fails the Id > 0 test in AplicarFiltros, which is how "all"
                // turns off the filter.
                Categorias.Add(new Categoria { Id = 0, Nombre = "Todas las Categorías" });
                foreach (var c in cats) Categorias.Add(c);

                Marcas.Clear();
                Marcas.Add(new Marca { Id = 0, Nombre = "Todas las Marcas" });
                foreach (var m in mars) Marcas.Add(m);

                // Aplicar filtro inicial
                AplicarFiltros();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al cargar el catálogo: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Rebuilds ArticulosLista from the database on every call, so each change to text,
        /// category or brand runs a fresh query. An exception is shown and leaves the previous list
        /// on screen.
        /// </summary>
        public void AplicarFiltros()
        {
            try
            {
                using var db = new AppDbContext();
                var query = db.Articulos
                    .Include(a => a.Categoria)
                    .Include(a => a.Marca)
                    .Include(a => a.Variantes)
                    .Where(a => a.Activo).AsQueryable();

                // 1. Filtro de Categoría
                if (CategoriaFiltro != null && CategoriaFiltro.Id > 0)
                {
                    // EF translates the captured CategoriaFiltro.Id into a query parameter, so the
                    // value used is the one current when the query runs.
                    query = query.Where(a => a.CategoriaId == CategoriaFiltro.Id);
                }

                // 2. Filtro de Marca
                if (MarcaFiltro != null && MarcaFiltro.Id > 0)
                {
                    query = query.Where(a => a.MarcaId == MarcaFiltro.Id);
                }

                // 3. Filtro de texto (descripción, estilo o cualquier SKU/barcode de sus variantes)
                string txt = FiltroTexto.ToLower().Trim();
                if (!string.IsNullOrWhiteSpace(txt))
                {
                    // An article matches if its description or style code contains the text, or if
                    // any variant matches. The variant's barcode is compared without lowercasing,
                    // SKU and color use contains, and Talle must equal the whole text. For
                    // example, "m" matches size "M" but not "ML".
                    query = query.Where(a => 
                        a.Descripcion.ToLower().Contains(txt) || 
                        a.CodigoEstilo.ToLower().Contains(txt) || 
                        a.Variantes.Any(v => 
                            v.CodigoBarras.Contains(txt) || 
                            v.SKU.ToLower().Contains(txt) || 
                            v.Talle.ToLower() == txt || 
                            v.Color.ToLower().Contains(txt)));
                }

                var resultadosFiltrados = query.OrderBy(a => a.Descripcion).ToList();

                // Cleared and refilled in place, because the collection property is get-only and
                // the view stays bound to this same instance.
                ArticulosLista.Clear();
                foreach (var r in resultadosFiltrados)
                {
                    ArticulosLista.Add(r);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al filtrar prendas: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void EliminarArticulo()
        {
            // With nothing selected, the method returns before asking for confirmation.
            if (ArticuloSeleccionado == null) return;

            var confirm = MessageBox.Show($"¿Desea dar de baja la prenda '{ArticuloSeleccionado.Descripcion}' y todas sus variantes de talle/color?", "Confirmar Baja", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (confirm != MessageBoxResult.Yes) return;

            try
            {
                using var db = new AppDbContext();
                // Looks the article up again by Id in a fresh context, because the selected
                // instance was loaded by a context that has already been disposed.
                var art = db.Articulos.FirstOrDefault(a => a.Id == ArticuloSeleccionado.Id);
                if (art != null)
                {
                    // Soft delete: AplicarFiltros and the export both filter on Activo, so the
                    // article disappears from both. Its variants are not changed here.
                    art.Activo = false; 
                    db.SaveChanges();
                    AplicarFiltros();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al eliminar: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void ExportarCatalogoExcel()
        {
            try
            {
                // The suggested file name ends with today's date as year, month and day digits.
                // The filter limits the dialog to .xlsx files.
                var sfd = new SaveFileDialog
                {
                    Filter = "Archivo Excel (*.xlsx)|*.xlsx",
                    FileName = $"Catalogo_Prendas_LORVOTRO_{DateTime.Now:yyyyMMdd}.xlsx"
                };

                // ShowDialog returns a nullable bool. Only true continues, so cancelling the
                // dialog writes nothing and shows no message.
                if (sfd.ShowDialog() == true)
                {
                    using var wb = new XLWorkbook();
                    var ws = wb.Worksheets.Add("Prendas y Variantes");

                    // Cabeceras
                    ws.Cell(1, 1).Value = "Código Estilo";
                    ws.Cell(1, 2).Value = "Descripción";
                    ws.Cell(1, 3).Value = "Marca";
                    ws.Cell(1, 4).Value = "Categoría";
                    ws.Cell(1, 5).Value = "Talle";
                    ws.Cell(1, 6).Value = "Color";
                    ws.Cell(1, 7).Value = "Código de Barras";
                    ws.Cell(1, 8).Value = "Stock Actual";
                    ws.Cell(1, 9).Value = "Precio Costo";
                    ws.Cell(1, 10).Value = "Precio Venta";

                    // Row 1 holds the headers written above, so data starts at row 2 and row
                    // advances once per variant written.
                    int row = 2;
                    using var db = new AppDbContext();
                    // Loads the full active catalog with marca, categoría and variantes
                    // eager-loaded, so the loops below run no further queries.
                    var todosArticulos = db.Articulos
                        .Include(a => a.Marca)
                        .Include(a => a.Categoria)
                        .Include(a => a.Variantes)
                        .Where(a => a.Activo)
                        .ToList();

                    foreach (var art in todosArticulos)
                    {
                        // Writes one row per active variant and repeats the article's columns on
                        // each row. An article with no active variants produces no row at all.
                        foreach (var v in art.Variantes.Where(v => v.Activo))
                        {
                            ws.Cell(row, 1).Value = art.CodigoEstilo;
                            ws.Cell(row, 2).Value = art.Descripcion;
                            // A missing brand or category is written as an empty cell rather than
                            // failing.
                            ws.Cell(row, 3).Value = art.Marca?.Nombre ?? "";
                            ws.Cell(row, 4).Value = art.Categoria?.Nombre ?? "";
                            ws.Cell(row, 5).Value = v.Talle;
                            ws.Cell(row, 6).Value = v.Color;
                            ws.Cell(row, 7).Value = v.CodigoBarras;
                            ws.Cell(row, 8).Value = v.StockActual;
                            // The cost comes from the article and is the same for all of its
                            // variants, while the sale price comes from each variant's
                            // PrecioFinal.
                            ws.Cell(row, 9).Value = art.PrecioCosto;
                            ws.Cell(row, 10).Value = v.PrecioFinal;
                            row++;
                        }
                    }

                    // Column widths are fitted only after every row is written, so that all values
                    // are measured.
                    ws.Columns().AdjustToContents();
                    wb.SaveAs(sfd.FileName);
                    MessageBox.Show("✓ Catálogo exportado a Excel exitosamente.", "Éxito", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al exportar: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
