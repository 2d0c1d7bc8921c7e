/*
 * Lists customers, filtered by text and ordered by name, and settles a selected customer's whole
 * account balance. Each load opens its own database context, replaces the contents of the bound
 * collection and re-announces the total debt, which is summed from the loaded rows. Changing the
 * filter reloads at once. A settled balance is set to zero, recorded as a cash income in the open
 * register session if there is one, and the list is then reloaded. MainViewModel is used here only
 * to stamp the movement with the current user's id.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ZalmeTro.Data;
using ZalmeTro.Models;

namespace ZalmeTro.ViewModels
{
    public class ClientesViewModel : ViewModelBase
    {
        private readonly MainViewModel _main;

        private string _filtro = string.Empty;
        public string Filtro
        {
            get => _filtro;
            set { if (SetProperty(ref _filtro, value)) CargarClientes(); }
        }

        public ObservableCollection<Cliente> ListaClientes { get; } = new();

        private Cliente? _clienteSeleccionado;
        public Cliente? ClienteSeleccionado
        {
            get => _clienteSeleccionado;
            set => SetProperty(ref _clienteSeleccionado, value);
        }

        /// <summary>
        /// Sums only the customers currently loaded, so with a filter active it covers just the
        /// filtered subset. It is not stored, which is why CargarClientes re-announces it after
        /// each reload.
        /// </summary>
        public decimal TotalDeudaEnLaCalle => ListaClientes.Sum(c => c.SaldoCuentaCorriente);

        public ICommand RecargarCommand { get; }
        public ICommand RegistrarCobroFiadoCommand { get; }

        public ClientesViewModel(MainViewModel main)
        {
            _main = main;
            RecargarCommand = new RelayCommand(CargarClientes);
            RegistrarCobroFiadoCommand = new RelayCommand(RegistrarCobro);
        }

        public void CargarClientes()
        {
            try
            {
                using var db = new AppDbContext();
                var query = db.Clientes.AsQueryable();
                // Lower-cased and trimmed once. Name matching lower-cases the column too, while
                // DNI and phone are compared as stored.
                var txt = Filtro.ToLower().Trim();

                if (!string.IsNullOrWhiteSpace(txt))
                {
                    query = query.Where(c => c.NombreCompleto.ToLower().Contains(txt) ||
                                             c.DNI.Contains(txt) ||
                                             c.Telefono.Contains(txt));
                }

                var lista = query.OrderBy(c => c.NombreCompleto).ToList();
                // Clearing and refilling keeps the same collection instance, which the getter-only
                // property and any binding to it depend on.
                ListaClientes.Clear();
                foreach (var c in lista) ListaClientes.Add(c);
                OnPropertyChanged(nameof(TotalDeudaEnLaCalle));
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al cargar clientes: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void RegistrarCobro()
        {
            // Zero or negative balances are refused, so only a positive debt can be settled.
            if (ClienteSeleccionado == null || ClienteSeleccionado.SaldoCuentaCorriente <= 0)
            {
                MessageBox.Show("Seleccione un cliente con saldo pendiente de pago.", "Aviso", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            try
            {
                using var db = new AppDbContext();
                // The customer is read again in this context so that the change is tracked and
                // saved. If the row no longer exists, the method returns without any message.
                var cli = db.Clientes.FirstOrDefault(c => c.Id == ClienteSeleccionado.Id);
                if (cli == null) return;

                // The whole outstanding balance is settled in cash; with a register session open
                // the money enters the drawer as an "Ingreso".
                decimal monto = cli.SaldoCuentaCorriente;
                cli.SaldoCuentaCorriente = 0;
                var caja = db.CajaSesiones.FirstOrDefault(c => c.Estado == "Abierta");
                if (caja != null)
                {
                    db.MovimientosCaja.Add(new MovimientoCaja
                    {
                        CajaSesionId = caja.Id,
                        FechaHora = DateTime.Now,
                        Tipo = "Ingreso",
                        Concepto = $"Cobro cuenta corriente - {cli.NombreCompleto}",
                        Monto = monto,
                        MetodoPago = "Efectivo",
                        UsuarioId = _main.UsuarioActual.Id
                    });
                    // The session's running total of miscellaneous income grows by the same
                    // amount, e.g. a balance of 1500 adds 1500 to both the movement and this
                    // total.
                    caja.TotalIngresosVarios += monto;
                }
                // A single SaveChanges writes the zeroed balance, the movement and the session
                // total together. Without an open session, only the balance changes.
                db.SaveChanges();

                MessageBox.Show($"Cobro de cuenta corriente registrado para {ClienteSeleccionado.NombreCompleto}.", "Cobro Exitoso", MessageBoxButton.OK, MessageBoxImage.Information);
                // Reloading brings the zeroed balance into the list and updates the debt total.
                CargarClientes();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al registrar el cobro: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
