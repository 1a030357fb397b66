using PGNucleo;

namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Configuration of a device wired to an input (Posicion) of a module of its parent terminal.</summary>
    public partial class Dispositivo_Cableado : ConfiguracionRecursoXML
    {
        public enum EnumModulo
        {
            Base = 0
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
