/*
 * Manages this machine's license state in two JSON files under the user's roaming application-data
 * folder: one holds the installation identity and the other a signed cache of the last validation
 * result. Callers get a hardware id from GetHardwareId and an installation id from
 * LoadOrCreateLicense, then pass both with a typed serial to ValidarLicencia. ValidarLicencia
 * tries an online activation, then offline serial patterns, then a still-valid cached result. Each
 * success writes a cache record signed with a SHA-256 digest of its fields plus the salt, and
 * GetCachedLicense falls back to a default unvalidated record when the cache is missing,
 * unreadable or fails that check. IniciarTrial writes a 15-day trial record through the same
 * cache.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Win32;

namespace ZalmeTro.Services
{
    /// <summary>
    /// All state lives in the two JSON files and in UltimoMensajeError; the class keeps nothing
    /// else between calls.
    /// </summary>
    public static class LicenciaService
    {
        private static readonly string LicenseDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "ZalmeTro");

        private static readonly string LicenseFilePath = Path.Combine(
            LicenseDirectory,
            "license.json");

        private static readonly string CacheFilePath = Path.Combine(
            LicenseDirectory,
            "license_cache.json");

        /// <summary>
        /// Mixed into every offline serial hash and into the cache signature, so changing it
        /// invalidates all issued offline serials and every existing cache record.
        /// </summary>
        private const string Salt = "YOUR-LICENSE-SALT";
        private const string ApiUrl = "https://lorvotro.example/api/licencia/activar";

        /// <summary>
        /// Public and settable with a default text; no method in this class assigns it.
        /// </summary>
        public static string UltimoMensajeError { get; set; } = "Serial de licencia no válido o expirado.";

        /// <summary>
        /// Returns 16 uppercase hex characters, the first 8 bytes of a SHA-256 digest of the
        /// Windows MachineGuid or of a fallback string.
        /// </summary>
        public static string GetHardwareId()
        {
            // Kept when the registry key or value is absent or empty, so every such machine ends
            // up with the same id.
            string rawMachineId = "ZALMETRO-HWID";

            try
            {
                using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
                var machineGuid = key?.GetValue("MachineGuid")?.ToString();
                if (!string.IsNullOrEmpty(machineGuid))
                {
                    rawMachineId = machineGuid;
                }
            }
            catch
            {
                // Reached only when the registry read throws, for example on a platform without a
                // registry, so the id then changes if the machine name or processor count changes.
                rawMachineId = Environment.MachineName + "-" + Environment.ProcessorCount.ToString();
            }

            using var sha256 = SHA256.Create();
            var hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(rawMachineId));
            // Convert.ToHexString emits uppercase, and 16 hex characters cover the first 8 digest
            // bytes.
            return Convert.ToHexString(hashBytes).Substring(0, 16);
        }

        /// <summary>
        /// Returns the saved installation record, or creates and saves a new one when the file is
        /// missing, unparsable or has an empty InstallationId, so a corrupt file is silently
        /// replaced.
        /// </summary>
        public static LicenseData LoadOrCreateLicense()
        {
            Directory.CreateDirectory(LicenseDirectory);

            if (File.Exists(LicenseFilePath))
            {
                try
                {
                    var json = File.ReadAllText(LicenseFilePath);
                    var license = JsonSerializer.Deserialize<LicenseData>(json);
                    if (license != null && !string.IsNullOrEmpty(license.InstallationId))
                    {
                        return license;
                    }
                }
                catch
                {
                }
            }

            var random = new Random();
            // The upper bound of Next is exclusive, so ids run from 100000 to 999998 and always
            // have six digits.
            string installationId = random.Next(100000, 999999).ToString();
            var newLicense = new LicenseData { InstallationId = installationId };
            SaveLicense(newLicense);
            return newLicense;
        }

        /// <summary>
        /// Overwrites the whole file with indented JSON, creating the folder first in case nothing
        /// else has.
        /// </summary>
        public static void SaveLicense(LicenseData data)
        {
            Directory.CreateDirectory(LicenseDirectory);
            var json = JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(LicenseFilePath, json);
        }

        /// <summary>
        /// Never returns null: a missing file, bad JSON or a signature mismatch all give a fresh
        /// default whose Estado does not start with the validated marker.
        /// </summary>
        public static CachedLicenseInfo GetCachedLicense()
        {
            if (File.Exists(CacheFilePath))
            {
                try
                {
                    var json = File.ReadAllText(CacheFilePath);
                    var cache = JsonSerializer.Deserialize<CachedLicenseInfo>(json);
                    if (cache != null && VerifySignature(cache))
                    {
                        return cache;
                    }
                }
                catch
                {
                }
            }

            return new CachedLicenseInfo();
        }

        /// <summary>
        /// Checks sources in order and returns true at the first success, writing a new signed
        /// cache each time: cloud, annual, monthly, lifetime patterns, then a previous cache.
        /// </summary>
        public static bool ValidarLicencia(string hardwareId, string installationId, string serial)
        {
            if (string.IsNullOrWhiteSpace(serial)) return false;
            
            // Normalized once so the cloud request and the offline comparisons see the same text.
            string s = serial.Trim().ToUpper();

            // 1. Intentar Validación Cloud
            try
            {
                // Keeps offline users waiting about three seconds at most; any exception,
                // including a timeout or bad JSON, falls through to the offline checks.
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(3) };
                // The serial travels in the InstallationId field; the installationId parameter is
                // not sent.
                var request = new
                {
                    InstallationId = s,
                    Hardware = hardwareId.ToUpper(),
                    MachineName = Environment.MachineName,
                    Rubro = "ZalmeTro"
                };

                // A non-success status is not treated as an error and simply falls through to the
                // offline checks.
                var response = client.PostAsJsonAsync(ApiUrl, request).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    var content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    using var doc = JsonDocument.Parse(content);
                    var root = doc.RootElement;

                    // A missing field takes a default, but a present field of the wrong JSON type
                    // makes its Get call throw, which discards the whole cloud result.
                    string nombreComercio = root.TryGetProperty("nombreComercio", out var nm) ? nm.GetString() ?? "ZalmeTro & Moda" : "ZalmeTro & Moda";
                    string tipoLicencia = root.TryGetProperty("tipoLicencia", out var tp) ? tp.GetString() ?? "Mensual" : "Mensual";
                    DateTime fechaVencimiento = root.TryGetProperty("fechaVencimiento", out var fv) ? fv.GetDateTime() : DateTime.Now.AddYears(1);
                    int limiteTerminales = root.TryGetProperty("limiteTerminales", out var lm) ? lm.GetInt32() : 1;
                    int terminalesActivas = root.TryGetProperty("terminalesActivas", out var ta) ? ta.GetInt32() : 1;

                    // ComercioId is a new GUID on each validation rather than a value from the
                    // server, and it is part of the signature.
                    var info = new CachedLicenseInfo
                    {
                        ComercioId = Guid.NewGuid(),
                        TipoLicencia = tipoLicencia,
                        Estado = $"✓ Validada Cloud ({tipoLicencia})",
                        FechaVencimiento = fechaVencimiento,
                        NombreComercio = nombreComercio,
                        LimiteTerminales = limiteTerminales,
                        TerminalesActivas = terminalesActivas
                    };
                    // Must be assigned after every other field, since GenerateSignature reads
                    // them.
                    info.Signature = GenerateSignature(info);

                    Directory.CreateDirectory(LicenseDirectory);
                    File.WriteAllText(CacheFilePath, JsonSerializer.Serialize(info));
                    return true;
                }
            }
            catch
            {
            }

            // 2. Intentar Validación Offline
            // Patrón Anual Offline
            string rawAnual = Salt + "ANUAL" + hardwareId.Trim().ToUpper() + installationId.Trim();
            // The annual serial is "ANU-" plus three groups of four hex characters from the first
            // 6 digest bytes, shaped like ANU-1A2B-3C4D-5E6F.
            if (CheckOfflineMatch(rawAnual, "ANU-", s))
            {
                return SaveOfflineCache("Licencia Anual Offline", DateTime.Now.AddYears(1), "✓ Validada Offline (1 Año)");
            }

            // Patrón Mensual Offline (1 mes - 30 días)
            string rawMensual = Salt + "MENSUAL" + hardwareId.Trim().ToUpper() + installationId.Trim();
            // Same shape as the annual check, but MENSUAL is in the hashed text and the prefix is
            // MEN-.
            if (CheckOfflineMatch(rawMensual, "MEN-", s))
            {
                return SaveOfflineCache("Licencia Mensual Offline", DateTime.Now.AddDays(30), "✓ Validada Offline (30 Días)");
            }

            // Patrón Vitalicia Original (SHA256 de Hardware)
            string raw = Salt + hardwareId.Trim().ToUpper() + installationId.Trim();
            using var sha256 = SHA256.Create();
            var hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(raw));
            var hashStr = Convert.ToHexString(hashBytes);
            // One digest gives two accepted forms: if the hex began 0123456789ABCDEF, both
            // 0123-4567-89AB-CDEF and VIT-0123-4567-89AB match.
            string expectedOriginal = $"{hashStr.Substring(0, 4)}-{hashStr.Substring(4, 4)}-{hashStr.Substring(8, 4)}-{hashStr.Substring(12, 4)}";

            // Patrón Vitalicia Rápida (VIT-XXXX-XXXX-XXXX)
            string expectedVit = $"VIT-{hashStr.Substring(0, 4)}-{hashStr.Substring(4, 4)}-{hashStr.Substring(8, 4)}";

            if (string.Equals(expectedOriginal, s, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(expectedVit, s, StringComparison.OrdinalIgnoreCase))
            {
                // Sets a 50-year expiry; the cache check below also accepts any type containing
                // Vitalicia whatever its date.
                return SaveOfflineCache("Licencia Vitalicia Offline", DateTime.Now.AddYears(50), "✓ Validada Offline (Vitalicia)");
            }

            // An earlier signed success still counts if it is lifetime or unexpired, so entering a
            // wrong serial later does not revoke it; trial records start with a different Estado
            // and are not accepted here.
            var cache = GetCachedLicense();
            if (cache.Estado.StartsWith("✓ Validada"))
            {
                if (cache.TipoLicencia.Contains("Vitalicia") || cache.FechaVencimiento > DateTime.Now)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rebuilds the expected prefixed serial from raw and compares it case-insensitively.
        /// </summary>
        private static bool CheckOfflineMatch(string raw, string prefix, string inputSerial)
        {
            using var sha256 = SHA256.Create();
            var hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(raw));
            var hashStr = Convert.ToHexString(hashBytes);
            string expected = $"{prefix}{hashStr.Substring(0, 4)}-{hashStr.Substring(4, 4)}-{hashStr.Substring(8, 4)}";
            return string.Equals(expected, inputSerial, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Always returns true so callers can return its result directly.
        /// </summary>
        private static bool SaveOfflineCache(string tipo, DateTime vence, string estado)
        {
            var info = new CachedLicenseInfo
            {
                ComercioId = Guid.NewGuid(),
                TipoLicencia = tipo,
                Estado = estado,
                FechaVencimiento = vence,
                NombreComercio = "Boutique LORVOTRO (Activo)",
                LimiteTerminales = 1,
                TerminalesActivas = 1
            };
            info.Signature = GenerateSignature(info);
            Directory.CreateDirectory(LicenseDirectory);
            File.WriteAllText(CacheFilePath, JsonSerializer.Serialize(info));
            return true;
        }

        /// <summary>
        /// An unexpired trial is reused without extending its end date; otherwise a new 15-day
        /// trial is written, even over an expired trial or a validated license record.
        /// </summary>
        public static bool IniciarTrial(string hardwareId)
        {
            var cache = GetCachedLicense();
            if (cache.Estado.Contains("Trial Activo") && cache.FechaVencimiento > DateTime.Now)
            {
                return true;
            }

            var info = new CachedLicenseInfo
            {
                ComercioId = Guid.NewGuid(),
                TipoLicencia = "Periodo de Prueba (15 Días)",
                Estado = "✓ Trial Activo",
                FechaVencimiento = DateTime.Now.AddDays(15),
                NombreComercio = "Boutique LORVOTRO (Demo)",
                LimiteTerminales = 1,
                TerminalesActivas = 1
            };
            info.Signature = GenerateSignature(info);

            Directory.CreateDirectory(LicenseDirectory);
            File.WriteAllText(CacheFilePath, JsonSerializer.Serialize(info));
            return true;
        }

        /// <summary>
        /// Covers ComercioId, TipoLicencia, FechaVencimiento, NombreComercio, LimiteTerminales and
        /// the salt; Estado and TerminalesActivas are not part of it.
        /// </summary>
        private static string GenerateSignature(CachedLicenseInfo info)
        {
            // Changing the field order, the separator or the date format changes every digest and
            // makes existing cache files fail verification.
            string raw = $"{info.ComercioId}|{info.TipoLicencia}|{info.FechaVencimiento:O}|{info.NombreComercio}|{info.LimiteTerminales}|{Salt}";
            using var sha256 = SHA256.Create();
            var hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(raw));
            return Convert.ToHexString(hashBytes);
        }

        /// <summary>
        /// An empty signature, which is the default for a new record, fails at once.
        /// </summary>
        private static bool VerifySignature(CachedLicenseInfo info)
        {
            if (string.IsNullOrEmpty(info.Signature)) return false;
            var expected = GenerateSignature(info);
            return string.Equals(expected, info.Signature, StringComparison.OrdinalIgnoreCase);
        }
    }
}
