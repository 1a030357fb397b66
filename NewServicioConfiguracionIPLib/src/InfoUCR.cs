namespace NewServicioConfiguracionIPLib
{
    /// <summary>
    /// A room control unit (UCR) of a terminal's zone: its person, code and the position 1-8 it
    /// takes in the terminal (TER_Configuracion 1001-1008).
    /// </summary>
    public class InfoUCR
    {
        public int Identificador { get; set; }
        public int IdTerminal { get; set; }
        public int IdPersona { get; set; }
        public string NombrePersona { get; set; }
        public string Codigo { get; set; }
        public int? Posicion { get; set; }
        public int? PosicionAsignada { get; set; }
        public int? PosicionAnteriorAsignada { get; set; }
        public bool Procesado { get; set; }
    }
}
