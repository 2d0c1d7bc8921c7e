/*
 * Hosts the main shell, bound to a MainViewModel built for the logged-in user, and maps function
 * keys and Escape to commands on that view model or on its point-of-sale view model. Keys are
 * caught in the preview phase, so shortcuts run before the focused control sees them, and a
 * handled case sets Handled to stop further processing. The payment and promotion dialogs open
 * modally and are owned by this window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalmeTro.Models;
using ZalmeTro.ViewModels;
using ZalmeTro.Views.Dialogs;

namespace ZalmeTro.Views;

public partial class MainWindow : Window
{
    private readonly MainViewModel _vm;

    public MainWindow(Usuario usuario)
    {
        InitializeComponent();
        _vm = new MainViewModel(usuario);
        DataContext = _vm;
    }

    private void BtnFullscreen_Click(object sender, RoutedEventArgs e)
    {
        _vm.ToggleFullscreen();
    }

    private void BtnAtajos_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new AtajosDialog
        {
            Owner = this
        };
        dlg.ShowDialog();
    }

    // 🕹️ HANDLER SILENCIOSO DE ATAJOS DE TECLADO F1-F12 & ESC
    private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Shortcuts that act on the ticket apply only while the point-of-sale view is the current
        // view, tested by reference against PosVM.
        bool posActive = _vm.CurrentView == _vm.PosVM;

        // With Alt held, or for F10, which WPF reports as a system key, the real key is in
        // SystemKey; without this F10 would never reach its case.
        switch (e.Key == Key.System ? e.SystemKey : e.Key)
        {
            case Key.F1: // 💸 Cobro Rápido Efectivo o Help
                // With items in the cart, F1 charges in cash at once. With an empty cart or
                // outside the POS view, it opens the shortcut help instead.
                if (posActive && _vm.PosVM.Carrito.Count > 0)
                {
                    _vm.PosVM.CobrarEfectivoRapidoCommand.Execute(null);
                    e.Handled = true;
                }
                else
                {
                    BtnAtajos_Click(sender, e); // Abre la ventana de ayuda si no hay carrito
                    e.Handled = true;
                }
                break;

            case Key.F2: // 💳 Cobro en Modal (o F10)
            case Key.F10:
                if (posActive)
                {
                    AbrirCobroModal();
                    e.Handled = true;
                }
                break;

            case Key.F3: // 🎁 Promos & Descuentos
                if (posActive)
                {
                    var dlg = new PromoDescuentoDialog(_vm.PosVM) { Owner = this };
                    dlg.ShowDialog();
                    e.Handled = true;
                }
                break;

            case Key.F4: // 👥 CRM Clientes
                _vm.NavClientesCommand.Execute(null);
                e.Handled = true;
                break;

            case Key.F5: // 📊 Reportes
                // Reports navigation is guarded by CanExecute, yet F5 is marked handled either
                // way, so the key is consumed even when navigation is refused.
                if (_vm.NavReportesCommand.CanExecute(null))
                    _vm.NavReportesCommand.Execute(null);
                e.Handled = true;
                break;

            case Key.F6: // 👕 Artículos
                _vm.NavArticulosCommand.Execute(null);
                e.Handled = true;
                break;

            case Key.F7: // 🏷️ Etiquetas
                _vm.NavEtiquetasCommand.Execute(null);
                e.Handled = true;
                break;

            case Key.F8: // 💵 Caja
                _vm.NavCajaCommand.Execute(null);
                e.Handled = true;
                break;

            case Key.F11: // 🖥️ Pantalla Completa
                _vm.ToggleFullscreen();
                e.Handled = true;
                break;

            case Key.F12: // 🛒 Pos
                _vm.NavPosCommand.Execute(null);
                e.Handled = true;
                break;

            case Key.Escape:
                // Escape is captured only when there is a ticket to lose, and it is consumed
                // whether the user answers Yes or No. Otherwise it passes on unhandled.
                if (posActive && _vm.PosVM.Carrito.Count > 0)
                {
                    var res = MessageBox.Show(
                        "¿Desea cancelar el ticket en curso y vaciar el carrito?",
                        "Confirmar",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question
                    );
                    if (res == MessageBoxResult.Yes)
                    {
                        _vm.PosVM.VaciarCarritoCommand.Execute(null);
                    }
                    e.Handled = true;
                }
                break;
        }
    }

    private void AbrirCobroModal()
    {
        // F2 and F10 reach this method without a cart check, so an empty ticket is refused with a
        // message instead of opening the payment dialog.
        if (_vm.PosVM.Carrito.Count == 0)
        {
            MessageBox.Show(
                "El ticket está vacío. Agregue prendas para cobrar.",
                "ZalmeTro",
                MessageBoxButton.OK,
                MessageBoxImage.Information
            );
            return;
        }

        var dlg = new CobroDialog(_vm.PosVM)
        {
            Owner = this
        };
        dlg.ShowDialog();
    }
}
