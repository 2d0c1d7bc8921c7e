/*
 * Downloads an update archive from the URL that the UpdateInfo supplies and streams it to a fixed
 * temp file while moving the progress bar, then extracts it into a fixed temp folder. It then
 * writes a batch script that kills the running executable, copies the extracted files over the
 * application's base directory, removes the temp folder, restarts the program and deletes itself.
 * The script is launched, with elevation if possible, and the application shuts down. A shared
 * cancellation source links the Cancel button to the download, and the load handler uses it to
 * tell a user cancel from a real failure.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ZalmeTro.Services;
using System.IO.Compression;
using System.Diagnostics;

namespace ZalmeTro.Views.Dialogs
{
    public partial class ActualizacionDialog : Window
    {
        private readonly UpdateInfo _updateInfo;
        /// <summary>
        /// Cancelled only by the Cancel button; its token goes to the request, the stream reads and
        /// the writes, so a cancel makes the pending await throw.
        /// </summary>
        private readonly CancellationTokenSource _cts = new();

        public ActualizacionDialog(UpdateInfo updateInfo)
        {
            InitializeComponent();
            _updateInfo = updateInfo;
            // The download starts on Loaded rather than in the constructor, so the window is
            // already shown when progress updates begin.
            Loaded += ActualizacionDialog_Loaded;
        }

        /// <summary>
        /// An async void event handler has no caller awaiting it, so every exception from the
        /// download must be caught here.
        /// </summary>
        private async void ActualizacionDialog_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                await IniciarDescargaAsync();
            }
            catch (Exception ex)
            {
                // After a cancel, BtnCancelar_Click has already closed the dialog, so the
                // resulting exception is swallowed without a message or a second Close.
                if (!_cts.IsCancellationRequested)
                {
                    MessageBox.Show($"Error al descargar la actualización:\n{ex.Message}", "Error de Actualización", MessageBoxButton.OK, MessageBoxImage.Error);
                    DialogResult = false;
                    Close();
                }
            }
        }

        private async Task IniciarDescargaAsync()
        {
            string url = _updateInfo.ObtenerUrlDescarga();
            if (string.IsNullOrWhiteSpace(url))
            {
                throw new InvalidOperationException("No se encontró una URL de descarga válida.");
            }

            // The fixed names mean a leftover from an earlier attempt would collide, hence the
            // cleanup just below.
            string tempZipPath = Path.Combine(Path.GetTempPath(), "ZalmeTro_Update.zip");
            string tempExtractPath = Path.Combine(Path.GetTempPath(), "ZalmeTro_Update");

            // Limpiar archivos previos
            if (File.Exists(tempZipPath)) File.Delete(tempZipPath);
            // ExtractToDirectory throws if a target file already exists, so the old folder is
            // removed recursively first.
            if (Directory.Exists(tempExtractPath)) Directory.Delete(tempExtractPath, true);

            // Descargar el archivo
            using var client = new HttpClient();
            // ResponseHeadersRead returns as soon as the headers arrive, so the body is read in
            // chunks below instead of being buffered whole, which is what lets progress be shown.
            using var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, _cts.Token);
            response.EnsureSuccessStatusCode();

            // Null when the server sends no length; the download still completes, but the progress
            // text is never updated.
            long? totalBytes = response.Content.Headers.ContentLength;
            using var contentStream = await response.Content.ReadAsStreamAsync(_cts.Token);
            using var fileStream = new FileStream(tempZipPath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true);

            var buffer = new byte[8192];
            long totalRead = 0;
            int read;

            while ((read = await contentStream.ReadAsync(buffer, _cts.Token)) > 0)
            {
                await fileStream.WriteAsync(buffer, 0, read, _cts.Token);
                totalRead += read;

                if (totalBytes.HasValue && totalBytes.Value > 0)
                {
                    // Example: 3,145,728 of 12,582,912 bytes gives 25, shown as "25%" and "3.00 MB
                    // de 12.00 MB".
                    double percentage = (double)totalRead / totalBytes.Value * 100;
                    double totalMb = totalBytes.Value / 1024.0 / 1024.0;
                    double readMb = totalRead / 1024.0 / 1024.0;

                    Dispatcher.Invoke(() =>
                    {
                        ProgBar.Value = percentage;
                        TxtPorcentaje.Text = $"{(int)percentage}%";
                        TxtProgreso.Text = $"Descargando: {readMb:F2} MB de {totalMb:F2} MB";
                    });
                }
            }

            // The file must be flushed and released before extraction; FileShare.None would
            // otherwise block the read, and unwritten bytes would leave the archive truncated.
            await fileStream.FlushAsync();
            fileStream.Close();

            Dispatcher.Invoke(() => TxtProgreso.Text = "Extrayendo archivos...");

            // Extraer el ZIP
            ZipFile.ExtractToDirectory(tempZipPath, tempExtractPath);

            File.Delete(tempZipPath);

            Dispatcher.Invoke(() => TxtProgreso.Text = "Instalando y reiniciando sistema...");

            // Generar y ejecutar el script batch para copiar archivos y reiniciar
            GenerarEIniciarBatch(tempExtractPath);

            DialogResult = true;
            Close();
        }

        private void GenerarEIniciarBatch(string extractPath)
        {
            // Trimming the trailing backslash keeps the script's "{currentDir}\\..." paths from
            // getting a doubled separator.
            string currentDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');
            // MainModule can be null, so the path falls back to a fixed executable name in the
            // base directory.
            string exePath = Process.GetCurrentProcess().MainModule?.FileName ?? Path.Combine(currentDir, "ZalmeTro.exe");
            string exeName = Path.GetFileName(exePath);

            string batchPath = Path.Combine(Path.GetTempPath(), "update_zalmetro.bat");

            // Escapar '%' para que cmd no expanda variables dentro de las rutas
            currentDir = currentDir.Replace("%", "%%");
            exePath = exePath.Replace("%", "%%");
            exeName = exeName.Replace("%", "%%");
            extractPath = extractPath.Replace("%", "%%");

            // taskkill /f ends the program by image name and starts the log with ">", while later
            // steps append with ">>". Pinging localhost three times gives about a two-second pause
            // so that file handles are released before xcopy runs. The empty quoted title after
            // start stops the quoted exe path from being read as a window title. "%~f0" is left
            // unescaped on purpose, because it is the script's own full path.
            string[] lines = new string[]
            {
                "@echo off",
                "title Actualizador de Tienda Demo",
                "echo Esperando a que el sistema se cierre...",
                $"taskkill /f /im \"{exeName}\" > \"{currentDir}\\update_log.txt\" 2>&1",
                "ping 127.0.0.1 -n 3 >nul",
                "echo Instalando nueva version...",
                $"xcopy /y /s /e /i \"{extractPath}\\*.*\" \"{currentDir}\\\" >> \"{currentDir}\\update_log.txt\" 2>&1",
                $"rmdir /s /q \"{extractPath}\" >> \"{currentDir}\\update_log.txt\" 2>&1",
                "echo Iniciando el sistema actualizado...",
                "start \"\" \"" + exePath + "\"",
                "del \"%~f0\""
            };
            File.WriteAllLines(batchPath, lines);

            // Ejecutar forzando solicitud de privilegios de administrador (runas) para asegurar permisos de escritura
            try
            {
                // The runas verb needs UseShellExecute and raises an elevation prompt. If Start
                // throws for any reason, such as the user declining the prompt, the catch runs the
                // same script without elevation.
                var startInfo = new ProcessStartInfo
                {
                    FileName = batchPath,
                    UseShellExecute = true,
                    CreateNoWindow = false,
                    WindowStyle = ProcessWindowStyle.Normal,
                    Verb = "runas"
                };
                Process.Start(startInfo);
            }
            catch
            {
                // Fallback sin elevación si el usuario cancela
                var startInfoNormal = new ProcessStartInfo
                {
                    FileName = batchPath,
                    UseShellExecute = true,
                    CreateNoWindow = false,
                    WindowStyle = ProcessWindowStyle.Normal
                };
                Process.Start(startInfoNormal);
            }

            // Cerrar la aplicación de inmediato
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Cancelling makes the pending download await throw; the load handler then sees
        /// IsCancellationRequested and stays silent.
        /// </summary>
        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            _cts.Cancel();
            DialogResult = false;
            Close();
        }
    }
}
