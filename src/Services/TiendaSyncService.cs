/*
 * Sends the catalogue of active articles that are flagged for the store to the online store server
 * as one JSON POST, then reports the outcome to the user. The method loads the articles from the
 * database with their variants, category and brand. It shapes them, together with the shop
 * settings passed in, into an anonymous object, serializes that object and posts it through a
 * shared HttpClient. The result is shown in a message box and returned as a bool; nothing in the
 * database is changed.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using ZalmeTro.Data;
using ZalmeTro.Models;
using Microsoft.EntityFrameworkCore;

namespace ZalmeTro.Services
{
    public static class TiendaSyncService
    {
        /// <summary>
        /// One static client is reused for every call; a request that runs past 25 seconds throws
        /// and ends in the catch branch.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(25) };

        /// <summary>
        /// Returns true only when the server accepts the catalogue; a non-success status or any
        /// exception returns false. Each path shows its own message box, so this must run where
        /// WPF can show a dialog.
        /// </summary>
        public static async Task<bool> SincronizarCatalogoTiendaAsync(ConfiguracionComercio config)
        {
            try
            {
                // The context is disposed when the try block ends, after the response has been
                // handled.
                using var db = new AppDbContext();
                // The three Includes load variants, category and brand eagerly, because the
                // projection below reads them after the query has run.
                var articulos = await db.Articulos
                    .Include(a => a.Variantes)
                    .Include(a => a.Categoria)
                    .Include(a => a.Marca)
                    .Where(a => a.Activo && a.PublicarEnTienda)
                    .ToListAsync();

                // The JSON keys are the anonymous property names as written, since the serializer
                // gets no options. An item's name is brand plus description, trimmed, so a null
                // brand with "Camisa" gives "Camisa". Each variant's price is its specific price
                // when above zero, else the article's sale price.
                var catalogo = new
                {
                    config = new
                    {
                        nombre = config.NombreComercio,
                        cuit = config.CUIT,
                        direccion = config.Direccion,
                        telefono = config.Telefono,
                        whatsapp = config.WhatsappTienda,
                        alias = config.AliasTienda,
                        logo = config.LogoTiendaUrl,
                        banner = config.BannerTiendaUrl,
                        mensaje = config.MensajeBienvenidaTienda,
                        rubro = "Indumentaria",
                        habilitada = config.HabilitarTiendaOnline
                    },
                    items = articulos.Select(a => new
                    {
                        id = a.Id,
                        sku = a.CodigoEstilo,
                        nombre = (a.Marca?.Nombre + " " + a.Descripcion).Trim(),
                        descripcion = a.Descripcion,
                        marca = a.Marca?.Nombre ?? "",
                        categoria = a.Categoria?.Nombre ?? "Indumentaria",
                        precio = a.PrecioVenta,
                        precioMayor = a.PrecioMayorista,
                        stock = a.Variantes.Where(v => v.Activo).Sum(v => v.StockActual),
                        foto = a.FotoUrl,
                        destacado = a.DestacadoEnTienda,
                        variantes = a.Variantes.Where(v => v.Activo).Select(v => new
                        {
                            id = v.Id,
                            talle = v.Talle,
                            color = v.Color,
                            stock = v.StockActual,
                            codigoBarras = v.CodigoBarras,
                            precio = v.PrecioEspecifico > 0 ? v.PrecioEspecifico : a.PrecioVenta
                        }).ToList()
                    }).ToList()
                };

                var json = JsonSerializer.Serialize(catalogo);
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                
                // Intentar sincronizar con el servidor
                var response = await _http.PostAsync("https://api.vendor.example/api/tienda/sync", content);
                // Any status outside 200–299 counts as a rejection, and the numeric status code
                // appears in the warning.
                if (response.IsSuccessStatusCode)
                {
                    System.Windows.MessageBox.Show("✓ Catálogo sincronizado exitosamente con la Tienda Online:\nhttps://tienda.vendor.example/" + config.AliasTienda, "Tienda Web LORVOTRO", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    return true;
                }
                else
                {
                    System.Windows.MessageBox.Show($"El servidor de la Tienda Online no aceptó el catálogo ({(int)response.StatusCode}). Los datos quedan guardados localmente; vuelva a sincronizar más tarde.", "Tienda Web LORVOTRO", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Network failures, timeouts, database errors and serialization errors all land
                // here.
                System.Windows.MessageBox.Show($"No se pudo sincronizar el catálogo con la Tienda Online ({ex.Message}). La configuración queda guardada localmente.", "Tienda Web LORVOTRO", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return false;
            }
        }
    }
}
