namespace ZalmeTro.Models
{
    /// <summary>
    /// A customer. SaldoCuentaCorriente is what the customer owes on account.
    /// </summary>
    public class Cliente
    {
        public int Id { get; set; }
        public string NombreCompleto { get; set; } = string.Empty;
        public string DNI { get; set; } = string.Empty;
        public string Telefono { get; set; } = string.Empty;
        public string Direccion { get; set; } = string.Empty;
        public decimal LimiteCredito { get; set; }
        public decimal SaldoCuentaCorriente { get; set; }
        /// <summary>
        /// Whether sales may go on the customer's account; only the walk-in customer is seeded
        /// with false.
        /// </summary>
        public bool PermiteFiado { get; set; } = true;
    }
}
