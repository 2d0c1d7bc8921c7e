/*
 * Shows a menu of discount and promotion options for a point-of-sale sale. A number key or an
 * option button is mapped to a code, which AplicarOpcion turns into one command on the
 * PosViewModel passed to the constructor. The dialog closes after the choice, or on Escape or the
 * close button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalmeTro.ViewModels;

namespace ZalmeTro.Views.Dialogs;

public partial class PromoDescuentoDialog : Window
{
    private readonly PosViewModel _vm;

    public PromoDescuentoDialog(PosViewModel vm)
    {
        InitializeComponent();
        _vm = vm;
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            // Top-row and numpad digits are treated the same; digits 8 and 9 have no option.
            case Key.D1 or Key.NumPad1: AplicarOpcion("1"); break;
            case Key.D2 or Key.NumPad2: AplicarOpcion("2"); break;
            case Key.D3 or Key.NumPad3: AplicarOpcion("3"); break;
            case Key.D4 or Key.NumPad4: AplicarOpcion("4"); break;
            case Key.D5 or Key.NumPad5: AplicarOpcion("5"); break;
            case Key.D6 or Key.NumPad6: AplicarOpcion("6"); break;
            case Key.D7 or Key.NumPad7: AplicarOpcion("7"); break;
            case Key.D0 or Key.NumPad0: AplicarOpcion("0"); break;
            case Key.Escape: Close(); break;
        }
    }

    private void BtnOpcion_Click(object sender, RoutedEventArgs e)
    {
        // The button's Tag carries the option code; a null ToString result falls back to "0",
        // which clears discounts.
        if (sender is FrameworkElement fe && fe.Tag != null)
            AplicarOpcion(fe.Tag.ToString() ?? "0");
    }

    /// <summary>
    /// Options 1 to 4 pass a percentage as a string, 5 to 7 run the promotion commands, and 0
    /// clears discounts. An unknown code runs no command but still closes the dialog.
    /// </summary>
    private void AplicarOpcion(string opcion)
    {
        switch (opcion)
        {
            case "1":
                _vm.AplicarDescuentoCommand.Execute("10"); break;
            case "2":
                _vm.AplicarDescuentoCommand.Execute("15"); break;
            case "3":
                _vm.AplicarDescuentoCommand.Execute("20"); break;
            case "4":
                _vm.AplicarDescuentoCommand.Execute("50"); break;
            case "5":
                _vm.AplicarPromo2x1Command.Execute(null); break;
            case "6":
                _vm.AplicarPromo3x2Command.Execute(null); break;
            case "7":
                _vm.AplicarPromoSegunda50Command.Execute(null); break;
            case "0":
                _vm.LimpiarDescuentosCommand.Execute(null); break;
        }
        Close();
    }

    private void BtnCerrar_Click(object sender, RoutedEventArgs e) => Close();
}
