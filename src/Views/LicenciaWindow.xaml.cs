/*
 * Shows this PC's hardware id and its stored installation id so the user can activate a serial
 * key, or request one by opening a prefilled message URL through the shell. Activation checks the
 * key against the displayed ids, saves the installation id and serial together, then opens the
 * login window and closes this one.
 */
using System.Diagnostics;
using System.Windows;
using ZalmeTro.Services;

namespace ZalmeTro.Views;

public partial class LicenciaWindow : Window
{
    public LicenciaWindow()
    {
        InitializeComponent();
        
        // The hardware id and the installation id (loaded, or created on first run) are copied
        // into the text boxes, and both click handlers read them back from there rather than
        // recomputing them.
        string hwid = LicenciaService.GetHardwareId();
        LicenseData licData = LicenciaService.LoadOrCreateLicense();
        
        TxtHwid.Text = hwid;
        TxtInstId.Text = licData.InstallationId;
    }

    private void BtnActivar_Click(object sender, RoutedEventArgs e)
    {
        string serialKey = TxtSerial.Text.Trim();
        
        // Because the input was trimmed above, a key made only of spaces is rejected here without
        // calling the validator.
        if (string.IsNullOrWhiteSpace(serialKey))
        {
            MessageBox.Show("Por favor ingrese la clave serial.", "Aviso", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        string hwid = TxtHwid.Text;
        string instId = TxtInstId.Text;
        
        bool valida = LicenciaService.ValidarLicencia(hwid, instId, serialKey);
        
        if (valida)
        {
            LicenciaService.SaveLicense(new LicenseData
            {
                InstallationId = instId,
                LicenseSerial = serialKey
            });
            
            MessageBox.Show("✓ ¡Licencia activada con éxito!", "Activado", MessageBoxButton.OK, MessageBoxImage.Information);
            
            var login = new LoginWindow();
            login.Show();
            Close();
        }
        else
        {
            MessageBox.Show("Clave serial no válida para este equipo o vencida.", "Error de Licencia", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void BtnPedirLicencia_Click(object sender, RoutedEventArgs e)
    {
        string hwid = TxtHwid.Text;
        string instId = TxtInstId.Text;
        
        // Redirección a WhatsApp con los datos
        string url = $"https://wa.me/5490000000000?text=Hola,%20deseo%20activar%20mi%20licencia%20de%20LORVOTRO%20Indumentaria.%20HWID:%20{hwid}%20InstID:%20{instId}";
        
        Process.Start(new ProcessStartInfo
        {
            FileName = url,
            UseShellExecute = true
        });
    }
}
