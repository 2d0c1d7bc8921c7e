/*
 * A named record holding only an integer key and a name.
 */
namespace ZalmeTro.Models
{
    public class Temporada
    {
        public int Id { get; set; }
        public string Nombre { get; set; } = string.Empty;
    }
}
