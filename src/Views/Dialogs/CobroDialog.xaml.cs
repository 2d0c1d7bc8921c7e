using System.Windows;
using System.Windows.Controls;
using ZalmeTro.ViewModels;

namespace ZalmeTro.Views.Dialogs
{
    public partial class CobroDialog : Window
    {
        private readonly PosViewModel _posVM;

        public CobroDialog(PosViewModel posVM)
        {
            InitializeComponent();
            _posVM = posVM;

            // N0 shows the total without decimals.
            TxtTotal.Text = $"${_posVM.Total:N0}";
        }

        private void CmbMetodo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire while InitializeComponent is still building the window,
            // before PanelMixto exists.
            if (PanelMixto == null) return;
            // Mostrar/Ocultar panel de pago dividido solo si el Índice es 4 (Mixto)
            PanelMixto.Visibility = CmbMetodo.SelectedIndex == 4 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Charges the sale with the chosen method; the dialog closes only when the sale is saved.
        /// The two card items both count as "Tarjeta", the name the session counters match.
        /// </summary>
        private void BtnConfirmar_Click(object sender, RoutedEventArgs e)
        {
            decimal total = _posVM.Total;
            bool ok;
            // Item indexes are 1 and 2 for card, 3 for transfer, 4 for mixed, 5 for account, and
            // anything else for cash.
            switch (CmbMetodo.SelectedIndex)
            {
                case 1:
                case 2:
                    ok = _posVM.CompletarVenta("Tarjeta", 0, tarjeta: total);
                    break;
                case 3:
                    ok = _posVM.CompletarVenta("Transferencia", 0, transfer: total);
                    break;
                case 4:
                    // Unparsable boxes count as 0.
                    decimal.TryParse(TxtMixEfectivo.Text, out var efectivo);
                    decimal.TryParse(TxtMixTarjeta.Text, out var tarjeta);
                    decimal.TryParse(TxtMixTransfer.Text, out var transfer);
                    ok = _posVM.CompletarVenta("Mixto", efectivo, tarjeta, transfer);
                    break;
                case 5:
                    // Credit goes only to a selected customer allowed to buy on account, and only
                    // while the new balance stays within the customer's limit.
                    var cliente = _posVM.ClienteSeleccionado;
                    // A limit is exceeded only when the new balance goes past it. For example,
                    // balance 8000 plus total 2500 against a limit of 10000 gives 10500 and is
                    // rejected, while exactly 10000 is accepted.
                    if (cliente == null || !cliente.PermiteFiado || cliente.SaldoCuentaCorriente + total > cliente.LimiteCredito)
                    {
                        MessageBox.Show("El cliente seleccionado no tiene habilitada la cuenta corriente o la venta supera su límite de crédito.", "Aviso", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    ok = _posVM.CompletarVenta("Cuenta Corriente", 0, ctaCte: total);
                    break;
                default:
                    // The amount received is used when entered; otherwise the exact total is taken
                    // as received.
                    ok = _posVM.CompletarVenta("Efectivo", _posVM.MontoRecibido > 0 ? _posVM.MontoRecibido : total);
                    break;
            }

            // When the sale is not saved the dialog stays open so another method can be chosen.
            if (ok)
            {
                DialogResult = true;
                Close();
            }
        }
    }
}
