/*
 * Shows the shortcuts window, which has no logic of its own; the Close button, Escape or Enter
 * close it, and the key press is marked handled.
 */
using System.Windows;
using System.Windows.Input;

namespace ZalmeTro.Views.Dialogs
{
    public partial class AtajosDialog : Window
    {
        public AtajosDialog()
        {
            InitializeComponent();
        }

        private void BtnCerrar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape || e.Key == Key.Enter)
            {
                Close();
                e.Handled = true;
            }
        }
    }
}
