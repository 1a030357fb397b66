using BD;
using Newtonsoft.Json;
using PAComun;
using PAComun.SistemaAvisos;
using Servicio_ComunicacionMovil.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Servicio_ComunicacionMovil
{
    public class Alarma
    {
        /// <summary>
        /// Formato en el que la fecha se muestra en json
        /// </summary>
        [JsonIgnore]
        public static string FormatoFecha
        {
            get
            {
                return Resources.FormatoFecha;
            }
        }

        /// <summary>
        /// Identificador del personal que lo ha disparado (o null si no existe)
        /// </summary>
        [JsonIgnore]
        public int? IDTrabajadorAsignado { get; internal set; }

        [JsonIgnore]
        private List<Dispositivo> _ListaDispositivosNotificadores = new List<Dispositivo>();
        [JsonIgnore]
        public List<Dispositivo> ListaDispositivosNotificadores
        {
            get
            {
                return _ListaDispositivosNotificadores;
            }
            set
            {
                _ListaDispositivosNotificadores = value;
                IndicarAlarmaModificada();
            }
        }

        #region Propiedades de la alarma

        /// <summary>
        /// ID de la alarma
        /// </summary>
        [JsonProperty("id")]
        public int ID { get; internal set; }

        /// <summary>
        /// Texto de la alarma
        /// </summary>
        [JsonProperty("desc")]
        public string TextoAlarma { get; internal set; }

        /// <summary>
        /// Tipo de la alarma (1-Rutinaria, 2-Urgente, 3-Critica)
        /// </summary>
        [JsonProperty("type")]
        public int TipoAlarma { get; internal set; }

        /// <summary>
        /// Fecha inicial de la alarma
        /// </summary>
        [JsonProperty("startDate")]
        public string FechaInicio { get; internal set; }

        /// <summary>
        /// Fecha de finalización de la alarma
        /// </summary>
        [JsonProperty("endDate")]
        public string FechaFin { get; set; }

        /// <summary>
        /// Prioridad del aviso
        /// </summary>
        [JsonProperty("priority")]
        public int Prioridad { get; internal set; }

        private EstadoAlarma _Estado;
        /// <summary>
        /// Estado inicial de la alarma
        /// </summary>
        [JsonProperty("status")]
        public EstadoAlarma Estado
        {
            get { return _Estado; }
            set
            {
                _Estado = value;

                if (HistoricoEstados == null)
                {
                    HistoricoEstados = new List<EstadoAlarma>();
                }
                
                if (Estado.IDEstado != 0)
                {
                    HistoricoEstados.Add(value);
                }
            }
        }

        /// <summary>
        /// Origen de la alarma
        /// </summary>
        [JsonProperty("origin")]
        public string Origen { get; internal set; }

        /// <summary>
        /// Habitación en la que ha saltado la alarma
        /// </summary>
        [JsonProperty("room")]
        public Habitacion Habitacion { get; set; }

        /// <summary>
        /// Codificaciones que se pueden aplicar a esta alarma
        /// </summary>
        [JsonProperty("action")]
        public Codificacion Accion { get; set; }

        
        [JsonProperty("statuses")]
        public List<EstadoAlarma> HistoricoEstados { get; internal set; }

        /// <summary>
        /// Acción pendiente del aviso
        /// </summary>
        [JsonIgnore]
        public SAAccion_Pendiente AccionPendiente { get; internal set; }


        /// <summary>
        /// La notificación se muestra en la pantalla del terminal
        /// </summary>
        [JsonProperty("visualNotification")]
        public bool NotificacionVisual { get; internal set; }

        /// <summary>
        /// La alarma suena
        /// </summary>
        [JsonProperty("soundNotification")]
        public bool NotificacionSonido { get; internal set; }


        [JsonProperty("canEncodeInApp")]
        public bool PuedeCodificarseEnApp { get; set; }

        #endregion Propiedades de la alarma


        #region Constructores

        public Alarma(BDDataContext dc, SAAviso aviso, SADisparoAviso disparo, SAAccion_Pendiente accionPendiente, List<Habitacion> habitaciones)
        {
            if (disparo != null)
            {
                ID = disparo.IDDisparoAviso;
            }
            else if (accionPendiente != null && accionPendiente.DisparoAviso != null)
            {
                ID = accionPendiente.DisparoAviso.IDDisparoAviso;
            }
            else
            {
                ID = aviso.IDAviso.Value;
            }

            FechaInicio = aviso.FechaCreacion.ToString(FormatoFecha);
            TextoAlarma = aviso.Texto;

            var tipoAlarmaPrioridad = dc.SBA_TipoAlarmas.FirstOrDefault(x => x.Prioridad == aviso.Prioridad);
            if (tipoAlarmaPrioridad == null)
            {
                TipoAlarma = 1;
            }
            else
            {
                TipoAlarma = tipoAlarmaPrioridad.ID;
            }

            FechaFin = "";
            Prioridad = aviso.Prioridad;
            Estado = new EstadoAlarma(aviso.FechaCreacion, accionPendiente?.IDAccionPendiente);
            Origen = aviso.Origen.ToStringCompleto(dc, false);
            PuedeCodificarseEnApp = aviso.AtenderAlarmaSoloDesdeTerminal != true;


            //Habitación
            try
            {
                Habitacion hab = null;
                if (aviso.IDZona != null)
                {
                    hab = habitaciones.FirstOrDefault(x => x.HabitacionContieneZona(aviso.IDZona.Value));
                }
                if (hab == null && aviso.Referencia != null)
                {
                    var res = dc.PLA_LeerHabitacionClienteRangoFechas(aviso.Referencia.ID, DateTime.Today, DateTime.Now);
                    if (res == null || res.Count() == 0)
                    {
                        hab = new Habitacion();
                    }
                    else
                    {
                        hab = habitaciones.FirstOrDefault(x => x.HabitacionContieneZona(res.First().IDHabitacion.Value));
                        if (hab == null)
                        {
                            hab = new Habitacion(dc, res.First().IDHabitacion.Value, true);
                        }
                    }
                }
                if (hab == null)
                {
                    hab = new Habitacion();
                }
                Persona persPrincipal = null;
                if (aviso.Referencia != null)
                {
                    string nombreReferencia = "";
                    try
                    {
                        nombreReferencia = dc.PAC_Personas.FirstOrDefault(x => x.ID == aviso.Referencia.ID).NombreCompleto;
                    }
                    catch { }
                    if (aviso.Referencia is SAActorAviso_Cliente)
                    {
                        persPrincipal = new Persona(aviso.Referencia.ID, nombreReferencia, 1);
                    }
                    else if(aviso.Referencia is SAActorAviso_Trabajador)
                    {
                        persPrincipal = new Persona(aviso.Referencia.ID, nombreReferencia, 2);
                    }
                }
                Habitacion = Habitacion.GetCopiaZona(hab, persPrincipal);
            }
            catch (Exception)
            {
                Habitacion = new Habitacion();
            }

            Accion = new Codificacion();
            ListaDispositivosNotificadores = new List<Dispositivo>();

            AccionPendiente = accionPendiente;
        }

        public Alarma(BDDataContext dc, SAAviso aviso, SADisparoAviso disparo, List<SAAccion_Realizada> listaAcciones, SAAccion_Pendiente accionPendiente, List<Habitacion> habitaciones)
            : this(dc, aviso, disparo, accionPendiente, habitaciones)
        {
            foreach (SAAccion_Realizada acc in listaAcciones.OrderBy(x => x.Fecha))
            {
                ActualizarAviso(acc, accionPendiente);
            }
        }

        #endregion Constructores

        #region Gestionar estado

        /// <summary>
        /// Cambia el estado de la alarma en función lo que indique la acción debería (o no) generar el cambio de estado de la alarma
        /// </summary>
        /// <param name="acc">Acción realizada</param>
        /// <param name="accionPendiente">Acción pendiente</param>
        /// <returns>true si el estado de la alarma ha cambiado, false si no lo ha hecho</returns>
        public bool ActualizarAviso(SAAccion_Realizada acc, SAAccion_Pendiente accionPendiente)
        {
            if (IDTrabajadorAsignado == null && acc.Realizador is SAActorAviso_Trabajador)
            {
                IDTrabajadorAsignado = acc.Realizador.ID;
            }
            AccionPendiente = accionPendiente;
            int coincidencia = Estado.EstadoCoincide(acc.IDTipoAccion);
            //No hay que cambiar el estado de la alarma
            if (coincidencia == 0)
            {
                //No se actualiza
                return false;
            }
            if (coincidencia == -1)
            {
                //No se actualiza
                return false;
            }
            //Nuevo estado
            Estado = new EstadoAlarma(acc, acc.Fecha, accionPendiente?.IDAccionPendiente);
            IndicarAlarmaModificada();

            //Se ha actualizado y hay que cambiar el estado de la alarma que reportaremos
            return true;
        }

        /// <summary>
        /// Indica que el estado de la alarma ha sido modificado y que por lo tanto, los dispositivos que la han recibido, deben ser notificados
        /// </summary>
        public void IndicarAlarmaModificada()
        {
            foreach(Dispositivo disp in ListaDispositivosNotificadores)
            {
                disp.TieneNotificacionesPendientes = true;
            }
        }
        #endregion Gestionar estado
    }
}
