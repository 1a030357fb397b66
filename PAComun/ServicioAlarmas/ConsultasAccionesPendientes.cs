using System;
using System.Collections.Generic;
using PGNucleo;
using PAComun.SistemaAvisos;

namespace PAComun.ServicioAlarmas
{
    /// <summary>Asks part 016 for the pending actions of a zone (a terminal's room); answered by RespuestaAccionesPendientes.</summary>
    [Serializable]
    public class ConsultarAccionesPendientesZona : PGEvento
    {
        public int IDZona { get; set; }
        public int? IDPersona { get; set; }
        public bool SoloAlarmas { get; set; }
    }

    /// <summary>Asks part 016 for the pending actions addressed to a person; answered by RespuestaAccionesPendientes.</summary>
    [Serializable]
    public class ConsultarAccionesPendientesPersona : PGEvento
    {
        public int? IDZona { get; set; }
        public int? IDPersona { get; set; }
    }

    /// <summary>Part 016's answer to ConsultarAccionesPendientesZona/Persona (Referencia = the query's GUID).</summary>
    [Serializable]
    public class RespuestaAccionesPendientes : PGEvento
    {
        [Serializable]
        public class AccionPendiente
        {
            public int IDAviso { get; set; }
            public DateTime Fecha { get; set; }
            public int? IDPersona { get; set; }
            public int? IDZona { get; set; }
            public string Texto { get; set; }
            public SATipoAviso Tipo { get; set; }
        }

        public Guid Referencia { get; set; }
        public bool SoloAlarmas { get; set; }
        public List<AccionPendiente> AccionesPendientes { get; set; } = new List<AccionPendiente>();
    }

    /// <summary>Asks part 016 for the pending alarms of a location tag; answered by RespuestaAlarmasPendientesLocalizacion.</summary>
    [Serializable]
    public class ConsultarAlarmasPendientesLocalizacion : PGEvento
    {
        public string CodigoTag { get; set; }
    }

    [Serializable]
    public class RespuestaAlarmasPendientesLocalizacion : PGEvento
    {
        [Serializable]
        public class AlarmaPendienteLocalizacion
        {
            public int IDAviso { get; set; }
            public int? IDZona { get; set; }
            public int IDCliente { get; set; }
        }

        public Guid Referencia { get; set; }
        public List<AlarmaPendienteLocalizacion> AlarmasPendientesLocalizacion { get; set; } = new List<AlarmaPendienteLocalizacion>();
    }
}
