/*
 * Holds the shop's settings: business identity and ticket texts, printer and label format choices,
 * sales and display switches, and the fields sent to the online store. Each has a default that
 * applies when a new instance is created.
 */
namespace ZalmeTro.Models
{
    public class ConfiguracionComercio
    {
        /// <summary>
        /// Defaults to 1, so every newly created instance carries that id.
        /// </summary>
        public int Id { get; set; } = 1; // Single configuration row
        
        public string NombreComercio { get; set; } = "ZalmeTro & Boutique";
        public string CUIT { get; set; } = "20-12345678-9";
        public string Direccion { get; set; } = "Calle Ejemplo 100, Ciudad";
        public string Telefono { get; set; } = "11 5555-0000";
        public string MensajePieTicket { get; set; } = "¡Gracias por tu compra!";
        public string PoliticaCambios { get; set; } = "Cambios dentro de los 30 días con ticket y prenda en perfecto estado con etiqueta puesta.";
        
        /// <summary>
        /// The sizes are plain strings, so any value is accepted here, not only the ones noted.
        /// </summary>
        public string AnchoTicket { get; set; } = "80mm"; // 80mm o 58mm
        public string ImpresoraTickets { get; set; } = "Default";
        public string ImpresoraEtiquetas { get; set; } = "Default";
        public string FormatoEtiqueta { get; set; } = "50x30mm"; // 50x30mm o 35x20mm
        public string ImpresoraA4 { get; set; } = "Default";
        
        public bool PermitirVentasSinStock { get; set; } = true;
        public bool PantallaCompleta { get; set; } = false;
        
        // Configuración del Frontend Web Store
        public bool HabilitarTiendaOnline { get; set; } = false;
        /// <summary>
        /// The store sync uses this both in the payload and in the success message.
        /// </summary>
        public string AliasTienda { get; set; } = "boutique";
        public string LogoTiendaUrl { get; set; } = "";
        public string BannerTiendaUrl { get; set; } = "";
        public string MensajeBienvenidaTienda { get; set; } = "Encontrá lo último en tendencias de moda y estilo.";
        public string WhatsappTienda { get; set; } = "1155550000";
        public string RubroTienda { get; set; } = "Indumentaria";
    }
}
