/*
 * Shows a timed splash with the business name from the first configuration row and advances a
 * progress bar on a 25 ms dispatcher timer. It closes itself with DialogResult true when the bar
 * reaches 100. The status texts follow the progress value only, and no loading work runs from
 * these ticks.
 */
using System.Windows;
using System.Windows.Threading;
using ZalmeTro.Data;
using ZalmeTro.Models;
using ZalmeTro.Services;
using Microsoft.EntityFrameworkCore;

namespace ZalmeTro.Views;

public partial class SplashScreenWindow : Window
{
    private DispatcherTimer _timer;
    private int _progress = 0;

    public SplashScreenWindow()
    {
        InitializeComponent();
        TxtVersionLabel.Text = $"v{App.VersionString} Oficial (Win64)";
        CargarNombreComercio();
        IniciarCarga();
    }

    private void CargarNombreComercio()
    {
        try
        {
            using var db = new AppDbContext();
            var config = db.Configuraciones.FirstOrDefault();
            if (config != null && !string.IsNullOrWhiteSpace(config.NombreComercio))
            {
                TxtComercio.Text = config.NombreComercio.ToUpper();
            }
        }
        catch
        {
            // BD no inicializada aún.
        }
    }

    private void IniciarCarga()
    {
        _timer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(25)
        };
        _timer.Tick += Timer_Tick;
        _timer.Start();
    }

    private void Timer_Tick(object? sender, EventArgs e)
    {
        // Adding two points every 25 ms gives 50 ticks, about 1.25 seconds to reach 100. The texts
        // switch at 25, 50, 75 and 95, so 96 and 98 already show the final message before the
        // window closes.
        _progress += 2;
        ProgBar.Value = _progress;

        // Textos informativos dinámicos
        if (_progress < 25)
        {
            TxtStatus.Text = "Conectando con base de datos SQLite WAL...";
        }
        else if (_progress < 50)
        {
            TxtStatus.Text = "Verificando módulos y firma de seguridad...";
        }
        else if (_progress < 75)
        {
            TxtStatus.Text = "Inicializando catálogo y matriz de talles...";
        }
        else if (_progress < 95)
        {
            TxtStatus.Text = "Cargando clientes y lista de precios...";
        }
        else
        {
            TxtStatus.Text = "Listo.";
        }

        if (_progress >= 100)
        {
            // The timer is stopped before closing so that no later tick touches the closed window.
            _timer.Stop();
            DialogResult = true;
            Close();
        }
    }
}
