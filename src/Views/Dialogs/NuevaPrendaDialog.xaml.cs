/*
 * Collects a new garment's style code, description, category, brand, prices, initial stock, size
 * list and colour list. It saves one Articulo with a variant for each size and colour pair.
 * Categories and brands are loaded into the combos when the dialog opens, and the summary and
 * margin texts are recalculated as the inputs change. On save, the form is validated, each variant
 * gets a generated barcode and a SKU that is unique within the article, and everything is written
 * in one SaveChanges call.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ZalmeTro.Data;
using ZalmeTro.Models;

namespace ZalmeTro.Views.Dialogs;

public partial class NuevaPrendaDialog : Window
{
    /// <summary>
    /// InitializeComponent must run first, because CargarCombos and ActualizarResumen read controls
    /// that it creates; the last call fills in the initial variant count.
    /// </summary>
    public NuevaPrendaDialog()
    {
        InitializeComponent();
        CargarCombos();
        ActualizarResumen();
    }

    private void CargarCombos()
    {
        try
        {
            // The context lives only for this load, so the combos hold detached Categoria and
            // Marca objects; BtnGuardar_Click later reads only their Id.
            using var db = new AppDbContext();
            CmbCategoria.ItemsSource = db.Categorias.OrderBy(c => c.Nombre).ToList();
            CmbCategoria.DisplayMemberPath = "Nombre";
            CmbCategoria.SelectedValuePath = "Id";
            // Preselecting the first entry means SelectedItem is only null at save time when the
            // table is empty or loading failed.
            if (CmbCategoria.Items.Count > 0) CmbCategoria.SelectedIndex = 0;

            CmbMarca.ItemsSource = db.Marcas.OrderBy(m => m.Nombre).ToList();
            CmbMarca.DisplayMemberPath = "Nombre";
            CmbMarca.SelectedValuePath = "Id";
            if (CmbMarca.Items.Count > 0) CmbMarca.SelectedIndex = 0;
        }
        catch { /* DB issue — combos will be empty */ }
    }

    /// <summary>
    /// Each preset replaces the whole size list rather than appending to it.
    /// </summary>
    private void PresetAdultos_Click(object sender, RoutedEventArgs e)
    {
        TxtTalles.Text = "S, M, L, XL, XXL";
    }

    private void PresetJeans_Click(object sender, RoutedEventArgs e)
    {
        TxtTalles.Text = "36, 38, 40, 42, 44, 46, 48";
    }

    private void PresetCalzado_Click(object sender, RoutedEventArgs e)
    {
        TxtTalles.Text = "37, 38, 39, 40, 41, 42, 43, 44";
    }

    private void PresetNinos_Click(object sender, RoutedEventArgs e)
    {
        TxtTalles.Text = "4, 6, 8, 10, 12, 14, 16";
    }

    private void PresetUnico_Click(object sender, RoutedEventArgs e)
    {
        TxtTalles.Text = "ÚNICO";
    }

    private void AddColor_Click(object sender, RoutedEventArgs e)
    {
        // Only buttons whose Tag is a string add a colour; any other sender or Tag is ignored.
        if (sender is Button btn && btn.Tag is string color)
        {
            var current = TxtColores.Text.Trim();
            if (string.IsNullOrEmpty(current))
            {
                TxtColores.Text = color;
            }
            else
            {
                // Avoid duplicates
                var existing = current.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).ToList();
                // The comparison ignores case, so an existing "negro" stops "Negro" from being
                // added again.
                if (!existing.Contains(color, StringComparer.OrdinalIgnoreCase))
                {
                    existing.Add(color);
                    TxtColores.Text = string.Join(", ", existing);
                }
            }
        }
    }

    private void TxtCampos_Changed(object sender, TextChangedEventArgs e)
    {
        ActualizarResumen();
    }

    private void TxtPrecios_Changed(object sender, TextChangedEventArgs e)
    {
        // The cost > 0 check avoids dividing by zero. Example: cost 100 and price 150 give
        // (150-100)/100*100 = 50, shown as "+50.0%".
        if (decimal.TryParse(TxtCosto.Text, out var costo) && decimal.TryParse(TxtPrecioVenta.Text, out var venta) && costo > 0)
        {
            var margen = ((venta - costo) / costo) * 100;
            // One sign only: "+50.0%" above cost, "-20.0%" below it.
            TxtMargen.Text = $"{margen:+0.0;-0.0;+0.0}%";
        }
        else
        {
            // Zero or negative cost, or either field not parsing, falls back to "+0%".
            TxtMargen.Text = "+0%";
        }
    }

    private void ActualizarResumen()
    {
        // Returns early while the summary TextBlock has not been created, in case a change handler
        // fires before InitializeComponent finishes.
        if (TxtResumenVariantes == null) return;

        var talles = (TxtTalles.Text ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(t => t.Trim()).Where(t => !string.IsNullOrEmpty(t)).ToList();
            
        var colores = (TxtColores.Text ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(c => c.Trim()).Where(c => !string.IsNullOrEmpty(c)).ToList();

        // Standard: talles × colores (pantalones/remeras). If no colors, just talles.
        var totalVariantes = talles.Count * (colores.Count > 0 ? colores.Count : 1);

        TxtResumenVariantes.Text = $"Se generarán: {totalVariantes} combinaciones con códigos EAN-13";
    }

    private void BtnGuardar_Click(object sender, RoutedEventArgs e)
    {
        // Validación
        var codigoEstilo = TxtCodigoEstilo.Text.Trim();
        var descripcion = TxtDescripcion.Text.Trim();
        
        if (string.IsNullOrWhiteSpace(codigoEstilo) || string.IsNullOrWhiteSpace(descripcion))
        {
            MessageBox.Show("Por favor complete el Código Estilo y la Descripción.",
                "Datos Incompletos", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var categoria = CmbCategoria.SelectedItem as Categoria;
        var marca = CmbMarca.SelectedItem as Marca;
        if (categoria == null || marca == null)
        {
            MessageBox.Show("Por favor seleccione Categoría y Marca.",
                "Datos Incompletos", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // Empty cost, price or stock count as 0; text that does not parse is refused rather than
        // saved as 0.
        bool costoOk = decimal.TryParse(TxtCosto.Text, out var costo) || string.IsNullOrWhiteSpace(TxtCosto.Text);
        bool ventaOk = decimal.TryParse(TxtPrecioVenta.Text, out var venta) || string.IsNullOrWhiteSpace(TxtPrecioVenta.Text);
        bool stockOk = int.TryParse(TxtStockInicial.Text, out var stockInicial) || string.IsNullOrWhiteSpace(TxtStockInicial.Text);
        if (!costoOk || !ventaOk || !stockOk)
        {
            MessageBox.Show("Ingrese el costo, el precio de venta y el stock inicial como números válidos.",
                "Datos Incompletos", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var talles = TxtTalles.Text.Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(t => t.Trim()).Where(t => !string.IsNullOrEmpty(t)).ToList();
        var colores = TxtColores.Text.Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(c => c.Trim()).Where(c => !string.IsNullOrEmpty(c)).ToList();

        // Defaults ensure at least one variant is created: empty size and colour lists yield a
        // single "ÚNICO"/"Estándar" variant.
        if (!talles.Any()) talles.Add("ÚNICO");
        if (!colores.Any()) colores.Add("Estándar");

        try
        {
            // Separate from the context used in CargarCombos; the new article is only tracked and
            // saved here.
            using var db = new AppDbContext();
            
            // Crear artículo
            var articulo = new Articulo
            {
                CodigoEstilo = codigoEstilo.ToUpper(),
                Descripcion = descripcion,
                CategoriaId = categoria.Id,
                MarcaId = marca.Id,
                PrecioCosto = costo,
                PrecioVenta = venta,
                Activo = true
            };

            // Cartesian product: talle × color
            var rng = new Random();
            // One Random instance serves every iteration, so all barcodes in this article come
            // from the same sequence.
            foreach (var talle in talles)
            {
                foreach (var color in colores)
                {
                    // An EAN-13 code, "779" plus nine random digits and the check digit.
                    var codigoBarras = ArticuloVariante.GenerarCodigoBarras(rng);
                    // SKU takes at most the first three letters of the colour. Example: style
                    // "ab12", size "m", colour "Negro" gives "AB12-M-NEG"; a second colour with the
                    // same prefix under that size gets "AB12-M-NEG-2".
                    var sku = $"{codigoEstilo.ToUpper()}-{talle.ToUpper()}-{color.ToUpper().Substring(0, System.Math.Min(3, color.Length))}";
                    var skuBase = sku;
                    // Each suffix 2, 3, … is tried until no SKU in this article's in-memory
                    // Variantes matches.
                    for (int n = 2; articulo.Variantes.Any(x => x.SKU == sku); n++) sku = $"{skuBase}-{n}";
                    
                    // Every variant starts with the same initial stock and a minimum stock of 2.
                    articulo.Variantes.Add(new ArticuloVariante
                    {
                        SKU = sku,
                        CodigoBarras = codigoBarras,
                        Talle = talle,
                        Color = color,
                        StockActual = stockInicial,
                        StockMinimo = 2,
                        Activo = true
                    });
                }
            }

            // Adding the root article also tracks the variants in its Variantes collection, so the
            // single SaveChanges inserts them all together.
            db.Articulos.Add(articulo);
            db.SaveChanges();

            MessageBox.Show($"✓ Prenda '{descripcion}' creada con {articulo.Variantes.Count} variantes y códigos de barras generados.",
                "Éxito", MessageBoxButton.OK, MessageBoxImage.Information);
            
            // Setting DialogResult to true tells the ShowDialog caller that a garment was saved;
            // after an error the dialog stays open with its inputs intact.
            DialogResult = true;
            Close();
        }
        catch (Exception ex)
        {
            // Any save failure, including one from SaveChanges, is reported by message only and
            // nothing else is rolled back or retried here.
            MessageBox.Show($"Error al guardar prenda: {ex.Message}", "Error", 
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
