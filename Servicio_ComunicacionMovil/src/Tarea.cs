/*
 * Builds a client task from an alert, plus either a pending or a completed action, and serializes
 * it to JSON for the mobile service. The shared constructor resolves the room from the alert zone
 * or from the referenced person's current room, and attaches that person. The two alert
 * constructors then fill the ID, dates, reason, priority, text and status. Every assignment to
 * Estado also appends to HistoricoEstados, so intermediate states set during construction stay in
 * the history. Devices in the notifier list are flagged with pending notifications by
 * FinalizarTarea, by the list setter and by NuevoDispositivoNotificador.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PAComun;
using PAComun.SistemaAvisos;
using System.Messaging;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Channels;
using Servicio_ComunicacionMovil.Models;
using Newtonsoft.Json;
using Servicio_AlarmasResidenciales;
using BD;

namespace Servicio_ComunicacionMovil
{
    /// <summary>
    /// Especifica un tarea a realizar en el cliente
    /// </summary>
    public class Tarea
    {
        #region Fields (4)

        List<PAComun.SistemaAvisos.SAActorAviso> _ListaDestinos = new List<PAComun.SistemaAvisos.SAActorAviso>();
        /// <summary>
        /// Worker person IDs to notify, filled only by the pending-action constructor; a worker
        /// named directly and also through a group appears twice, since no deduplication is done.
        /// </summary>
        List<int> _ListaTrabajadoresDestino = new List<int>();
        EstadoTarea _Estado;
        /// <summary>
        /// Starts as an empty list so IndicarTareaModificada can iterate safely before any devices
        /// are assigned.
        /// </summary>
        List<Dispositivo> _ListaDispositivosNotificadores = new List<Dispositivo>();
        #endregion Fields

        #region Properties (16)

        /// <summary>
        /// Dispositivos a notificar de los cambios en la tarea
        /// </summary>
        [JsonIgnore]
        public List<Dispositivo> ListaDispositivosNotificadores
        {
            get { return _ListaDispositivosNotificadores; }
            set
            {
                _ListaDispositivosNotificadores = value;
                // Only devices in the newly assigned list are flagged; devices in the replaced
                // list are not notified.
                IndicarTareaModificada();
            }
        }

        /// <summary>
        /// Identificador de la tarea
        /// </summary>
        [JsonProperty("id")]
        public int ID { get; internal set; }
        /// <summary>
        /// Texto descriptivo de la tarea
        /// </summary>
        [JsonProperty("desc")]
        public string TextoTarea { get; internal set; }
        /// <summary>
        /// Tipo de tarea
        /// </summary>
        [JsonProperty("type")]
        public int TipoTarea { get; internal set; }
        /// <summary>
        /// Fecha en la que la tarea es realizada
        /// </summary>
        [JsonProperty("startDate")]
        public string FechaInicio { get; internal set; }
        /// <summary>
        /// Fecha en la que se finaliza una tarea
        /// </summary>
        [JsonProperty("endDate")]
        public string FechaFin { get; set; }
        /// <summary>
        /// Prioridad de la tarea
        /// </summary>
        [JsonProperty("priority")]
        public int Prioridad { get; internal set; }
        /// <summary>
        /// Estado de la tarea
        /// </summary>
        [JsonProperty("status")]
        public EstadoTarea Estado
        {
            get { return _Estado; }
            set
            {
                _Estado = value;
                // The history is created on first use, so the very first state assigned is also
                // recorded.
                if (HistoricoEstados == null)
                {
                    HistoricoEstados = new List<EstadoTarea>();
                }
                HistoricoEstados.Add(value);
            }
        }
        /// <summary>
        /// Lugar donde se realiza la tarea
        /// </summary>
        [JsonProperty("room")]
        public Habitacion Habitacion { get; set; }
        /// <summary>
        /// Acción a realizar
        /// para el trabajador, con el servicio movil
        /// </summary>
        [JsonProperty("action")]
        public Codificacion Accion { get; set; }
        /// <summary>
        /// Estados anteriores de la tarea
        /// </summary>
        [JsonProperty("statuses")]
        public List<EstadoTarea> HistoricoEstados { get; internal set; }
        /// <summary>
        /// Acción pendiente relacionada con la tarea
        /// </summary>
        [JsonIgnore]
        public SAAccion_Pendiente AccionPendiente { get; internal set; }

        /// <summary>
        /// Trabajadores destino de la notificación
        /// </summary>
        [JsonIgnore]
        public List<int> ListaTrabajadoresDestino
        {
            get { return _ListaTrabajadoresDestino; }
        }

        /// <summary>
        /// Indica si la acción es tipo programada
        /// </summary>
        [JsonIgnore]
        public bool EsProgramada
        {
            // Depends only on the numeric state ID of the current Estado.
            get { return Estado.IDEstado == 1; }
        }

        /// <summary>
        /// Motivo de la acción
        /// </summary>
        [JsonProperty("defaultReason")]
        ActionReason Motivo { get; set; }

        public List<Models.ActionReasonParam> ListaParams { get; internal set; }
        #endregion Properties

        #region Constructors (3)

        /// <summary>
        /// Constructor de la clase
        /// </summary>
        /// <param name="dc">Contexto de datos</param>
        /// <param name="referencia">Actor de referencia</param>
        /// <param name="idZona">Zona asociada</param>
        /// <param name="habitaciones">Habitaciones de la residencia del TD</param>
        public Tarea(BDDataContext dc, PAComun.SistemaAvisos.SAActorAviso referencia, int? idZona, List<Habitacion> habitaciones)
        {
            // The room is resolved in this order: the first room containing the given zone, then
            // the referenced actor's room records. Any exception or failed match falls back to a
            // new empty Habitacion.
            Habitacion hab = null;
            try
            {
                if (idZona != null)
                {
                    hab = habitaciones.FirstOrDefault(x => x.HabitacionContieneZona(idZona.Value) == true);
                }
                else
                {
                    if (referencia != null)
                    {
                        // The query covers the span from midnight today until now, and only its
                        // first record's room is used.
                        var contenedor = dc.PLA_LeerHabitacionClienteRangoFechas(referencia.ID, DateTime.Today, DateTime.Now);
                        if (contenedor != null && contenedor.Count() != 0)
                        {
                            hab = habitaciones.FirstOrDefault(x => x.HabitacionContieneZona(contenedor.First().IDHabitacion.Value) == true);
                        }
                    }
                }

                if (hab == null)
                {
                    hab = new Habitacion();
                }
            }
            catch (Exception)
            {
                hab = new Habitacion();
            }

            Persona persona = null;
            if (referencia != null)
            {
                string texto = "";
                try
                {
                    // If no person matches, the null dereference is swallowed and the name stays
                    // empty.
                    texto = dc.PAC_Personas.FirstOrDefault(x => x.ID == referencia.ID).NombreCompleto;
                }
                catch { }

                // Clients get person type 1 and workers get type 2; any other actor type leaves
                // persona null.
                if (referencia is PAComun.SistemaAvisos.SAActorAviso_Cliente)
                {
                    persona = new Persona(referencia.ID, texto, 1);
                }
                else
                if (referencia is PAComun.SistemaAvisos.SAActorAviso_Trabajador)
                {
                    persona = new Persona(referencia.ID, texto, 2);
                }
            }

            // A resolved room with a nonzero ID is copied with the person attached; a room with ID
            // 0, such as the fallback, is stored unchanged.
            if (hab.ID != 0)
            {
                Habitacion = Habitacion.GetCopiaZona(hab, persona);
            }
            else
            {
                Habitacion = hab;
            }
        }

        public Tarea(BDDataContext dc, PAComun.SistemaAvisos.SAAviso aviso, PAComun.SistemaAvisos.SAAccion_Pendiente accionPendiente, List<Habitacion> habitaciones):this(dc,aviso.Referencia, aviso.IDZona, habitaciones)
        {
            // The task ID is the alert trigger ID, or 0 when there is no pending action.
            ID = accionPendiente?.DisparoAviso.IDDisparoAviso ?? 0;
            if (accionPendiente != null)
            {
                // The start date comes from the trigger date when an action exists, otherwise from
                // the alert creation date, both in Alarma.FormatoFecha.
                FechaInicio = accionPendiente.DisparoAviso.Fecha.ToString(Alarma.FormatoFecha);
            }
            else
            {
                FechaInicio = aviso.FechaCreacion.ToString(Alarma.FormatoFecha);
            }
            TipoTarea = 1;
            Motivo = ActionReason.DeSAAviso(aviso);
            FechaFin = "";
            Prioridad = aviso.Prioridad;
            // This runs before Accion is assigned below, so Accion is still null and the text
            // holds only the reason. It also has an effect only for priority -1.
            AjustarTextoTarea(dc, aviso);
            // The presence is reached through the trigger with this task's ID and its first
            // attention record; a missing step at any point yields null.
            SBA_Presencia presencia = dc.SBA_DisparoAvisos.FirstOrDefault(x => x.ID == ID)?.SBA_Presencia_Atencions.FirstOrDefault()?.SBA_Presencia;
            
            int? idAccion = accionPendiente?.IDAccionPendiente;
            // State choice works like this. Priority -1 gives programmed, or started at the
            // presence start when a presence exists. Priority -2 gives started, then finished. Any
            // other priority gives started. A presence with an end date then overrides the result
            // to finished. For example, priority -1 with an ended presence records the history
            // programmed, started, finished.
            if (aviso.Prioridad == -1)
            {
                Estado = new EstadoTarea(EstadoTarea.TEstado.TAREA_PROGRAMADA, aviso.FechaCreacion, idAccion);
                if (presencia != null)
                {
                    Estado = new EstadoTarea(EstadoTarea.TEstado.TAREA_INICIADA, presencia.FechaInicio, idAccion);
                }
            }
            else
            {
                Estado = new EstadoTarea(EstadoTarea.TEstado.TAREA_INICIADA, aviso.FechaCreacion, idAccion);
                if (aviso.Prioridad == -2)
                {
                    Estado = new EstadoTarea(EstadoTarea.TEstado.TAREA_FINALIZADA, aviso.FechaCreacion, idAccion);
                }
            }
            if(presencia != null)
            {
                if (presencia.FechaFin != null)
                {
                    Estado = new EstadoTarea(EstadoTarea.TEstado.TAREA_FINALIZADA, presencia.FechaFin.Value, idAccion);
                }
            }
            //Acción a realizar para el trabajador
            Accion = new Codificacion();
            // Assigning through the property triggers notification of the new list, which is
            // empty, so no device is flagged.
            ListaDispositivosNotificadores = new List<Dispositivo>();
            AccionPendiente = accionPendiente;

            // Any "all workers" destination replaces the list with the person ID of every worker.
            // Otherwise, individual persons are added, followed by the members of each group that
            // is found; groups missing from the database are skipped.
            if (aviso.Destinos.Any(x => x is PAComun.SistemaAvisos.SAActorAviso_TodosTrabajadores) == true)
            {
                _ListaTrabajadoresDestino = dc.TRA_Trabajadors.Select(x => x.IDPersona).ToList();
            }
            else
            {
                //Añadimos los destinos a la lista local
                _ListaTrabajadoresDestino.AddRange(aviso.Destinos.Where(x => x.EsPersona == true).Select(x => x.ID));
                foreach (PAComun.SistemaAvisos.SAActorAviso grupo in aviso.Destinos.Where(x => x is PAComun.SistemaAvisos.SAActorAviso_GrupoTrabajador))
                {
                    TRA_GrupoTrabajador g = dc.TRA_GrupoTrabajadors.FirstOrDefault(x => x.ID == grupo.ID);
                    if (g != null)
                    {
                        _ListaTrabajadoresDestino.AddRange(g.GetListaTrabajadores(false));
                    }
                }
            }
        }

        public Tarea(BDDataContext dc, PAComun.SistemaAvisos.SAAviso aviso, PAComun.SistemaAvisos.SAAccion_Realizada accionRealizada, List<Habitacion> habitaciones) : this(dc,aviso.Referencia, aviso.IDZona, habitaciones)
        {
            // This variant never assigns Estado, Prioridad, FechaFin, Accion or the destination
            // workers. For priority -1, the programmed state is added directly to the history, so
            // _Estado stays unset.
            ID = accionRealizada?.DisparoAviso.IDDisparoAviso ?? 0;
            if (accionRealizada != null)
            {
                FechaInicio = accionRealizada.DisparoAviso.Fecha.ToString(Alarma.FormatoFecha);
            }
            else
            {
                FechaInicio = aviso.FechaCreacion.ToString(Alarma.FormatoFecha);
            }
            TipoTarea = 1;
            Motivo = ActionReason.DeSAAviso(aviso);

            HistoricoEstados = new List<EstadoTarea>();
            if (aviso.Prioridad == -1)
            {
                EstadoTarea estado = new EstadoTarea(EstadoTarea.TEstado.TAREA_PROGRAMADA, aviso.FechaCreacion);
                HistoricoEstados.Add(estado);
            }
            // Accion is null here as well, so only the reason ends up in the text.
            AjustarTextoTarea(dc, aviso);
        }
        #endregion Constructors

        #region Methods (4)

        /// <summary>
        /// A task is finished only when its current state has ID 2. When there is no state or any
        /// other state, the method returns false and changes nothing.
        /// </summary>
        public bool FinalizarTarea(DateTime fecha)
        {
            if (_Estado == null)
            {
                return false;
            }
            if (_Estado.IDEstado != 2)
            {
                return false;
            }
            Estado = new EstadoTarea(EstadoTarea.TEstado.TAREA_FINALIZADA, fecha);
            // Notification is explicit here because the Estado setter records history but does not
            // flag devices.
            IndicarTareaModificada();
            return true;
        }

        /// <summary>
        /// Establece que ha aparecido un cambio en la tarea
        /// </summary>
        public void IndicarTareaModificada()
        {
            // Every listed device is marked as having pending notifications; an empty list has no
            // effect.
            foreach (Dispositivo d in ListaDispositivosNotificadores)
            {
                d.TieneNotificacionesPendientes = true;
            }
        }

        /// <summary>
        /// Establece un nuevo dispositivo para notificar los cambios en esta tarea
        /// </summary>
        /// <param name="disp"></param>
        public void NuevoDispositivoNotificador(Dispositivo disp)
        {
            // Contains prevents duplicate entries, but the device is flagged as pending even when
            // it was already registered.
            if (!ListaDispositivosNotificadores.Contains(disp))
            {
                ListaDispositivosNotificadores.Add(disp);
            }
            disp.TieneNotificacionesPendientes = true;
        }

        public void AjustarTextoTarea(BDDataContext dc, PAComun.SistemaAvisos.SAAviso aviso)
        {
            // The text is rebuilt only for priority -1 alerts; for any other priority, TextoTarea
            // keeps whatever value it had before.
            if (aviso.Prioridad != -1)
                return;
            TextoTarea = "";
            if (Motivo != null)
            {
                TextoTarea = Motivo.ToString();
            }
            // Observations follow the reason on a new line. For example, reason "A" with action
            // text "B" gives "A\nObservaciones: B".
            if (!string.IsNullOrEmpty(this.Accion?.Texto))
            {
                TextoTarea += "\n";
                TextoTarea += "Observaciones: ";
                TextoTarea += this.Accion.Texto;
            }
        }

        #endregion Methods
    }
}
