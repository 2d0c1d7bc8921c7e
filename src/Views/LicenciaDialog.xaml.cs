/*
 * Shows this machine's hardware id and installation id. It lets the user start a trial, activate a
 * serial, open a purchase message or exit. Starting a trial or activating a valid serial sets
 * DialogResult to true, which the caller needs to continue start-up. Exit sets it to false.
 */
using System;
using System.Diagnostics;
using System.Windows;
using ZalmeTro.Services;

namespace ZalmeTro.Views;

public partial class LicenciaDialog : Window
{
    private readonly string _hwId;
    private readonly string _instId;

    public LicenciaDialog()
    {
        InitializeComponent();
        // Read once when the dialog opens; both ids are reused for the trial, the purchase message
        // and serial validation.
        _hwId = LicenciaService.GetHardwareId();
        var data = LicenciaService.LoadOrCreateLicense();
        _instId = data.InstallationId;

        TxtHardwareId.Text = _hwId;
        TxtInstallationId.Text = _instId;
    }

    private void BtnTrial_Click(object sender, RoutedEventArgs e)
    {
        // If IniciarTrial returns false, the dialog stays open and this handler shows no message.
        if (LicenciaService.IniciarTrial(_hwId))
        {
            MessageBox.Show("✓ ¡Periodo de prueba de 15 días iniciado exitosamente!", "Prueba Activada", MessageBoxButton.OK, MessageBoxImage.Information);
            this.DialogResult = true;
            this.Close();
        }
    }

    private void BtnComprar_Click(object sender, RoutedEventArgs e)
    {
        // The message text carries both ids. UseShellExecute hands the link to the system's
        // default handler instead of treating it as an executable.
        string url = $"https://wa.me/5400000000000?text=Hola,%20deseo%20comprar%20una%20licencia%20de%20LORVOTRO%20Indumentaria.%20HWID:%20{_hwId}%20InstID:%20{_instId}";
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }

    private void BtnActivar_Click(object sender, RoutedEventArgs e)
    {
        string serial = TxtSerial.Text.Trim();
        if (string.IsNullOrWhiteSpace(serial))
        {
            TxtError.Text = "Por favor ingrese la clave serial de activación.";
            TxtError.Visibility = Visibility.Visible;
            return;
        }

        if (LicenciaService.ValidarLicencia(_hwId, _instId, serial))
        {
            // A serial is saved only after it validates, together with the installation id it was
            // checked against.
            LicenciaService.SaveLicense(new LicenseData
            {
                InstallationId = _instId,
                LicenseSerial = serial
            });
            MessageBox.Show("✓ ¡Licencia activada con éxito!", "Activación Exitosa", MessageBoxButton.OK, MessageBoxImage.Information);
            this.DialogResult = true;
            this.Close();
        }
        else
        {
            // Shows the reason the service recorded during the failed validation.
            TxtError.Text = LicenciaService.UltimoMensajeError;
            TxtError.Visibility = Visibility.Visible;
        }
    }

    private void BtnSalir_Click(object sender, RoutedEventArgs e)
    {
        this.DialogResult = false;
        this.Close();
    }
}
