/*
 * Edits the shop's single settings record. Loading puts the first stored row into Config and lists
 * the installed printer names. Saving inserts Config when no row exists, or otherwise copies each
 * editable field onto the stored row. Test-print commands hand the current Config, saved or not,
 * to PrintService. Syncing the online store saves first and then pushes the catalogue, and a
 * successful save also updates the shop name held by MainViewModel. The constructor loads once,
 * and MainViewModel reloads again on each navigation here.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using System.Diagnostics;
using ZalmeTro.Data;
using ZalmeTro.Models;
using ZalmeTro.Services;

namespace ZalmeTro.ViewModels
{
    public class ConfiguracionViewModel : ViewModelBase
    {
        private readonly MainViewModel _main;

        /// <summary>
        /// Starts as a fresh default object, which stays in place when no settings row exists yet
        /// and becomes the object inserted on the first save.
        /// </summary>
        private ConfiguracionComercio _config = new();
        public ConfiguracionComercio Config
        {
            get => _config;
            set => SetProperty(ref _config, value);
        }

        public ObservableCollection<string> ImpresorasInstaladas { get; } = new();
        public ObservableCollection<string> FormatosTicket { get; } = new() { "80mm", "58mm" };
        public ObservableCollection<string> FormatosEtiqueta { get; } = new() { "50x30mm", "40x25mm", "A4" };

        public ICommand GuardarCommand { get; }
        public ICommand ProbarTicketsCommand { get; }
        public ICommand ProbarEtiquetasCommand { get; }
        public ICommand ProbarA4Command { get; }
        public ICommand SeleccionarLogoCommand { get; }
        public ICommand SincronizarTiendaCommand { get; }
        public ICommand AbrirTiendaWebCommand { get; }

        public ConfiguracionViewModel(MainViewModel main)
        {
            _main = main;
            GuardarCommand = new RelayCommand(GuardarConfiguracion);
            ProbarTicketsCommand = new RelayCommand(() => PrintService.ImprimirTicketPrueba(Config));
            ProbarEtiquetasCommand = new RelayCommand(() => PrintService.ImprimirPruebaEtiquetas(Config));
            ProbarA4Command = new RelayCommand(() => PrintService.ImprimirPruebaA4(Config));
            SeleccionarLogoCommand = new RelayCommand(SeleccionarLogo);
            SincronizarTiendaCommand = new RelayCommand(async () => await SincronizarTienda());
            AbrirTiendaWebCommand = new RelayCommand(AbrirTiendaWeb);
            CargarConfiguracion();
        }

        public void CargarConfiguracion()
        {
            try
            {
                // The stored settings are read first, so a printer list that fails to load cannot
                // leave the defaults on screen for a later save to write over them.
                using var db = new AppDbContext();
                var conf = db.Configuraciones.FirstOrDefault();
                // When a row exists, Config becomes that entity itself. Its context is disposed at
                // the end of this block, so later saves use a new context and copy the fields
                // across.
                if (conf != null) Config = conf;

                ImpresorasInstaladas.Clear();
                foreach (var imp in PrintService.GetImpresorasInstaladas()) ImpresorasInstaladas.Add(imp);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al cargar la configuración: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void GuardarConfiguracion()
        {
            try
            {
                using var db = new AppDbContext();
                var conf = db.Configuraciones.FirstOrDefault();
                // Decides between insert and update: with no stored row, the Config object itself
                // is added as the new row.
                if (conf == null)
                {
                    db.Configuraciones.Add(Config);
                }
                else
                {
                    // Each field is copied one by one, so a setting is saved on update only if it
                    // is listed here.
                    conf.NombreComercio = Config.NombreComercio;
                    conf.CUIT = Config.CUIT;
                    conf.Direccion = Config.Direccion;
                    conf.Telefono = Config.Telefono;
                    conf.MensajePieTicket = Config.MensajePieTicket;
                    conf.PoliticaCambios = Config.PoliticaCambios;
                    conf.AnchoTicket = Config.AnchoTicket;
                    conf.ImpresoraTickets = Config.ImpresoraTickets;
                    conf.ImpresoraEtiquetas = Config.ImpresoraEtiquetas;
                    conf.FormatoEtiqueta = Config.FormatoEtiqueta;
                    conf.ImpresoraA4 = Config.ImpresoraA4;
                    conf.PermitirVentasSinStock = Config.PermitirVentasSinStock;
                    conf.HabilitarTiendaOnline = Config.HabilitarTiendaOnline;
                    conf.AliasTienda = Config.AliasTienda;
                    conf.LogoTiendaUrl = Config.LogoTiendaUrl;
                    conf.BannerTiendaUrl = Config.BannerTiendaUrl;
                    conf.MensajeBienvenidaTienda = Config.MensajeBienvenidaTienda;
                    conf.WhatsappTienda = Config.WhatsappTienda;
                }

                db.SaveChanges();
                // Runs only after SaveChanges succeeds, so the header never shows a name that
                // failed to save.
                _main.NombreComercio = Config.NombreComercio;
                MessageBox.Show("✓ Configuración guardada exitosamente.", "Ajustes Guardados", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al guardar: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void SeleccionarLogo()
        {
            var ofd = new OpenFileDialog { Filter = "Imágenes (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg" };
            if (ofd.ShowDialog() == true)
            {
                // Only the local file path is stored here. It reaches the database on the next
                // save.
                Config.LogoTiendaUrl = ofd.FileName;
                // Config's own reference does not change, so the notification is raised by hand to
                // make bindings through Config read the new path.
                OnPropertyChanged(nameof(Config));
            }
        }

        private async Task SincronizarTienda()
        {
            // Saving first puts the same settings in the database that the sync uses.
            // GuardarConfiguracion catches its own errors, so the sync still runs after a failed
            // save.
            GuardarConfiguracion();
            await TiendaSyncService.SincronizarCatalogoTiendaAsync(Config);
        }

        private void AbrirTiendaWeb()
        {
            try
            {
                // A blank alias falls back to a fixed default; otherwise it is trimmed, e.g. "
                // mitienda " becomes "mitienda".
                var alias = string.IsNullOrWhiteSpace(Config.AliasTienda) ? "boutique" : Config.AliasTienda.Trim();
                var url = $"https://tienda.example/{alias}";
                // UseShellExecute lets the system open the address with its default handler. Any
                // failure here is swallowed without a message.
                Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
            }
            catch { }
        }
    }
}
