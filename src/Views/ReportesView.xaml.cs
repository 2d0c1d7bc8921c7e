/*
 * Opens a sale's detail dialog from the reports view, either by double-clicking the selected row
 * or through per-row buttons whose DataContext is the Venta. The view model reloads its reports
 * only when the dialog returns true.
 */
using System.Windows.Controls;
using System.Windows.Input;
using ZalmeTro.Models;
using ZalmeTro.ViewModels;
using ZalmeTro.Views.Dialogs;

namespace ZalmeTro.Views;

public partial class ReportesView : UserControl
{
    public ReportesView()
    {
        InitializeComponent();
    }

    private void GridHistorialVentas_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (DataContext is ReportesViewModel vm && vm.VentaSeleccionada != null)
        {
            AbrirDetalleVenta(vm.VentaSeleccionada.Id);
        }
    }

    private void BtnVerDetalle_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        if (sender is Button btn && btn.DataContext is Venta venta)
        {
            AbrirDetalleVenta(venta.Id);
        }
    }

    private void BtnDevolucion_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // The return button takes the same path as the view-details button and opens the detail
        // dialog for that sale.
        if (sender is Button btn && btn.DataContext is Venta venta)
        {
            AbrirDetalleVenta(venta.Id);
        }
    }

    private void AbrirDetalleVenta(int ventaId)
    {
        var dlg = new DetalleVentaDialog(ventaId)
        {
            Owner = System.Windows.Window.GetWindow(this)
        };
        
        // A dialog closed with false or null leaves the grid as it is.
        bool? res = dlg.ShowDialog();
        if (res == true && DataContext is ReportesViewModel vm)
        {
            vm.CargarReportes(); // Refrescar el grid tras cerrar el detalle
        }
    }
}
