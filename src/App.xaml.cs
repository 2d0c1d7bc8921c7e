/*
 * Runs start-up: it installs crash handlers that write to a log file, keeps a single instance
 * through a named mutex and prepares the local database. It then checks the license, offers an
 * update, and shows the splash, login and main windows in that order. While these modal dialogs
 * run, shutdown is explicit, so closing one of them does not end the app. The app shuts down
 * whenever a step's dialog does not return true. Once the main window exists, shutdown follows
 * that window instead.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.EntityFrameworkCore;
using ZalmeTro.Views;

namespace ZalmeTro;

public partial class App : Application
{
    /// <summary>
    /// Compared with the version the update service reports, and both strings must parse as
    /// System.Version. For example, a remote "1.5.0" against "1.4.5" gives 1.5.0 &gt; 1.4.5, so the
    /// update prompt appears.
    /// </summary>
    public const string VersionString = "1.4.5";

    /// <summary>
    /// Kept in a static field so the named mutex stays owned for the life of this instance, and a
    /// second launch finds it already taken.
    /// </summary>
    private static System.Threading.Mutex? _mutex;

    protected override async void OnStartup(StartupEventArgs e)
    {
        // Marking the exception handled keeps the UI thread alive; the user gets a warning and the
        // crash is logged instead of the app closing. An exception that ends start-up leaves no
        // window open under explicit shutdown, so the app then shuts down instead of running on
        // invisibly while it holds the single-instance mutex.
        this.DispatcherUnhandledException += (s, args) =>
        {
            args.Handled = true;
            LogCrash(args.Exception);
            System.Windows.MessageBox.Show("Ocurrió un error inesperado:\n" + args.Exception.Message + "\n\nEl detalle se registró en crash_log.txt.", "Aviso de ZalmeTro", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            if (this.ShutdownMode == ShutdownMode.OnExplicitShutdown && !this.Windows.OfType<Window>().Any(w => w.IsVisible)) this.Shutdown();
        };

        // Exceptions from non-UI threads cannot be marked handled here, so they are only logged.
        AppDomain.CurrentDomain.UnhandledException += (s, args) =>
        {
            if (args.ExceptionObject is Exception ex) LogCrash(ex);
        };

        // Marking the exception observed stops the runtime from escalating a faulted task that
        // nobody awaited; it is logged instead.
        System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (s, args) =>
        {
            args.SetObserved();
            LogCrash(args.Exception);
        };

        bool createdNew;
        // Requests initial ownership. createdNew comes back false when a mutex of this name
        // already exists, meaning another instance is running.
        _mutex = new System.Threading.Mutex(true, "ZalmeTroSingleInstanceMutex", out createdNew);
        if (!createdNew)
        {
            System.Windows.MessageBox.Show("ZalmeTro ya se encuentra en ejecución.", "ZalmeTro", MessageBoxButton.OK, MessageBoxImage.Information);
            this.Shutdown();
            return;
        }

        // With the default mode, closing the license or splash dialog would close the last window
        // and end the app before the next window opens.
        this.ShutdownMode = ShutdownMode.OnExplicitShutdown;
        base.OnStartup(e);

        // Inicializar base de datos de forma sincronica y segura antes de mostrar login
        try
        {
            // Creates the schema if it is absent, switches SQLite to write-ahead logging with
            // normal sync, then runs migrations and seed data. A failure is shown to the user and
            // start-up goes on.
            using var db = new Data.AppDbContext();
            db.Database.EnsureCreated();
            db.Database.ExecuteSqlRaw("PRAGMA journal_mode=WAL;");
            db.Database.ExecuteSqlRaw("PRAGMA synchronous=NORMAL;");
            
            Data.AppDbContext.EjecutarMigracionesSeguras(db);
            Data.AppDbContext.SeedInitialData(db);
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show("Error inicializando base de datos local: " + ex.Message, "Error Fatal", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        // Validacion de Hardware, Licencia y Trial
        string currentHwId = Services.LicenciaService.GetHardwareId();
        var licData = Services.LicenciaService.LoadOrCreateLicense();

        // Checks the stored installation id and serial against this machine's hardware id. On
        // failure, the license dialog must return true by starting a trial or activating a serial,
        // or the app exits.
        if (!Services.LicenciaService.ValidarLicencia(currentHwId, licData.InstallationId, licData.LicenseSerial))
        {
            var licenciaDlg = new Views.LicenciaDialog();
            if (licenciaDlg.ShowDialog() != true)
            {
                this.Shutdown();
                return;
            }
        }

        // Verificar si existe nueva actualización en el servidor
        try
        {
            // Any exception in the update check or prompt is swallowed by the empty catch below,
            // so start-up continues to the splash screen.
            var updateInfo = await Services.UpdateService.VerificarActualizacionAsync();
            if (updateInfo != null && Version.TryParse(updateInfo.Version, out Version? remoteVersion) && Version.TryParse(VersionString, out Version? currentVersion))
            {
                if (remoteVersion > currentVersion)
                {
                    var res = System.Windows.MessageBox.Show(
                        $"¡Nueva versión {updateInfo.Version} disponible!\n\nNovedades / Mejoras:\n{updateInfo.ObtenerNotas()}\n\n¿Desea actualizar automáticamente ahora?",
                        "Actualización de ZalmeTro",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Information);

                    if (res == MessageBoxResult.Yes)
                    {
                        // After the update dialog closes, this instance shuts down whatever the
                        // dialog returned.
                        var updWindow = new Views.Dialogs.ActualizacionDialog(updateInfo);
                        updWindow.ShowDialog();
                        
                        this.Shutdown();
                        return;
                    }
                }
            }
        }
        catch { }

        var splash = new Views.SplashScreenWindow();
        if (splash.ShowDialog() != true)
        {
            this.Shutdown();
            return;
        }

        var login = new LoginWindow();
        // Login must return true and also set a selected user, which is passed on to the main
        // window.
        if (login.ShowDialog() != true || login.UsuarioSeleccionado == null)
        {
            this.Shutdown();
            return;
        }

        var main = new MainWindow(login.UsuarioSeleccionado);
        this.MainWindow = main;
        // From here on, closing the main window ends the app.
        this.ShutdownMode = ShutdownMode.OnMainWindowClose;
        main.Show();
    }

    /// <summary>
    /// Appends a timestamped entry with the full exception text to crash_log.txt in the roaming
    /// application data folder, creating the folder if needed. Errors while logging are ignored so
    /// a crash handler cannot throw again.
    /// </summary>
    private static void LogCrash(Exception ex)
    {
        try
        {
            string folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZalmeTro");
            System.IO.Directory.CreateDirectory(folder);
            System.IO.File.AppendAllText(System.IO.Path.Combine(folder, "crash_log.txt"), $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {ex.ToString()}\n\n");
        }
        catch { }
    }
}
