using PGNucleo;

namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Configuration of a nurse console (a −55 resource): the IP address the tablet connects from.</summary>
    public partial class CfgConsolaEnfermera : ConfiguracionRecursoXML
    {
        public string DireccionIP { get; set; }
    }
}
