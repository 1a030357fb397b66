using System;
using System.Collections.Generic;
using BD;
using PAComun.ServicioAlarmas;
using PAComun.SistemaAvisos;

namespace Servicio_AlarmasResidenciales.Clases
{
    /// <summary>
    /// An alarm not yet finished: its notice, the action it waits for, the texts and origin given when it was created,
    /// and the rule actions (Acciones) still to run.
    /// </summary>
    public class AlarmaPendiente
    {
        public SAAviso Aviso { get; set; }

        public SAAccion_Pendiente AccionPendiente { get; set; }

        /// <summary>The firing of the pending action.</summary>
        public SADisparoAviso DisparoAviso
        {
            get { return AccionPendiente?.DisparoAviso; }
        }

        public SAAccion_Realizada UltimaAccionRealizada { get; set; }

        public List<ListaAcciones> Acciones { get; set; }

        public bool Procesando { get; set; }

        /// <summary>Someone has answered a call for it.</summary>
        public bool Escuchada { get; set; }

        public bool EjecutarAcciones { get; set; }

        public bool SinAudio { get; set; }

        public bool EsDelSistemaAlarmas { get; set; }

        public Guid? LineaOrigen { get; set; }

        /// <summary>GUID of the CrearAlarma event that created it (the AlarmaCreada replies carry it back).</summary>
        public Guid? ReferenciaAlarma { get; set; }

        public string GuidAlarma { get; set; }

        /// <summary>The call made for the alarm, to end it when the alarm is attended.</summary>
        public Guid? IDLlamada { get; set; }

        /// <summary>The presence (SBA_Presencias.ID) during which the alarm was attended.</summary>
        public int? IDPresencia { get; set; }

        public DateTime UltimoDisparo { get; set; }

        public string Texto { get; set; }

        public string TextoMedio { get; set; }

        public string TextoCorto { get; set; }

        public string NombreOrigen { get; set; }

        public string NombreOrigenMedio { get; set; }

        public string NombreOrigenCorto { get; set; }

        public string Zona { get; set; }

        public string ZonaMedio { get; set; }

        public string ZonaCorto { get; set; }

        public string ExtensionOrigen { get; set; }

        public int? IDTerminalOrigen { get; set; }

        public List<int> IDTerminalesDestino { get; set; }

        public SBA_TipoAlarma.EnumTipoSistema TipoAlarma { get; set; }
    }

    /// <summary>A rule action of an alarm and whether it has run.</summary>
    public class ListaAcciones
    {
        public AccionAlarma Accion { get; set; }

        public bool Ejecutada { get; set; }
    }
}
