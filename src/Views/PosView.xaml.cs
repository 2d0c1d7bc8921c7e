/*
 * Code-behind for the point-of-sale view. Choosing a suggested variant adds it to the cart, and
 * two buttons open the payment and promotion dialogs modally over the hosting window. Each handler
 * acts only when the DataContext is a PosViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using ZalmeTro.Models;
using ZalmeTro.ViewModels;
using ZalmeTro.Views.Dialogs;

namespace ZalmeTro.Views;

public partial class PosView : UserControl
{
    public PosView()
    {
        InitializeComponent();
    }

    // 🖱️ Manejo de autocompletado / escaneo de barras
    private void ListBoxSugerencias_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (DataContext is PosViewModel vm && sender is ListBox listBox)
        {
            // Only ArticuloVariante items are added. A selection that changes to null or to
            // another item type does nothing.
            if (listBox.SelectedItem is ArticuloVariante variante)
            {
                vm.AgregarVarianteAlCarrito(variante);
            }
        }
    }

    private void BtnCobroModal_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is PosViewModel vm)
        {
            var dlg = new CobroDialog(vm)
            {
                Owner = Window.GetWindow(this)
            };
            dlg.ShowDialog();
        }
    }

    private void BtnPromosDialog_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is PosViewModel vm)
        {
            var dlg = new PromoDescuentoDialog(vm)
            {
                Owner = Window.GetWindow(this)
            };
            dlg.ShowDialog();
        }
    }
}
