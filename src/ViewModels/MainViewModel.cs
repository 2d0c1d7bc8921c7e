/*
 * Acts as the shell for a logged-in session. It creates one instance of each section view model,
 * passes itself to each one for shared state such as the current user and shop name, and switches
 * CurrentView between them. Every navigation command except the sales one reloads its section's
 * data before showing it, and ActiveSection records the section name. At construction it reads the
 * shop name, whether a register session is open and the cached license state, and then starts on
 * the sales view.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ZalmeTro.Data;
using ZalmeTro.Models;
using ZalmeTro.Services;

namespace ZalmeTro.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// The null-forgiving initializer relies on the constructor assigning a view before it
        /// returns.
        /// </summary>
        private ViewModelBase _currentView = null!;
        public string AppVersionTexto => $"v{App.VersionString} Oficial (Win64)";

        public ViewModelBase CurrentView
        {
            get => _currentView;
            set => SetProperty(ref _currentView, value);
        }

        private Usuario _usuarioActual = null!;
        public Usuario UsuarioActual
        {
            get => _usuarioActual;
            set => SetProperty(ref _usuarioActual, value);
        }

        private string _nombreComercio = "ZalmeTro";
        public string NombreComercio
        {
            get => _nombreComercio;
            set => SetProperty(ref _nombreComercio, value);
        }

        private string _estadoLicencia = "Licencia Activa";
        public string EstadoLicencia
        {
            get => _estadoLicencia;
            set => SetProperty(ref _estadoLicencia, value);
        }

        private bool _cajaAbierta;
        public bool CajaAbierta
        {
            get => _cajaAbierta;
            set => SetProperty(ref _cajaAbierta, value);
        }

        private string _activeSection = "Pos";
        public string ActiveSection
        {
            get => _activeSection;
            set => SetProperty(ref _activeSection, value);
        }

        public PosViewModel PosVM { get; }
        public ArticulosViewModel ArticulosVM { get; }
        public EtiquetasViewModel EtiquetasVM { get; }
        public ClientesViewModel ClientesVM { get; }
        public CajaViewModel CajaVM { get; }
        public ReportesViewModel ReportesVM { get; }
        public ConfiguracionViewModel ConfiguracionVM { get; }

        public ICommand NavPosCommand { get; }
        public ICommand NavArticulosCommand { get; }
        public ICommand NavEtiquetasCommand { get; }
        public ICommand NavClientesCommand { get; }
        public ICommand NavCajaCommand { get; }
        public ICommand NavReportesCommand { get; }
        public ICommand NavConfiguracionCommand { get; }

        public MainViewModel(Usuario usuario)
        {
            // Assigned before the sections are created, because they hold this object and read the
            // user from it.
            _usuarioActual = usuario;

            PosVM = new PosViewModel(this);
            ArticulosVM = new ArticulosViewModel(this);
            EtiquetasVM = new EtiquetasViewModel(this);
            ClientesVM = new ClientesViewModel(this);
            CajaVM = new CajaViewModel(this);
            ReportesVM = new ReportesViewModel(this);
            ConfiguracionVM = new ConfiguracionViewModel(this);

            // The sales view is shown without reloading, so its state carries over between visits.
            NavPosCommand = new RelayCommand(() => { CurrentView = PosVM; ActiveSection = "Pos"; });
            NavArticulosCommand = new RelayCommand(() => { ArticulosVM.CargarArticulos(); CurrentView = ArticulosVM; ActiveSection = "Articulos"; });
            NavEtiquetasCommand = new RelayCommand(() => { EtiquetasVM.CargarArticulosParaEtiquetar(); CurrentView = EtiquetasVM; ActiveSection = "Etiquetas"; });
            NavClientesCommand = new RelayCommand(() => { ClientesVM.CargarClientes(); CurrentView = ClientesVM; ActiveSection = "Clientes"; });
            NavCajaCommand = new RelayCommand(() => { CajaVM.CargarEstadoCaja(); CurrentView = CajaVM; ActiveSection = "Caja"; });
            NavReportesCommand = new RelayCommand(() => { ReportesVM.CargarReportes(); CurrentView = ReportesVM; ActiveSection = "Reportes"; });
            NavConfiguracionCommand = new RelayCommand(() => { ConfiguracionVM.CargarConfiguracion(); CurrentView = ConfiguracionVM; ActiveSection = "Configuracion"; });

            // Runs after the sections exist. The settings view has already loaded its own copy in
            // its constructor.
            CargarEstadoInicial();
            CurrentView = PosVM;
            ActiveSection = "Pos";
        }

        public void CargarEstadoInicial()
        {
            try
            {
                // Errors at any step are swallowed, so values set before the failure are kept and
                // the rest keep their defaults, such as the initial shop name and license text.
                using var db = new AppDbContext();
                var conf = db.Configuraciones.FirstOrDefault();
                if (conf != null) NombreComercio = conf.NombreComercio;

                var caja = db.CajaSesiones.FirstOrDefault(c => c.Estado == "Abierta");
                // True only when a session with state Abierta exists; with none, this turns false.
                CajaAbierta = caja != null;

                var info = LicenciaService.GetCachedLicense();
                EstadoLicencia = info.Estado;
            }
            catch { }
        }

        /// <summary>
        /// Only the exact combination of no border and maximized counts as fullscreen and is turned
        /// back into a normal bordered window. Any other state, such as a maximized bordered
        /// window, becomes borderless and maximized.
        /// </summary>
        public void ToggleFullscreen()
        {
            var win = Application.Current.MainWindow;
            if (win != null)
            {
                if (win.WindowStyle == WindowStyle.None && win.WindowState == WindowState.Maximized)
                {
                    win.WindowStyle = WindowStyle.SingleBorderWindow;
                    win.WindowState = WindowState.Normal;
                }
                else
                {
                    win.WindowStyle = WindowStyle.None;
                    win.WindowState = WindowState.Maximized;
                }
            }
        }
    }
}
