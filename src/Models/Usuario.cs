using System;
using System.Security.Cryptography;
using System.Text;

namespace ZalmeTro.Models
{
    /// <summary>
    /// A person who can log in. PasswordHash holds a salted PBKDF2-SHA256 hash of the password,
    /// written by CrearHash and checked by VerificarPassword.
    /// </summary>
    public class Usuario
    {
        private const int IteracionesHash = 600_000;

        public int Id { get; set; }
        public string NombreCompleto { get; set; } = string.Empty;
        public string Username { get; set; } = string.Empty;
        public string PasswordHash { get; set; } = string.Empty;
        public string Rol { get; set; } = string.Empty; // Administrador / Cajero
        /// <summary>
        /// The login lists only active users.
        /// </summary>
        public bool Activo { get; set; } = true;

        /// <summary>
        /// True for a hash stored before salting: uppercase hex SHA-256 with no salt. It still logs
        /// in, and the login replaces it with a salted one.
        /// </summary>
        public bool TieneHashAntiguo => PasswordHash.Length > 0 && !PasswordHash.StartsWith("PBKDF2$");

        /// <summary>
        /// A fresh random salt each call, so equal passwords get different hashes. Stored as
        /// "PBKDF2$iterations$salt$hash", salt and hash in Base64.
        /// </summary>
        public static string CrearHash(string password)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(16);
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, IteracionesHash, HashAlgorithmName.SHA256, 32);
            return $"PBKDF2${IteracionesHash}${Convert.ToBase64String(salt)}${Convert.ToBase64String(hash)}";
        }

        /// <summary>
        /// Hashes the typed password with the stored salt and iterations and compares in constant
        /// time. An empty PasswordHash matches no password.
        /// </summary>
        public bool VerificarPassword(string password)
        {
            var partes = PasswordHash.Split('$');
            if (partes.Length == 4 && partes[0] == "PBKDF2" && int.TryParse(partes[1], out int iteraciones))
            {
                byte[] hash = Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromBase64String(partes[2]), iteraciones, HashAlgorithmName.SHA256, 32);
                return CryptographicOperations.FixedTimeEquals(hash, Convert.FromBase64String(partes[3]));
            }
            return TieneHashAntiguo && Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password))) == PasswordHash;
        }
    }
}
