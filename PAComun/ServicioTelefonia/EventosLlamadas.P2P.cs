using System.Collections.Generic;
using PGNucleo;

namespace PAComun.ServicioTelefonia
{
    /// <summary>Part 016 asks for P2P addresses for the mobiles ListaExtensionesACrear, then the call EventoEfectuarLlamada (part 017).</summary>
    public partial class EfectuarLlamadaCrearDireccionP2P : PGEvento
    {
        public List<string> ListaExtensionesACrear { get; set; }

        public EfectuarLlamada EventoEfectuarLlamada { get; set; }
    }
}

namespace PAComun.ServicioTelefonia.Eventos
{
    /// <summary>Part 016 tells the terminal IdTerminal that its alarm IdAlarma has ended.</summary>
    public partial class PGEventoFinAlarmaTerminalExt : PGEvento
    {
        public int IdAlarma { get; set; }

        public int IdTerminal { get; set; }
    }
}
