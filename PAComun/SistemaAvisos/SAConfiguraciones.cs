using System.Collections.Generic;
using PGNucleo;

namespace PAComun.SistemaAvisos
{
    /// <summary>Data kept with a notice (SBA_Avisos.DatosXml): the action types not allowed on it.</summary>
    public partial class SADatosAvisoXML : PGObjetoSerializableXML
    {
        public List<int> AccionesNoPermitidas { get; set; } = new List<int>();
    }

    /// <summary>Settings of a type of notice (SBA_TipoAvisos.Configuracion).</summary>
    public partial class SAConfiguracionTipoAviso : PGObjetoSerializableXML
    {
    }

    /// <summary>Settings of an action type (SBA_TipoAccions.Configuracion): whether the step is used, and after how many minutes a pending one expires.</summary>
    public partial class SAConfiguracionTipoAccion : PGObjetoSerializableXML
    {
        public bool Activa { get; set; } = true;

        public int? TCaducidadMinutos { get; set; }
    }
}
