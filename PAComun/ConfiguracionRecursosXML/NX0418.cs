using PGNucleo;

namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Configuration of an NX0418 nurse console (a −65 resource): its network identity.</summary>
    public partial class NX0418 : ConfiguracionRecursoXML
    {
        public string MAC { get; set; }

        public string IP { get; set; }

        public string MascaraRed { get; set; }

        public string Gateway { get; set; }
    }
}
