namespace Servicio_Telefonia.IP
{
    /// <summary>The names under which the line controller looks an IP terminal up.</summary>
    public abstract partial class LineaFenbeniaIP
    {
        /// <summary>The terminal's number: its resource ID (what history requests and events carry as IdTerminal).</summary>
        public int Numero => ID;

        /// <summary>The terminal whose history requests this line serves (its resource ID).</summary>
        public int IDServicioPeticion => ID;

        /// <summary>The terminal's phone number: its extension.</summary>
        public string Telefono => Extension;

        public bool SoyTerminal(int idRecurso) => ID == idRecurso || IDTerminalPadre == idRecurso;

        public bool SoyTerminal(string extension) => !string.IsNullOrEmpty(extension) && Extension == extension;

        public bool SoyTerminal(PAComun.ServicioTelefonia.EfectuarLlamada.ExtensionLlamada extension) => extension != null && SoyTerminal(extension.Extension);
    }
}
