using PGNucleo;

namespace PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso
{
    /// <summary>When a notice fires; kept as XML with the notice.</summary>
    public partial class SAProgramacionAviso : PGObjetoSerializableXML
    {
    }

    /// <summary>A notice that fires once, at once.</summary>
    public partial class SAProgramacionAviso_Inmediato : SAProgramacionAviso
    {
    }
}
