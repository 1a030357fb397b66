using System;
using PGNucleo;

namespace PAComun.ServicioAlarmas
{
    /// <summary>Part 016's answer to GenerarAtencion / GenerarAtencionTerminal (Referencia: the request's GUID).</summary>
    public partial class RespuestaAtencion : PGEvento
    {
        public bool Resultado { get; set; }

        public Guid Referencia { get; set; }

        public int? IDAviso { get; set; }

        public string GuidAlarma { get; set; }
    }

    /// <summary>Part 016's answer to GenerarAceptacion (Referencia: the request's GUID).</summary>
    public partial class RespuestaAceptacion : PGEvento
    {
        public bool Resultado { get; set; }

        public Guid Referencia { get; set; }

        public int? IDAviso { get; set; }

        public string GuidAlarma { get; set; }
    }

    /// <summary>Part 016's answer to EliminarAlarma (Referencia: the request's GUID).</summary>
    public partial class RespuestaEliminacion : PGEvento
    {
        public bool Resultado { get; set; }

        public Guid Referencia { get; set; }

        public int? IDAviso { get; set; }
    }
}
