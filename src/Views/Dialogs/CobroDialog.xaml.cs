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

            TxtTotal.Text = $"${_posVM.Total:N0}";
        }

        private void CmbMetodo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (PanelMixto == null) return;
            // Mostrar/Ocultar panel de pago dividido solo si el Índice es 4 (Mixto)
            PanelMixto.Visibility = CmbMetodo.SelectedIndex == 4 ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
