using System.Windows;
using ZalmeTro.Data;
using ZalmeTro.Models;
using ZalmeTro.Services;
using Microsoft.EntityFrameworkCore;

namespace ZalmeTro.Views;

public partial class LoginWindow : Window
{
    /// <summary>
    /// Set only on a successful login; stays null when the window closes any other way.
    /// </summary>
    public Usuario? UsuarioSeleccionado { get; private set; }

    public LoginWindow()
    {
        InitializeComponent();
        TxtVersionLabel.Text = $"v{App.VersionString} Oficial";
        CargarUsuarios();
        CargarInfoLicencia();
    }

    private void CargarInfoLicencia()
    {
        try
        {
            var cached = LicenciaService.GetCachedLicense();
            // Contains is case-sensitive, and order decides: a type containing both "Vitalicia"
            // and "Prueba" shows as lifetime.
            if (cached.TipoLicencia.Contains("Vitalicia"))
            {
                TxtLicenciaBadge.Text = "🛡️ Licencia Vitalicia Activa • 1 PC";
            }
            else if (cached.TipoLicencia.Contains("Prueba") || cached.Estado.Contains("Trial"))
            {
                // Days truncates, so 1 day 23 h left shows 1; a past expiry clamps to 0 instead of
                // going negative.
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
            // Only active users are offered; preselecting the first lets Enter log in right away.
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

        // Runs even when the database read failed, so the password box still gets focus.
        TxtPassword.Focus();
    }

    private void TxtPassword_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == System.Windows.Input.Key.Enter)
        {
            // Enter reuses the click handler; the key args pass as RoutedEventArgs.
            BtnIngresar_Click(sender, e);
        }
    }

    private void BtnIngresar_Click(object sender, RoutedEventArgs e)
    {
        var seleccionado = CmbUsuarios.SelectedItem as Usuario;
        // With no user selected, nothing happens and no error is shown.
        if (seleccionado == null) return;

        // The same trimmed string is used for verifying and for rehashing, so both agree.
        string pass = TxtPassword.Password.Trim();
        
        // 🛡️ VERIFICACIÓN PBKDF2 con sal (Usuario.VerificarPassword)
        bool passwordCorrecta = seleccionado.VerificarPassword(pass);
        if (passwordCorrecta || string.IsNullOrEmpty(seleccionado.PasswordHash))
        {
            // A hash stored before salting is replaced by a salted one on its first good login.
            if (passwordCorrecta && seleccionado.TieneHashAntiguo) GuardarHashNuevo(seleccionado.Id, pass);
            UsuarioSeleccionado = seleccionado;
            // Setting DialogResult is only allowed when the window was opened with ShowDialog;
            // otherwise WPF throws InvalidOperationException.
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

    /// <summary>
    /// Reloads the user by id in a new context, because the selected instance came from a context
    /// already disposed.
    /// </summary>
    private static void GuardarHashNuevo(int usuarioId, string pass)
    {
        try
        {
            using var db = new AppDbContext();
            var usuario = db.Usuarios.Find(usuarioId);
            if (usuario == null) return;
            usuario.PasswordHash = Usuario.CrearHash(pass);
            db.SaveChanges();
        }
        catch
        {
            // The old hash stays and is replaced on a later login.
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
