using PGNucleo;

namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Configuration of a UHF antenna (-87) of a concentrator, for wandering persons (part 024).</summary>
    public class Antena_RenneRix : ConfiguracionRecursoXML
    {
        /// <summary>Connector of the concentrator (1-4).</summary>
        public int ConexionConcentrador { get; set; }
    }
}
