using PGNucleo;

namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>
    /// Configuration of an NX1071 nurse console (a −94 resource): its network identity.
    /// </summary>
    public class NX1071 : ConfiguracionRecursoXML
    {
        public string MAC { get; set; }
        public string IP { get; set; }
        public string MascaraRed { get; set; }
        public string Gateway { get; set; }

    }
}
