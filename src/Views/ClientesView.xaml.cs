/*
 * Code-behind that only loads this user control's XAML layout.
 */
using System.Windows.Controls;

namespace ZalmeTro.Views;

public partial class ClientesView : UserControl
{
    public ClientesView()
    {
        InitializeComponent();
    }
}
