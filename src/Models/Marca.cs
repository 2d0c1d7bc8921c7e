/*
 * A named record with an Activo flag that defaults to true.
 */
namespace ZalmeTro.Models
{
    public class Marca
    {
        public int Id { get; set; }
        public string Nombre { get; set; } = string.Empty;
        public bool Activo { get; set; } = true;
    }
}
