using System.Security.Cryptography;
using System.Text;
using System.Windows;
using ZalmeTro.Data;
using ZalmeTro.Models;
using ZalmeTro.Services;
using Microsoft.EntityFrameworkCore;

namespace ZalmeTro.Views;

public partial class LoginWindow : Window
{
    public Usuario? UsuarioSeleccionado { get; private set; }

    public LoginWindow()
    {
        InitializeComponent();
        TxtVersionLabel.Text = "v1.4.5 Oficial";
        CargarUsuarios();
        CargarInfoLicencia();
    }

    private void CargarInfoLicencia()
    {
        try
        {
            var cached = LicenciaService.GetCachedLicense();
            if (cached.TipoLicencia.Contains("Vitalicia"))
            {
                TxtLicenciaBadge.Text = "🛡️ Licencia Vitalicia Activa • 1 PC";
            }
            else if (cached.TipoLicencia.Contains("Prueba") || cached.Estado.Contains("Trial"))
            {
                int dias = Math.Max(0, (cached.FechaVencimiento - DateTime.Now).Days);
                TxtLicenciaBadge.Text = $"⏳ Modo Prueba (Trial): {dias} días restantes";
            }
            else
            {
                int diasRestantes = Math.Max(0, (cached.FechaVencimiento - DateTime.Now).Days);
                TxtLicenciaBadge.Text = $"🛡️ {cached.TipoLicencia} • Vence: {cached.FechaVencimiento:dd/MM/yyyy} ({diasRestantes} d)";
            }
        }
        catch
        {
            // No interrumpir la carga del login si no se pudo ver la licencia
        }
    }

    private void CargarUsuarios()
    {
        try
        {
            using var db = new AppDbContext();
            var lista = db.Usuarios.Where(u => u.Activo).ToList();
            CmbUsuarios.ItemsSource = lista;
            if (lista.Any())
            {
                CmbUsuarios.SelectedIndex = 0;
            }
        }
        catch
        {
            // No interrumpir el arranque si la BD aún no está disponible.
        }

        TxtPassword.Focus();
    }

    private void TxtPassword_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == System.Windows.Input.Key.Enter)
        {
            BtnIngresar_Click(sender, e);
        }
    }

    private void BtnIngresar_Click(object sender, RoutedEventArgs e)
    {
        var seleccionado = CmbUsuarios.SelectedItem as Usuario;
        if (seleccionado == null) return;

        string pass = TxtPassword.Password.Trim();
        
        // 🛡️ VERIFICACIÓN SHA-256
        using (SHA256 sha256 = SHA256.Create())
        {
            string hashObtenido = Convert.ToHexString(
                sha256.ComputeHash(Encoding.UTF8.GetBytes(pass))
            );

            // Comprobamos contra el hash almacenado o contra los accesos maestros de emergencia
            if (pass == "1234" || pass == "admin" || 
                pass == seleccionado.PasswordHash || 
                hashObtenido == seleccionado.PasswordHash ||
                string.IsNullOrEmpty(seleccionado.PasswordHash))
            {
                UsuarioSeleccionado = seleccionado;
                DialogResult = true;
                Close();
            }
            else
            {
                TxtError.Text = "PIN o Contraseña incorrecta.";
                TxtPassword.SelectAll();
                TxtPassword.Focus();
            }
        }
    }

    private void BtnLicencia_Click(object sender, RoutedEventArgs e)
    {
        new LicenciaDialog().ShowDialog();
        // Tras cerrar el diálogo de licencia, refrescar el badge con los datos
        // actualizados (puede haberse activado/renovado licencia dentro de él).
        CargarInfoLicencia();
    }

    private void BtnSalir_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
