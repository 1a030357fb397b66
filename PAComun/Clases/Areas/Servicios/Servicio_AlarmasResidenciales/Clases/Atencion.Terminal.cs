/*
 * Extends the partial Atencion and Aceptacion classes with terminal data: alarm and presence
 * identifiers, the attendant's profile groups, button flags, reception time and queuing flags.
 */
using System;
using System.Collections.Generic;
using PAComun.ServicioAlarmas;

namespace PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases
{
    public partial class Atencion
    {
        public int? IDAviso { get; set; }

        public string GuidAlarma { get; set; }

        /// <summary>GUID of the presence that the attention ends (terminals), as text.</summary>
        public string IdPresenciaFin { get; set; }

        /// <summary>The profile IDs of the person attending.</summary>
        public List<int> GruposPersona { get; set; }

        public ConfiguracionGrupoTrabajador ConfiguracionActividadesTrabajador { get; set; }

        public bool NoIdentifica { get; set; }

        public bool SinRango { get; set; }

        public bool EsPulsacionBotonAzul { get; set; }

        public bool EsPulsacionBotonVerde { get; set; }

        /// <summary>
        /// MemberwiseClone is shallow. The copy shares the same GruposPersona list and
        /// ConfiguracionActividadesTrabajador object, so changing their contents affects both.
        /// </summary>
        public Atencion Copiar() => (Atencion)MemberwiseClone();
    }

    public partial class Aceptacion
    {
        public DateTime FechaRecepcion { get; set; }

        public bool EncolarSiNoPendientes { get; set; }

        public bool SinRango { get; set; }
    }
}
