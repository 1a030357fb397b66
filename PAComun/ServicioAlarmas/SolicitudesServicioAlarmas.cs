using System;
using System.Collections.Generic;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases;
using PAComun.SistemaAvisos;
using PGNucleo;

namespace PAComun.ServicioAlarmas
{
    // Requests to the alarm service (part 016) and its answers (Referencia: the request's GUID).

    /// <summary>Asks part 016 to codify (Codificacion); answered by RespuestaCodificacion.</summary>
    public partial class GenerarCodificacion : PGEvento
    {
        public Codificacion Codificacion { get; set; }
    }

    /// <summary>Asks part 016 to delete an alarm: IDAviso, or the last one of IDZona within Minutos of FechaAlarma.</summary>
    public partial class EliminarAlarma : PGEvento
    {
        public int? IDAviso { get; set; }
        public int IDZona { get; set; }
        public DateTime FechaAlarma { get; set; }
        public int Minutos { get; set; }
    }

    /// <summary>Asks whether a person has a coding pending in a zone; answered by RespuestaConsultaCodificacion.</summary>
    public partial class ConsultarCodificacionPendiente : PGEvento
    {
        public int IDZona { get; set; }
        public int? IDPersona { get; set; }
    }

    public partial class ConsultarCodificacionPendientePersona : PGEvento
    {
        public int IDPersonal { get; set; }
    }

    public partial class RespuestaConsultaCodificacion : PGEvento
    {
        public enum ResultadoConsulta { NoPendiente, CodificacionPendiente, TareaExistente, PuedeCrearTarea, PuedeCrearTarea_PL, CambiaEstado,
            NO_EXISTEN_CODIFICACIONES_PENDIENTES = NoPendiente, CODIFICACIONES_PENDIENTES_ALARMA = CodificacionPendiente,
            CODIFICACIONES_PENDIENTES_PUEDE_FINALIZAR_TAREAS = TareaExistente, CODIFICACIONES_PENDIENTES_PUEDE_INICIAR_TAREAS = PuedeCrearTarea,
            CODIFICACIONES_PENDIENTES_CAMBIA_ESTADO = CambiaEstado, OK = NoPendiente }

        public ResultadoConsulta Resultado { get; set; }
        public Guid Referencia { get; set; }
        public int? IDAviso { get; set; }
    }

    /// <summary>A card read in a zone: what the person may do there; answered by RespuestaConsultaTarjeta.</summary>
    public partial class ConsultarAccionPendienteTarjeta : PGEvento
    {
        public int IDZona { get; set; }
        public int? IDPersona { get; set; }
    }

    public partial class ConsultarTareasPendientesTarjeta : PGEvento
    {
        public int? IDZona { get; set; }
        public int? IDPersona { get; set; }
    }

    public partial class RespuestaTareasPendientesTarjeta : PGEvento
    {
        public class Tarea
        {
            public int? ID { get; set; }
            public string Texto { get; set; }
            public DateTime Fecha { get; set; }
            public int? IDZona { get; set; }
        }

        public Guid Referencia { get; set; }
        public List<Tarea> Tareas { get; set; }
    }

    /// <summary>A terminal tells whether its task lights agree (Estado) with part 016's pending tasks.</summary>
    public partial class ComprobarCoherenciaTareasTerminal : PGEvento
    {
        public int IDTerminal { get; set; }
        public bool Estado { get; set; }
    }

    /// <summary>Presence of a worker (or an anonymous button press) begins (Presencia) or ends at a terminal.</summary>
    public partial class NotificarPresencia : PGEvento
    {
        public int IDTerminal { get; set; }
        public int? IDTrabajador { get; set; }
        public bool Presencia { get; set; }
        public bool EsPresenciaBotonMedico { get; set; }
    }

    /// <summary>Part 016 sends an alarm to the Android devices IDDispositivos (part 032).</summary>
    public partial class NotificarAlarmaEnDispositivoAndroid : PGEvento
    {
        public int IDAviso { get; set; }
        public string GuidAlarma { get; set; }
        public List<int> IDDispositivos { get; set; }
    }

    /// <summary>Part 016 sends an alarm and its actions to the staff mobiles IDDispositivos.</summary>
    public partial class NotificarAlarmaEnDispositivoMovil : PGEvento
    {
        public SAAviso Aviso { get; set; }
        public string GuidAlarma { get; set; }
        public List<SAAccion_Realizada> AccionesRealizadas { get; set; }
        public SAAccion_Pendiente AccionPendiente { get; set; }
        public SADisparoAviso DisparoAviso { get; set; }
        public List<string> IDDispositivos { get; set; }
        public bool NotificacionSonora { get; set; }
        public bool NotificacionVisual { get; set; }
    }

    /// <summary>The live notices changed: the staff mobiles (part 017) are sent their lists again.</summary>
    public partial class ListaNotificacionesActivas : PGEvento
    {
    }

    /// <summary>Part 016 rewrote the attention cards' table (SAR_TagsAtencion.xml); terminals reload it.</summary>
    public partial class NotificarCambioTarjetasAtencion : PGEvento
    {
    }
}
