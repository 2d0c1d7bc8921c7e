/*
 * Handles the article grid's add and edit actions by opening the matching dialog. When a dialog
 * closes with true, it asks the view model to reapply its filters.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalmeTro.Views.Dialogs;
using ZalmeTro.ViewModels;

namespace ZalmeTro.Views;

public partial class ArticulosView : UserControl
{
    public ArticulosView()
    {
        InitializeComponent();
    }

    private void BtnNuevaPrenda_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is ArticulosViewModel vm)
        {
            var dialog = new NuevaPrendaDialog
            {
                Owner = Window.GetWindow(this)
            };

            if (dialog.ShowDialog() == true)
            {
                vm.AplicarFiltros();
            }
        }
    }

    private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (DataContext is ArticulosViewModel vm && vm.ArticuloSeleccionado != null)
        {
            AbrirEditarPrenda(vm.ArticuloSeleccionado.Id);
        }
    }

    private void BtnModificar_Click(object sender, RoutedEventArgs e)
    {
        // A button inside a row carries that row's Articulo as its DataContext. Without one, the
        // grid's selected article is edited instead.
        if (sender is Button btn && btn.DataContext is Models.Articulo row)
        {
            AbrirEditarPrenda(row.Id);
        }
        else if (DataContext is ArticulosViewModel vm && vm.ArticuloSeleccionado != null)
        {
            AbrirEditarPrenda(vm.ArticuloSeleccionado.Id);
        }
    }

    /// <summary>
    /// A cancelled dialog leaves the list as it is; only a true result calls AplicarFiltros.
    /// </summary>
    private void AbrirEditarPrenda(int articuloId)
    {
        var dialog = new EditarPrendaDialog(articuloId)
        {
            Owner = Window.GetWindow(this)
        };

        if (dialog.ShowDialog() == true)
        {
            if (DataContext is ArticulosViewModel vm)
            {
                vm.AplicarFiltros();
            }
        }
    }
}
