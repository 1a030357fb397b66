using PGNucleo;

namespace PAComun.Clases
{
    /// <summary>The configuration of the IP terminal IDRecurso has changed: the line serving it reloads it (parts 018 → 055).</summary>
    public partial class EventoRecargarConfiguracionTerminal : PGEvento
    {
        public int IDRecurso { get; set; }
    }
}
