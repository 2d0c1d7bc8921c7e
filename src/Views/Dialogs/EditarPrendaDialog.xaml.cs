/*
 * Lets the user edit one stored garment article and its size and colour variants in a modal
 * window, saving everything to the database in a single step. The constructor fills the category
 * and brand combos, then loads the article and its active variants into VariantesLista, which the
 * grid shows. Stock buttons and add and remove actions change only these in-memory variants.
 * BtnGuardar_Click then loads the article again in a new AppDbContext, copies the edited fields
 * and variants onto it, and saves. Each database access opens and disposes its own context, so no
 * entity stays tracked between loading and saving.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ZalmeTro.Data;
using ZalmeTro.Models;
using Microsoft.EntityFrameworkCore;

namespace ZalmeTro.Views.Dialogs
{
    public partial class EditarPrendaDialog : Window
    {
        /// <summary>
        /// Holds the grid's variants, which are detached from any context once CargarDatosPrenda
        /// returns; adding to or removing from it updates the grid without rebinding.
        /// </summary>
        public ObservableCollection<ArticuloVariante> VariantesLista { get; } = new ObservableCollection<ArticuloVariante>();
        private readonly int _articuloId;

        /// <summary>
        /// The combos are filled before the article is loaded so that CargarDatosPrenda can select
        /// the stored category and brand among their items.
        /// </summary>
        public EditarPrendaDialog(int articuloId)
        {
            InitializeComponent();
            _articuloId = articuloId;
            GridVariantes.ItemsSource = VariantesLista;
            CargarCombos();
            CargarDatosPrenda();
        }

        private void CargarCombos()
        {
            try
            {
                using (var db = new AppDbContext())
                {
                    // Only active entries are listed, so an article whose category or brand is
                    // inactive opens with nothing selected in that combo.
                    CmbCategoria.ItemsSource = db.Categorias.Where(c => c.Activo).OrderBy(c => c.Nombre).ToList();
                    CmbCategoria.DisplayMemberPath = "Nombre";
                    CmbCategoria.SelectedValuePath = "Id";

                    CmbMarca.ItemsSource = db.Marcas.Where(m => m.Activo).OrderBy(m => m.Nombre).ToList();
                    CmbMarca.DisplayMemberPath = "Nombre";
                    CmbMarca.SelectedValuePath = "Id";
                }
            }
            catch (Exception ex)
            {
                // The dialog still opens with empty combos; saving then keeps the stored category
                // and brand.
                MessageBox.Show("Error al cargar categorías y marcas: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CargarDatosPrenda()
        {
            try
            {
                using (var db = new AppDbContext())
                {
                    // The variants are loaded together with the article, so the grid can be filled
                    // without a second query.
                    var articulo = db.Articulos
                        .Include(a => a.Categoria)
                        .Include(a => a.Marca)
                        .Include(a => a.Variantes)
                        .FirstOrDefault(a => a.Id == _articuloId);

                    // The window closes as soon as it is shown, so the caller's ShowDialog returns
                    // instead of failing on a window closed in the constructor.
                    if (articulo == null)
                    {
                        MessageBox.Show("No se encontró la prenda seleccionada.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        Loaded += (s, e) => this.Close();
                        // Returning here leaves every field blank, since the window closes once it
                        // is loaded.
                        return;
                    }

                    TxtTituloPrincipal.Text = $"👗 Modificar Prenda: {articulo.Descripcion} ({articulo.CodigoEstilo})";
                    TxtCodigoEstilo.Text = articulo.CodigoEstilo;
                    TxtDescripcion.Text = articulo.Descripcion;
                    CmbCategoria.SelectedValue = articulo.CategoriaId;
                    CmbMarca.SelectedValue = articulo.MarcaId;
                    TxtCosto.Text = articulo.PrecioCosto.ToString("N0");
                    TxtPrecioVenta.Text = articulo.PrecioVenta.ToString("N0");
                    ChkPublicarTienda.IsChecked = articulo.PublicarEnTienda;

                    VariantesLista.Clear();
                    // Inactive variants are never shown, so they cannot be edited here.
                    foreach (var v in articulo.Variantes.Where(v => v.Activo))
                    {
                        VariantesLista.Add(v);
                    }
                    ActualizarResumenStock();
                }
            }
            catch (Exception ex)
            {
                // The window stays open with whatever fields were filled before the failure.
                MessageBox.Show("Error al cargar datos: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ActualizarResumenStock()
        {
            // An empty list gives a total of 0 and a count of 0.
            int stockTotal = VariantesLista.Sum(v => v.StockActual);
            TxtTotalStockHeader.Text = $" (Total: {stockTotal:N0} unidades en {VariantesLista.Count} variantes)";
        }

        private void TxtPrecios_Changed(object sender, TextChangedEventArgs e)
        {
            // TextChanged can fire while InitializeComponent is still building the XAML, before
            // TxtMargen has been assigned.
            if (TxtMargen == null) return;
            // Dots are treated as thousands separators and the comma as the decimal mark, so
            // "15.000" becomes "15000" and "1.234,5" becomes "1234.5" before the invariant-culture
            // parse.
            string costoTexto = (TxtCosto?.Text ?? "0").Replace(".", "").Replace(",", ".");
            string ventaTexto = (TxtPrecioVenta?.Text ?? "0").Replace(".", "").Replace(",", ".");
            
            decimal costo, venta;
            if (decimal.TryParse(costoTexto, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out costo) &&
                decimal.TryParse(ventaTexto, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out venta) &&
                costo > 0)
            {
                // This is markup on cost, not margin on sale price. For example, cost 10000 and
                // sale 15000 give +50.0%. A sale price below cost shows as "-20.0%".
                decimal margen = ((venta - costo) / costo) * 100;
                // The three format sections cover positive, negative and zero values, so a zero
                // markup shows as "+0.0%".
                TxtMargen.Text = $"{margen:+0.0;-0.0;+0.0}%";
            }
            else
            {
                // Unparsable text or a cost of zero or less shows "+0%" rather than dividing by
                // zero.
                TxtMargen.Text = "+0%";
            }
        }

        private void BtnMasUnoTodos_Click(object sender, RoutedEventArgs e)
        {
            foreach (var v in VariantesLista)
            {
                v.StockActual += 1;
            }
            // Refresh re-reads every row so the grid shows the new StockActual values.
            GridVariantes.Items.Refresh();
            ActualizarResumenStock();
        }

        private void BtnMasCincoTodos_Click(object sender, RoutedEventArgs e)
        {
            foreach (var v in VariantesLista)
            {
                v.StockActual += 5;
            }
            GridVariantes.Items.Refresh();
            ActualizarResumenStock();
        }

        private void BtnEliminarVariante_Click(object sender, RoutedEventArgs e)
        {
            // The delete button sits inside a grid row, so its DataContext is that row's variant.
            if (sender is Button btn && btn.DataContext is ArticuloVariante v)
            {
                var res = MessageBox.Show($"¿Desea quitar la variante Talle '{v.Talle}' Color '{v.Color}'?", "Confirmar", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (res == MessageBoxResult.Yes)
                {
                    v.Activo = false; // Desactivamos en base de datos al guardar
                    // A variant that was never saved (Id 0) is simply dropped; a stored one is
                    // deactivated by the save loop, because it is no longer in this list.
                    VariantesLista.Remove(v);
                    ActualizarResumenStock();
                }
            }
        }

        private void BtnAgregarVariante_Click(object sender, RoutedEventArgs e)
        {
            string talle = TxtNuevoTalle.Text.Trim();
            string color = TxtNuevoColor.Text.Trim();
            // Text that does not parse leaves stock at 0, and a negative number is raised to 0.
            int.TryParse(TxtNuevoStock.Text, out int stock);
            if (stock < 0) stock = 0;

            if (string.IsNullOrWhiteSpace(talle) || string.IsNullOrWhiteSpace(color))
            {
                MessageBox.Show("Ingrese un Talle y Color válidos.", "Aviso", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var random = new Random();
            string codigoEstilo = TxtCodigoEstilo.Text.Trim().ToUpper();
            // An EAN-13 code, "779" plus nine random digits and the check digit.
            string codigoBarras = ArticuloVariante.GenerarCodigoBarras(random);
            // The SKU is built as STYLE-SIZE-first three letters of the colour, for example
            // "AB12-M-ROJ". A colour shorter than three characters is used whole, and one already
            // in the grid gets a number, as in "AB12-M-ROJ-2".
            string sku = $"{codigoEstilo}-{talle.ToUpper()}-{color.ToUpper().Substring(0, Math.Min(3, color.Length))}";
            string skuBase = sku;
            // Only the grid's current variants are checked: if "AB12-M-ROJ" and "AB12-M-ROJ-2" are
            // both there, the loop tries -2 and then settles on "AB12-M-ROJ-3".
            for (int n = 2; VariantesLista.Any(x => x.SKU == sku); n++) sku = $"{skuBase}-{n}";

            // The new variant has Id 0, which marks it for insertion when the article is saved.
            var nueva = new ArticuloVariante
            {
                ArticuloId = _articuloId,
                Talle = talle.ToUpper(),
                Color = color,
                StockActual = stock,
                StockMinimo = 2,
                CodigoBarras = codigoBarras,
                SKU = sku,
                Activo = true
            };

            VariantesLista.Add(nueva);
            ActualizarResumenStock();
            TxtNuevoTalle.Text = "";
            TxtNuevoColor.Text = "";
            // The stock box goes back to 3 as the starting amount for the next variant.
            TxtNuevoStock.Text = "3";
        }

        private void BtnGuardar_Click(object sender, RoutedEventArgs e)
        {
            string codigo = TxtCodigoEstilo.Text.Trim();
            string desc = TxtDescripcion.Text.Trim();

            if (string.IsNullOrWhiteSpace(codigo) || string.IsNullOrWhiteSpace(desc))
            {
                MessageBox.Show("El código de estilo y la descripción son obligatorios.", "Validación", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            string costoTexto = (TxtCosto?.Text ?? "0").Replace(".", "").Replace(",", ".");
            string ventaTexto = (TxtPrecioVenta?.Text ?? "0").Replace(".", "").Replace(",", ".");
            // An empty price counts as 0; text that does not parse is refused rather than saved as 0.
            bool costoOk = decimal.TryParse(costoTexto, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal costo) || string.IsNullOrWhiteSpace(costoTexto);
            bool ventaOk = decimal.TryParse(ventaTexto, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal venta) || string.IsNullOrWhiteSpace(ventaTexto);
            if (!costoOk || !ventaOk)
            {
                MessageBox.Show("Ingrese el costo y el precio de venta como números válidos.", "Validación", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                using (var db = new AppDbContext())
                {
                    // The article is loaded again because the grid's variants came from a context
                    // that is already disposed; their values are copied onto these tracked
                    // entities instead.
                    var articulo = db.Articulos.Include(a => a.Variantes).FirstOrDefault(a => a.Id == _articuloId);
                    if (articulo == null)
                    {
                        MessageBox.Show("No se encontró la prenda en la base de datos.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    articulo.CodigoEstilo = codigo.ToUpper();
                    articulo.Descripcion = desc;
                    // If nothing is selected (the combos could not load, or hold no entry for the
                    // stored one), the stored category and brand are kept.
                    articulo.CategoriaId = CmbCategoria.SelectedValue as int? ?? articulo.CategoriaId;
                    articulo.MarcaId = CmbMarca.SelectedValue as int? ?? articulo.MarcaId;
                    articulo.PrecioCosto = costo;
                    articulo.PrecioVenta = venta;
                    // An undetermined check state is saved as published.
                    articulo.PublicarEnTienda = ChkPublicarTienda.IsChecked ?? true;

                    // Stored variants missing from the grid, whether the user removed them or they
                    // were already inactive, are set to inactive rather than deleted.
                    foreach (var vQuitada in articulo.Variantes.Where(x => x.Id > 0 && !VariantesLista.Any(m => m.Id == x.Id)))
                    {
                        vQuitada.Activo = false;
                    }

                    // Actualizar o agregar variantes
                    foreach (var vMem in VariantesLista)
                    {
                        // Ids come from the database, so any Id above 0 is a stored variant and 0
                        // is one added in this dialog.
                        if (vMem.Id > 0) // Variante existente
                        {
                            var vDb = articulo.Variantes.FirstOrDefault(v => v.Id == vMem.Id);
                            // A stored variant that is no longer among the article's variants is
                            // skipped without error.
                            if (vDb != null)
                            {
                                vDb.Talle = vMem.Talle;
                                vDb.Color = vMem.Color;
                                vDb.StockActual = vMem.StockActual;
                                vDb.StockMinimo = vMem.StockMinimo;
                                vDb.CodigoBarras = vMem.CodigoBarras;
                                vDb.SKU = vMem.SKU;
                                // Every variant in the list was loaded active or added active, so
                                // this keeps the variant active.
                                vDb.Activo = vMem.Activo;
                            }
                        }
                        else // Variante nueva
                        {
                            // A fresh entity is added instead of the grid's own object, and its
                            // values are copied over, so the list stays independent of this
                            // context.
                            articulo.Variantes.Add(new ArticuloVariante
                            {
                                ArticuloId = articulo.Id,
                                Talle = vMem.Talle,
                                Color = vMem.Color,
                                StockActual = vMem.StockActual,
                                StockMinimo = vMem.StockMinimo,
                                CodigoBarras = vMem.CodigoBarras,
                                SKU = vMem.SKU,
                                Activo = true
                            });
                        }
                    }

                    // All changes to the article and its variants are written in one call; if it
                    // throws, the catch shows the error and the dialog stays open with the user's
                    // edits.
                    db.SaveChanges();
                    MessageBox.Show($"✓ Prenda '{desc}' y matriz de stock actualizadas correctamente.", "Guardado Exitoso", MessageBoxButton.OK, MessageBoxImage.Information);
                    // DialogResult true tells the caller that the article was saved.
                    this.DialogResult = true;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al guardar cambios: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is written; edits made in the grid are discarded along with the window.
            this.DialogResult = false;
            this.Close();
        }
    }
}
