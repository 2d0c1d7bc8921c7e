/*
 * Sends double-click, Enter and context-menu actions on the movements grid to the view model. The
 * detail and reprint menu items both call VerDetalleMovimiento, and the return item calls
 * RealizarDevolucion.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalmeTro.ViewModels;

namespace ZalmeTro.Views;

public partial class CajaView : UserControl
{
    public CajaView()
    {
        InitializeComponent();
    }

    private void GridMovimientos_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (DataContext is CajaViewModel vm)
        {
            vm.VerDetalleMovimiento();
        }
    }

    private void GridMovimientos_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            if (DataContext is CajaViewModel vm)
            {
                vm.VerDetalleMovimiento();
                // Marking Enter handled stops the DataGrid's default Enter behaviour of moving the
                // selection to the next row.
                e.Handled = true;
            }
        }
    }

    private void MenuVerDetalle_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is CajaViewModel vm)
        {
            vm.VerDetalleMovimiento();
        }
    }

    private void MenuReimprimir_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is CajaViewModel vm)
        {
            vm.VerDetalleMovimiento();
        }
    }

    private void MenuDevolucion_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is CajaViewModel vm)
        {
            vm.RealizarDevolucion();
        }
    }
}
