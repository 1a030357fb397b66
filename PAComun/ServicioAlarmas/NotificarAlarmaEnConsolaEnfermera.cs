using System;
using System.Collections.Generic;
using PGNucleo;

namespace PAComun.ServicioAlarmas
{
    /// <summary>
    /// Part 016 asks the nurse-console service (028) to show an alarm, in a state (the console's 1 fired, 2 accepted,
    /// 3 attended), on the consoles IDConsolas (−55 resources).
    /// </summary>
    public partial class NotificarAlarmaEnConsolaEnfermera : PGEvento
    {
        public int IDAviso { get; set; }

        public int? IDEstado { get; set; }

        public string TextoAlarma { get; set; }

        public string TextoCorto { get; set; }

        public int PrioridadAlarma { get; set; }

        public int? IDZona { get; set; }

        public int? IDCliente { get; set; }

        public DateTime FechaDisparo { get; set; }

        public DateTime? FechaAceptacion { get; set; }

        public DateTime? FechaAtencion { get; set; }

        public List<int> IDConsolas { get; set; }
    }

    /// <summary>The nurse-console service (028) asks part 016 for the alarms pending on the console IDRecurso.</summary>
    public partial class ConsultarAlarmasPendientesConsola : PGEvento
    {
        public int IDRecurso { get; set; }
    }

    /// <summary>Part 016's answer to ConsultarAlarmasPendientesConsola: the alarms pending on the console IDConsola.</summary>
    public partial class RespuestaAlarmasPendientesConsola : PGEvento
    {
        public int IDConsola { get; set; }

        public List<NotificarAlarmaEnConsolaEnfermera> AlarmasPendientesConsola { get; set; }
    }
}
