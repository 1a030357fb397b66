using PGNucleo;

namespace PAComun.ServicioAlarmas
{
    /// <summary>A terminal tells whether its presence light agrees (Estado) with the presences part 016 keeps.</summary>
    public partial class ComprobarCoherenciaPresenciaTerminal : PGEvento
    {
        public int IDTerminal { get; set; }
        public bool Estado { get; set; }
    }
}
