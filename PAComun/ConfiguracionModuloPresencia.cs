using PGNucleo;

namespace PAComun
{
    /// <summary>Settings of the presence module (PGT_Modulos row 11000): how many digits an incidence code has.</summary>
    public partial class ConfiguracionModuloPresencia : PGObjetoSerializableXML
    {
        public int TamañoCodigoIncidencia { get; set; }
    }
}
