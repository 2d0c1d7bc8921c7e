/*
 * Fetches a JSON description of the latest release from a fixed address and turns it into an
 * UpdateInfo, or returns null when anything fails. UpdateInfo accepts several alternative key
 * names for the download link and for the notes. Its two accessor methods pick the first non-blank
 * value in a fixed order and fall back to built-in text. No version comparison happens here.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace ZalmeTro.Services
{
    public class UpdateInfo
    {
        [JsonPropertyName("version")]
        public string Version { get; set; } = string.Empty;

        [JsonPropertyName("url")]
        public string Url { get; set; } = string.Empty;

        [JsonPropertyName("download_url")]
        public string DownloadUrl { get; set; } = string.Empty;

        [JsonPropertyName("UrlDescarga")]
        public string UrlDescarga { get; set; } = string.Empty;

        [JsonPropertyName("changelog")]
        public string Changelog { get; set; } = string.Empty;

        [JsonPropertyName("release_notes")]
        public string ReleaseNotes { get; set; } = string.Empty;

        [JsonPropertyName("NotasVersion")]
        public string NotasVersion { get; set; } = string.Empty;

        [JsonPropertyName("installer_url")]
        public string InstallerUrl { get; set; } = string.Empty;

        [JsonPropertyName("is_mandatory")]
        public bool IsMandatory { get; set; } = false;

        /// <summary>
        /// Checks url, then UrlDescarga, then download_url, and installer_url is not consulted. For
        /// example, a blank url with UrlDescarga set returns UrlDescarga.
        /// </summary>
        public string ObtenerUrlDescarga()
        {
            if (!string.IsNullOrWhiteSpace(Url)) return Url;
            if (!string.IsNullOrWhiteSpace(UrlDescarga)) return UrlDescarga;
            if (!string.IsNullOrWhiteSpace(DownloadUrl)) return DownloadUrl;
            return "https://vendor.example/updates/ZalmeTro_Update.zip";
        }

        /// <summary>
        /// The order here is changelog, NotasVersion, release_notes.
        /// </summary>
        public string ObtenerNotas()
        {
            if (!string.IsNullOrWhiteSpace(Changelog)) return Changelog;
            if (!string.IsNullOrWhiteSpace(NotasVersion)) return NotasVersion;
            if (!string.IsNullOrWhiteSpace(ReleaseNotes)) return ReleaseNotes;
            return "Mejoras de rendimiento, impresión de tickets y correcciones generales.";
        }
    }

    public static class UpdateService
    {
        private const string UpdateUrl = "https://vendor.example/updates/indumentaria_latest.json";

        public static async Task<UpdateInfo?> VerificarActualizacionAsync()
        {
            try
            {
                // A new client is made for each check, with a 6-second limit, so a slow server
                // makes the check fail quickly.
                using var client = new HttpClient
                {
                    Timeout = TimeSpan.FromSeconds(6)
                };

                var json = await client.GetStringAsync(UpdateUrl);
                var options = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                };

                // Returns null when the body is the JSON literal null. Case-insensitive matching
                // lets keys differ in letter case from the attribute names.
                return JsonSerializer.Deserialize<UpdateInfo>(json, options);
            }
            catch(Exception ex)
            {
                // Overwrites a single error file under the local application data folder, and any
                // failure while logging is swallowed so that null is still returned.
                try
                {
                    var logPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZalmeTro");
                    System.IO.Directory.CreateDirectory(logPath);
                    System.IO.File.WriteAllText(System.IO.Path.Combine(logPath, "update_check_error.txt"), ex.ToString());
                }
                catch { }
                return null;
            }
        }
    }
}
