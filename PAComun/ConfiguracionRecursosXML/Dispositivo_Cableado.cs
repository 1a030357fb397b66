using PGNucleo;

namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Configuration of a device wired to an input (Posicion) of a module of its parent terminal.</summary>
    public partial class Dispositivo_Cableado : ConfiguracionRecursoXML
    {
        /// <summary>The terminal's own board (Base) or a bus module 1-15 (037's PLC numbers its modules 0-7).</summary>
        public enum EnumModulo
        {
            Base = 0, Modulo1, Modulo2, Modulo3, Modulo4, Modulo5, Modulo6, Modulo7, Modulo8, Modulo9, Modulo10, Modulo11, Modulo12, Modulo13, Modulo14, Modulo15
        }

        public int? Posicion { get; set; }

        public EnumModulo Modulo { get; set; }
    }

    /// <summary>A wired device of no fixed kind, shown by the name it is given.</summary>
    public partial class Dispositivo_CableadoGenerico : Dispositivo_Cableado
    {
        public string NombreAMostrar { get; set; }
    }
}
