/*
 * Holds the text, price and code for one garment tag and draws it into a WPF DrawingVisual sized
 * from millimetres. RenderLabelVisual places the store name, description, size and colour, the bar
 * pattern from DrawSimpleBarcode, the code text and the price at fixed offsets from the top. The
 * store name, code text and price are centred horizontally.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace ZalmeTro.Services;

/// <summary>
/// Plain data for one tag. Every string member starts non-null, so the renderer can format and
/// upper-case them directly.
/// </summary>
public class BarcodeLabelItem
{
    public string NombreComercio { get; set; } = "BOUTIQUE LORVOTRO";
    public string Descripcion { get; set; } = string.Empty;
    public string Marca { get; set; } = string.Empty;
    public string Talle { get; set; } = string.Empty;
    public string Color { get; set; } = string.Empty;
    public decimal Precio { get; set; }
    public string CodigoBarras { get; set; } = string.Empty;
    public int Copias { get; set; } = 1;
}

public static class BarcodeLabelService
{
    /// <summary>
    /// Genera una etiqueta térmica vectorial (DrawingVisual) para impresoras Zebra/tags (50mm x 30mm).
    /// </summary>
    public static System.Windows.Media.DrawingVisual RenderLabelVisual(BarcodeLabelItem item, double widthMm = 50, double heightMm = 30)
    {
        // 1 mm = 3.78 pixels at 96 DPI
        double w = widthMm * 3.78;
        // At the default 50 x 30 mm this gives 189 x 113.4 units. The fixed vertical offsets
        // below, ending with the price at y 90, fall inside that height.
        double h = heightMm * 3.78;

        var visual = new System.Windows.Media.DrawingVisual();
        using (var dc = visual.RenderOpen())
        {
            // Fondo blanco puro
            dc.DrawRectangle(System.Windows.Media.Brushes.White, new System.Windows.Media.Pen(System.Windows.Media.Brushes.LightGray, 1), new System.Windows.Rect(0, 0, w, h));

            var boldTypeface = new System.Windows.Media.Typeface(new System.Windows.Media.FontFamily("Segoe UI"), System.Windows.FontStyles.Normal, System.Windows.FontWeights.Bold, System.Windows.FontStretches.Normal);
            var normalTypeface = new System.Windows.Media.Typeface(new System.Windows.Media.FontFamily("Segoe UI"), System.Windows.FontStyles.Normal, System.Windows.FontWeights.Normal, System.Windows.FontStretches.Normal);

            // Nombre del Comercio (Top)
            var formattedStore = new System.Windows.Media.FormattedText(item.NombreComercio.ToUpper(), System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, boldTypeface, 9, System.Windows.Media.Brushes.Black, 1.0);
            // Centred by subtracting the measured text width from the label width and halving it.
            // Text wider than the label gets a negative x.
            dc.DrawText(formattedStore, new System.Windows.Point((w - formattedStore.Width) / 2, 4));

            // Nombre Prenda / Articulo
            var formattedDesc = new System.Windows.Media.FormattedText(item.Descripcion.Length > 24 ? item.Descripcion.Substring(0, 22) + ".." : item.Descripcion, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, boldTypeface, 8.5, System.Windows.Media.Brushes.Black, 1.0);
            // Descriptions over 24 characters are cut to 22 plus two dots, so a 30-character name
            // is drawn as 24 characters.
            dc.DrawText(formattedDesc, new System.Windows.Point(6, 18));

            // Talle y Color
            var formattedVar = new System.Windows.Media.FormattedText($"TALLE: {item.Talle}  |  COLOR: {item.Color}", System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, boldTypeface, 8.5, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(194, 24, 91)), 1.0); // Rosa LORVOTRO
            dc.DrawText(formattedVar, new System.Windows.Point(6, 32));

            // Código de Barras vectorial simulado (Líneas negras alternadas seguras para térmica)
            DrawSimpleBarcode(dc, item.CodigoBarras, new System.Windows.Rect(12, 46, w - 24, 30));

            // Texto código debajo del barcode
            var formattedCodeText = new System.Windows.Media.FormattedText(item.CodigoBarras, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, normalTypeface, 8, System.Windows.Media.Brushes.Black, 1.0);
            // Drawn at y 78, just below the bar area, which spans y 46 to 76 with 12 units of
            // margin on each side.
            dc.DrawText(formattedCodeText, new System.Windows.Point((w - formattedCodeText.Width) / 2, 78));

            // Precio grande inferior
            var formattedPrice = new System.Windows.Media.FormattedText($"${item.Precio:N0}", System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, boldTypeface, 13, System.Windows.Media.Brushes.Black, 1.0);
            // N0 groups thousands by the current culture and drops decimals; the dollar sign is a
            // literal prefix.
            dc.DrawText(formattedPrice, new System.Windows.Point((w - formattedPrice.Width) / 2, 90));
        }
        return visual;
    }

    private static void DrawSimpleBarcode(System.Windows.Media.DrawingContext dc, string code, System.Windows.Rect area)
    {
        // A null or empty code falls back to a fixed string, so bars are still drawn. The caption
        // under them prints the original empty value.
        if (string.IsNullOrEmpty(code)) code = "7791234567890";
        // Seeding from the code's hash gives the same bar pattern for the same code within one
        // process.
        var rnd = new Random(code.GetHashCode());
        int lines = 45;
        // On the default label the area is 165 units wide. Each of the 45 slots is then about 3.67
        // units and the pen about 3.12, which leaves a small gap between neighbouring bars.
        double lineWidth = area.Width / lines;
        var pen = new System.Windows.Media.Pen(System.Windows.Media.Brushes.Black, lineWidth * 0.85);

        for (int i = 0; i < lines; i++)
        {
            // The first three and last three slots are always drawn. Every other slot is drawn
            // when Next(10) returns 4 to 9, six chances in ten.
            bool draw = (i == 0 || i == 1 || i == 2 || i == lines - 3 || i == lines - 2 || i == lines - 1 || rnd.Next(10) > 3);
            if (draw)
            {
                // Adding half a slot centres each stroke in its slot, because a pen line is
                // stroked evenly about its centre line.
                double x = area.Left + (i * lineWidth) + (lineWidth / 2);
                dc.DrawLine(pen, new System.Windows.Point(x, area.Top), new System.Windows.Point(x, area.Bottom));
            }
        }
    }
}
