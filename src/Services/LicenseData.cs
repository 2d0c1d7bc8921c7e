/*
 * Plain records serialized as JSON by LicenciaService: LicenseData holds the installation
 * identity, and CachedLicenseInfo holds the signed result of the last validation or trial.
 */
using System;

namespace ZalmeTro.Services
{
    public class LicenseData
    {
        public string InstallationId { get; set; } = string.Empty;
        public string LicenseSerial { get; set; } = string.Empty;
    }

    public class CachedLicenseInfo
    {
        public Guid ComercioId { get; set; } = Guid.Empty;
        public string TipoLicencia { get; set; } = "Sin Licencia";
        public string Estado { get; set; } = "✗ No Validada";
        /// <summary>
        /// Stays at DateTime.MinValue in an unvalidated record, so any later-than-now comparison
        /// treats it as expired.
        /// </summary>
        public DateTime FechaVencimiento { get; set; }
        public string NombreComercio { get; set; } = string.Empty;
        public int LimiteTerminales { get; set; } = 1;
        public int TerminalesActivas { get; set; } = 1;
        public string Signature { get; set; } = string.Empty;
    }
}
