namespace ZalmeTro.Models
{
    /// <summary>
    /// A person who can log in. PasswordHash holds the uppercase hex SHA-256 of the password.
    /// </summary>
    public class Usuario
    {
        public int Id { get; set; }
        public string NombreCompleto { get; set; } = string.Empty;
        public string Username { get; set; } = string.Empty;
        public string PasswordHash { get; set; } = string.Empty;
        public string Rol { get; set; } = string.Empty; // Administrador / Cajero
        /// <summary>
        /// The login lists only active users.
        /// </summary>
        public bool Activo { get; set; } = true;
    }
}
