/*
 * Runs the cash-drawer session for the screen. It loads the one session in state "Abierta" with
 * its movements, opens a new session with an opening float, records cash expenses, and closes the
 * session with a counted-versus-expected reconciliation, a printed Z report and an automatic
 * backup. The expected cash and the closing difference are computed from the loaded SesionActual.
 * Every write uses its own AppDbContext and then calls CargarEstadoCaja, which reloads
 * SesionActual and Movimientos and raises change notifications for the computed properties.
 * Opening and closing also update the CajaAbierta flag on MainViewModel. Ticket search and
 * movement detail open dialogs, and a movement's sale is found by VentaId or by a ticket number
 * parsed from its Concepto.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using ZalmeTro.Data;
using ZalmeTro.Models;
using ZalmeTro.Services;
using Microsoft.EntityFrameworkCore;

namespace ZalmeTro.ViewModels
{
    public class CajaViewModel : ViewModelBase
    {
        /// <summary>
        /// Supplies the current user for new records and carries the shared CajaAbierta flag that
        /// this view model sets on open and close.
        /// </summary>
        private readonly MainViewModel _main;
        private CajaSesion? _sesionActual;
        private string _observacionesCierre = string.Empty;
        private decimal _montoApertura;
        private decimal _montoCierreContado;
        private MovimientoCaja? _movimientoSeleccionado;
        private decimal _montoGasto;
        private string _conceptoGasto = string.Empty;

        /// <summary>
        /// These computed flags depend on SesionActual, and its setter notifies only itself.
        /// CargarEstadoCaja therefore raises their change events explicitly.
        /// </summary>
        public bool HayCajaAbierta => SesionActual != null;
        public bool CajaCerrada => SesionActual == null;

        public CajaSesion? SesionActual
        {
            get => _sesionActual;
            set => SetProperty(ref _sesionActual, value);
        }

        public decimal MontoApertura
        {
            get => _montoApertura;
            set => SetProperty(ref _montoApertura, value);
        }

        public decimal MontoCierreContado
        {
            get => _montoCierreContado;
            set
            {
                if (SetProperty(ref _montoCierreContado, value))
                {
                    // DiferenciaCierre depends on the counted amount, so the view must be told
                    // that it changed too.
                    OnPropertyChanged(nameof(DiferenciaCierre));
                    OnPropertyChanged(nameof(HayCajaAbierta));
                    OnPropertyChanged(nameof(CajaCerrada));
                }
            }
        }

        public string ObservacionesCierre
        {
            get => _observacionesCierre;
            set => SetProperty(ref _observacionesCierre, value);
        }

        public MovimientoCaja? MovimientoSeleccionado
        {
            get => _movimientoSeleccionado;
            set => SetProperty(ref _movimientoSeleccionado, value);
        }

        public decimal MontoGasto
        {
            get => _montoGasto;
            set => SetProperty(ref _montoGasto, value);
        }

        public string ConceptoGasto
        {
            get => _conceptoGasto;
            set => SetProperty(ref _conceptoGasto, value);
        }

        /// <summary>
        /// Missing session fields count as 0. For example, an initial float of 1000 plus 5000 in
        /// cash sales plus 200 in other income, minus 300 in other outflows, gives 5900. With no
        /// open session the result is 0.
        /// </summary>
        public decimal TotalEfectivoEsperado => (SesionActual?.MontoInicial ?? 0m) + (SesionActual?.TotalVentasEfectivo ?? 0m) + (SesionActual?.TotalIngresosVarios ?? 0m) - (SesionActual?.TotalEgresosVarios ?? 0m);
        /// <summary>
        /// A positive value means more cash was counted than expected. For example, counting 5800
        /// against 5900 expected gives -100.
        /// </summary>
        public decimal DiferenciaCierre => MontoCierreContado - TotalEfectivoEsperado;

        public ObservableCollection<MovimientoCaja> Movimientos { get; } = new ObservableCollection<MovimientoCaja>();

        public System.Windows.Input.ICommand AbrirCajaCommand { get; }
        public System.Windows.Input.ICommand CerrarCajaCommand { get; }
        public System.Windows.Input.ICommand RegistrarGastoCommand { get; }
        public System.Windows.Input.ICommand RecargarCommand { get; }
        public System.Windows.Input.ICommand BuscarTicketCommand { get; }
        public System.Windows.Input.ICommand VerDetalleMovimientoCommand { get; }
        public System.Windows.Input.ICommand RealizarDevolucionCommand { get; }

        public CajaViewModel(MainViewModel main)
        {
            _main = main;
            AbrirCajaCommand = new RelayCommand(AbrirCaja);
            CerrarCajaCommand = new RelayCommand(CerrarCaja);
            RegistrarGastoCommand = new RelayCommand(RegistrarGasto);
            RecargarCommand = new RelayCommand(CargarEstadoCaja);
            BuscarTicketCommand = new RelayCommand(BuscarTicket);
            VerDetalleMovimientoCommand = new RelayCommand(VerDetalleMovimiento);
            RealizarDevolucionCommand = new RelayCommand(RealizarDevolucion);
        }

        public void CargarEstadoCaja()
        {
            try
            {
                using var db = new AppDbContext();
                // Takes the first session whose Estado is "Abierta". If none exists, SesionActual
                // becomes null and the screen shows the drawer as closed.
                SesionActual = db.CajaSesiones
                    .Include(c => c.Movimientos)
                    .FirstOrDefault(c => c.Estado == "Abierta");

                Movimientos.Clear();
                if (SesionActual != null)
                {
                    // Lists movements newest first. The list is left empty when no session is
                    // open.
                    foreach (var m in SesionActual.Movimientos.OrderByDescending(m => m.FechaHora))
                    {
                        Movimientos.Add(m);
                    }
                }
                OnPropertyChanged(nameof(TotalEfectivoEsperado));
                OnPropertyChanged(nameof(DiferenciaCierre));
                OnPropertyChanged(nameof(HayCajaAbierta));
                OnPropertyChanged(nameof(CajaCerrada));
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al cargar el estado de la caja: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void AbrirCaja()
        {
            try
            {
                using var db = new AppDbContext();
                // Checks the database before inserting, so that at most one session is created in
                // "Abierta" state through this method.
                if (db.CajaSesiones.Any(c => c.Estado == "Abierta"))
                {
                    MessageBox.Show("Ya existe una caja abierta en el sistema.", "Aviso", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The float recorded is whatever MontoApertura holds when the command runs.
                var nueva = new CajaSesion
                {
                    FechaApertura = DateTime.Now,
                    UsuarioAperturaId = _main.UsuarioActual!.Id,
                    MontoInicial = MontoApertura,
                    Estado = "Abierta"
                };
                db.CajaSesiones.Add(nueva);
                db.SaveChanges();

                // The shared flag is set before reloading, so the rest of the application sees the
                // drawer as open.
                _main.CajaAbierta = true;
                CargarEstadoCaja();
                MessageBox.Show("✓ Caja abierta exitosamente con fondo de cambio.", "Caja Abierta", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void CerrarCaja()
        {
            // Closing needs a session loaded by CargarEstadoCaja. Without one the method returns
            // silently.
            if (SesionActual == null) return;

            // The N0 format shows the amounts in the prompt without decimals, but the exact values
            // are what get stored.
            var confirm = MessageBox.Show($"¿Confirmar cierre de turno y arqueo de caja Z?\nTotal en Efectivo Esperado: ${TotalEfectivoEsperado:N0}\nTotal Contado: ${MontoCierreContado:N0}", 
                "Confirmar Cierre", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (confirm != MessageBoxResult.Yes) return;

            try
            {
                using var db = new AppDbContext();
                // Only the row is fetched again. The expected, counted and difference values
                // stored come from the computed properties, which are based on the SesionActual
                // loaded at the last CargarEstadoCaja.
                var ses = db.CajaSesiones.FirstOrDefault(c => c.Id == SesionActual.Id);
                if (ses != null)
                {
                    ses.FechaCierre = DateTime.Now;
                    ses.MontoCierreEfectivoEsperado = TotalEfectivoEsperado;
                    ses.MontoCierreEfectivoReal = MontoCierreContado;
                    ses.DiferenciaEfectivo = DiferenciaCierre;
                    ses.Observaciones = ObservacionesCierre;
                    ses.Estado = "Cerrada";
                    // The closure is saved before printing and backup, so a failure in either
                    // leaves the session closed; the flag and the screen follow it right away.
                    db.SaveChanges();
                    _main.CajaAbierta = false;
                    CargarEstadoCaja();

                    // Cargar configuración y movimientos de caja para el comprobante
                    var conf = db.Configuraciones.FirstOrDefault() ?? new ConfiguracionComercio();
                    // Reads this session's movements from the same context after the save, for the
                    // printed report.
                    var movimientos = db.MovimientosCaja.Where(m => m.CajaSesionId == ses.Id).ToList();

                    // Imprimir Reporte Z (Arqueo)
                    PrintService.ImprimirArqueoCaja(ses, movimientos, conf);

                    // Crear backup automático de la base de datos luego de cerrar turno
                    string backupPath = ZalmeTro.Services.BackupService.CreateAutoBackup();

                    MessageBox.Show($"✓ Caja cerrada exitosamente.\nComprobante de Arqueo Z impreso.\nBackup de seguridad creado en:\n{backupPath}", "Caja Cerrada", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Records cash taken out of the drawer as an "Egreso" of the open session, which lowers
        /// TotalEfectivoEsperado by the amount.
        /// </summary>
        public void RegistrarGasto()
        {
            try
            {
                using var db = new AppDbContext();
                // The expense is attached to the open session found in the database, not to the
                // SesionActual instance in memory.
                var ses = db.CajaSesiones.FirstOrDefault(c => c.Estado == "Abierta");
                // A missing session or an amount of zero or less, such as 0 or -50, gets the same
                // warning, and nothing is written.
                if (ses == null || MontoGasto <= 0)
                {
                    MessageBox.Show("Abra la caja e ingrese un monto mayor a cero para registrar el gasto.", "Aviso", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                db.MovimientosCaja.Add(new MovimientoCaja
                {
                    CajaSesionId = ses.Id,
                    FechaHora = DateTime.Now,
                    Tipo = "Egreso",
                    Concepto = ConceptoGasto,
                    Monto = MontoGasto,
                    MetodoPago = "Efectivo",
                    UsuarioId = _main.UsuarioActual.Id
                });
                // The movement row and the session's running outflow total go into one
                // SaveChanges, so TotalEfectivoEsperado reflects the expense after the reload.
                ses.TotalEgresosVarios += MontoGasto;
                db.SaveChanges();

                // The inputs are cleared only after a successful save. A failure keeps them so the
                // user can retry.
                MontoGasto = 0;
                ConceptoGasto = string.Empty;
                CargarEstadoCaja();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void BuscarTicket()
        {
            // The dialog is owned by the main window. The screen reloads only when the dialog
            // returns true.
            var dialog = new Views.Dialogs.BuscarTicketDialog
            {
                Owner = Application.Current.MainWindow
            };
            if (dialog.ShowDialog() == true)
            {
                CargarEstadoCaja();
            }
        }

        public void VerDetalleMovimiento()
        {
            // With no movement selected, this opens the ticket search instead.
            if (MovimientoSeleccionado == null)
            {
                BuscarTicket();
                return;
            }
            AbrirComprobanteDeMovimiento(MovimientoSeleccionado);
        }

        /// <summary>
        /// Follows the same path as VerDetalleMovimiento: it opens the sale's detail dialog for the
        /// selected movement, or the ticket search when nothing is selected.
        /// </summary>
        public void RealizarDevolucion()
        {
            if (MovimientoSeleccionado == null)
            {
                BuscarTicket();
                return;
            }
            AbrirComprobanteDeMovimiento(MovimientoSeleccionado);
        }

        private void AbrirComprobanteDeMovimiento(MovimientoCaja mov)
        {
            try
            {
                using var db = new AppDbContext();
                Venta? venta = null;

                // A positive VentaId is tried first. A null value or a value of 0 or less falls
                // through to parsing Concepto.
                if (mov.VentaId.HasValue)
                {
                    if (mov.VentaId.Value > 0)
                    {
                        venta = db.Ventas.FirstOrDefault(v => v.Id == mov.VentaId.Value);
                    }
                }

                // The fallback looks for "Ticket #" followed by letters, digits, underscores or
                // hyphens. For example, Concepto "Venta Ticket #A-0012" gives "A-0012".
                if (venta == null && !string.IsNullOrWhiteSpace(mov.Concepto))
                {
                    var match = System.Text.RegularExpressions.Regex.Match(mov.Concepto, @"Ticket #([\w-]+)");
                    if (match.Success)
                    {
                        string numTicket = match.Groups[1].Value;
                        // The exact number wins; only without it is a longer ticket number that
                        // includes this one opened.
                        venta = db.Ventas.FirstOrDefault(v => v.NumeroTicket == numTicket) ?? db.Ventas.FirstOrDefault(v => v.NumeroTicket.Contains(numTicket));
                    }
                }

                // Neither the Id nor the text led to a sale, so the user is told and no dialog
                // opens.
                if (venta == null)
                {
                    MessageBox.Show($"El movimiento seleccionado '{mov.Tipo}' no tiene un comprobante de venta asociado.", "Información", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // The dialog receives only the sale Id. A true result means something may have
                // changed, so the cash state is reloaded.
                var dialog = new Views.Dialogs.DetalleVentaDialog(venta.Id) { Owner = Application.Current.MainWindow };
                if (dialog.ShowDialog() == true)
                {
                    CargarEstadoCaja();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al abrir comprobante: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
