using PGNucleo;

namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Configuration of a device reached by phone: its extension.</summary>
    public partial class Dispositivo_Telefonico : ConfiguracionRecursoXML
    {
        public string Telefono { get; set; }
    }
}
