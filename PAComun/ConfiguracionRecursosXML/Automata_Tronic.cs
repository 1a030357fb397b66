using PGNucleo;

namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Configuration of a Tronic PLC reached over Modbus TCP.</summary>
    public class Automata_Tronic : ConfiguracionRecursoXML
    {
        public string IP { get; set; }

        public int Puerto { get; set; }
    }
}
