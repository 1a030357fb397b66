/*
 * Deletes live alerts, routes log and alert-list updates to the service window, forwards events to
 * the server, and holds in-memory pending-work lists. Deleting an alert cancels the alert's
 * pending user events, removes its database row, drops it from _AvisosVivos, then announces the
 * deletion both remotely and locally before clearing it from the window. Every window update goes
 * through Ventana.Invoke, so the calling thread waits while the UI thread does the work. The
 * live-alert list is the shared state from which pending actions are derived.
 */
using PGNucleo;
using PAComun;
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Net.NetworkInformation;
using System.Linq;
using PAComun.ServicioAlarmas;
using PAComun.SistemaAvisos;
using PAComun.SistemaAvisos.Eventos;
using PGNucleo.Clases;
using PGNucleo.Clases.Eventos;
using PGNucleo.Clases.Eventos.PGDestino;
using BD;
using PAComun.ServicioTelefonia;
using Servicio_AlarmasResidenciales.Clases;
using PAComun.Clases.NewSistemaCodificaciones;
using PAComun.Clases.NewSistemaCodificaciones.Presencia;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases;
using System.Windows.Forms;

namespace Servicio_AlarmasResidenciales
{
    public partial class Servicio_AlarmasResidenciales : PGServicio
    {
        List<AvisoVivo> _AvisosVivos;
        static int MAX_TIEMPO_NOTIFICACION_AVISOS = 1;
        /// <summary>
        /// Recomputed on each enumeration from the current live alerts, so adding or removing an
        /// alert changes the result at once.
        /// </summary>
        IEnumerable<SAAccion_Pendiente> AccionesPendientes
        {
            get { return _AvisosVivos.SelectMany(av => av.AccionesPendientes); }
        }

        internal void EjecutarEvento_EliminarAviso(SAEvento_EliminarAviso evRecibido)
        {
            // An unknown alert ID returns here, so neither the database nor the window is touched.
            AvisoVivo av = AvisoVivoDeIDAviso(evRecibido.IDAviso);
            if (av == null) return;
            SAAviso aviso = av.Aviso;
            int idDisparoLog = -1;
            // First() throws when the alert has no triggers; the catch logs it and leaves
            // idDisparoLog at -1, which later skips removing the row from the window.
            try
            {
                idDisparoLog = av.Disparos.First().Disparo.IDDisparoAviso;
            }
            catch (Exception e)
            {
                PGLog.LogError("EjecutarEvento_EliminarAviso: No se ha podido encontrar el IDDisparoAviso", e);
            }
            //Eliminar los eventos Eliminar Evento Usuario de las acciones del aviso
            foreach (SAAccion_Pendiente ap in av.AccionesPendientes)
            {
                Eventos.PGEvento_EliminarEventoUsuario evEliminarEU = new Eventos.PGEvento_EliminarEventoUsuario();
                // Each pending action's ID is used as the user-event ID to cancel, so the ID must
                // be set or Value throws.
                evEliminarEU.IDEventoUsuario = ap.IDAccionPendiente.Value;
                EnviarEvento(evEliminarEU);
            }
            using (BDDataContext dc = new BDDataContext())
            {
                //BD
                SBA_Aviso avisoBD = dc.SBA_Avisos.FirstOrDefault(a => a.ID == evRecibido.IDAviso);
                // A row already missing from the database is not an error; in-memory removal and
                // notification still happen.
                if (avisoBD != null)
                {
                    dc.SBA_Avisos.DeleteOnSubmit(avisoBD);
                    dc.SubmitChanges();
                }
                _AvisosVivos.Remove(av);

                //Lanzar evento de que se ha eliminado el aviso.
                SAEvento_AvisoEliminado ev = new SAEvento_AvisoEliminado();
                // Uses the alert captured before removal, so the event still carries its data.
                ev.Aviso = aviso;
                ev.Destinos = ObtenerPGDestinos(aviso.Destinos);
                EnviarEvento(ev);
                // The same event is also handled in this process, not only sent out.
                EjecutarEvento_AvisoEliminado(ev);

                // Only reached when the earlier First() succeeded, so the trigger list is known to
                // be non-empty here.
                if (idDisparoLog != -1) EliminarAvisoLog(av.Disparos.First().Disparo.IDDisparoAviso);
            }
        }

        /// <summary>
        /// Writes to the debug log as well as the window, with an empty origin.
        /// </summary>
        void SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog nivelLog, string texto)
        {
            PGLog.LogInfoDebug(texto);
            Ventana.Invoke(new Action(() =>
            {
                (Ventana as FServicio_AlarmasResidenciales).SetEvento(nivelLog,
                    "", texto); //Eliminamos el origen no sé muy bien por qué estaba
            }));
        }

        /// <summary>
        /// Unlike SetEventoLog, passes the origin through and writes nothing to PGLog.
        /// </summary>
        void SetEventoLogOrigen(FServicio_AlarmasResidenciales.TipoNivelLog nivelLog, string origen, string texto)
        {
            Ventana.Invoke(new Action(() =>
            {
                (Ventana as FServicio_AlarmasResidenciales).SetEvento(nivelLog,
                    origen, texto);
            }));
        }

        void ActualizarEstadoAvisoLog(AvisoVivo aviso, int idDisparoAviso)
        {
            if (aviso == null) return;

            Ventana.Invoke(new Action(() =>
            {
                (Ventana as FServicio_AlarmasResidenciales).ActualizarEstadoAvisosVivos(aviso, idDisparoAviso);
            }));
        }

        void EliminarAvisoLog(int idDisparoAviso)
        {
            Ventana.Invoke(new Action(() =>
            {
                (Ventana as FServicio_AlarmasResidenciales).EliminarAvisoVivo(idDisparoAviso);
            }));
        }

        void LimpiarListaAvisos()
        {
            Ventana.Invoke(new Action(() =>
            {
                (Ventana as FServicio_AlarmasResidenciales).LimpiarListaAvisos();
            }));
        }

        void EnviarEventoAServidor(PGServicio servicioOrigen, PGEvento evento)
        {
            // Call events with no extensions are dropped silently, without logging or sending.
            if ((evento is EfectuarLlamada) && (evento as EfectuarLlamada).Extensiones.Count == 0) return;

            SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_2, "--> Enviando evento " + evento.NombreEvento);
            Servidor.EnviarEvento(servicioOrigen, evento);
        }

        static void EnviarCorreoNotificacion(string cabecera, string cuerpo, string observaciones)
        {
            // The notification uses only the body and observations.
            PGNotificador notificador = new PGNotificador()
            {
                Tipo = PGNotificador.TipoNotificacion.Icono2,
                Cuerpo = cuerpo,
                ObservacionesUsuario = observaciones
            };
            notificador.EnviarMensajeInstantaneoPorMail();
        }

        /// <summary>
        /// Pending collections start empty, so code reading them never meets null.
        /// </summary>
        List<AlarmaPendiente> _AlarmasPendientes = new List<AlarmaPendiente>();
        List<TareaPendiente> _TareasPendientes = new List<TareaPendiente>();
        List<Codificacion> _CodificacionesPendientes = new List<Codificacion>();

        List<Atencion> _AtencionesPendientes = new List<Atencion>();
        List<Codificacion> _AtencionTareasPendientes = new List<Codificacion>();

        List<HabitacionConTareas> _HabitacionesTareas = new List<HabitacionConTareas>();

        /// <summary>
        /// Pairs an alert with one of its pending actions. Procesando marks an entry that is
        /// already being handled.
        /// </summary>
        class TareaPendiente
        {
            public SAAviso Aviso { get; set; }
            public SAAccion_Pendiente AccionPendiente { get; set; }
            public bool Procesando { get; set; }
        }

        /// <summary>
        /// XML-serializable snapshot grouping every kind of pending item into one object.
        /// </summary>
        public class Pendientes : PGObjetoSerializableXML
        {
            public List<Atencion> Atenciones { get; set; }
            public List<Aceptacion> Aceptaciones { get; set; }
            public List<Codificacion> Codificaciones { get; set; }
            public List<Codificacion> Actividades { get; set; }
            public List<HabitacionConTareas> HabitacionesTareas { get; set; }
        }

        /// <summary>
        /// Links a terminal resource to its activation time and the alert IDs whose tasks belong to
        /// it.
        /// </summary>
        public class HabitacionConTareas
        {
            public int IDRecursoTerminal { get; set; }
            public DateTime FechaActivacion { get; set; }
            public List<int> AvisosTareas { get; set; }
        }
    }
}
