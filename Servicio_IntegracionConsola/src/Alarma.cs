/*
 * Holds one alarm as sent to nurse consoles. It is built or refreshed from three kinds of source:
 * a console notification, a new-notice event, and a new-pending-action event. Each path copies
 * texts, dates, priority and state, then opens its own database context to turn the zone id and
 * client id into display names. Any failure in those lookups is swallowed and leaves id 0 and an
 * empty name, so an unknown zone or client never stops the alarm from being built. SetEstado moves
 * the alarm between the states of EstadoAlarma and stamps the matching date.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PAComun.ServicioAlarmas;

using PGNucleo;

using PAComun.SistemaAvisos;
using BD;

namespace Servicio_IntegracionConsola
{
    public class Alarma
    {
        public int Identificador { get; set; }
        /// <summary>
        /// Taken as-is from the notification, so this shares that list object; the event
        /// constructor starts it empty.
        /// </summary>
        public List<int> ListaConsolas { get; set; }
        public string TextoCorto { get; set; }
        public string TextoLargo { get; set; }

        public int IdEstado { get; set; }

        public int Prioridad { get; set; }
        public int IDZona { get; set; }
        public string Zona { get; set; }
        public int IDCliente { get; set; }
        public string Cliente { get; set; }

        public DateTime FechaCreacion { get; set; }
        public DateTime? FechaAceptacion { get; set; }
        public DateTime? FechaAtencion { get; set; }

        public SAAccion_Pendiente AccionPendiente { get; set; }

        /// <summary>
        /// A new alarm starts with no target consoles and in the DISPARADA state.
        /// </summary>
        public Alarma() { ListaConsolas = new List<int>(); IdEstado = (int)EstadoAlarma.DISPARADA; }

        public Alarma(NotificarAlarmaEnConsolaEnfermera notificarAlarma)
        {
            Identificador = notificarAlarma.IDAviso;
            // IDEstado.Value sits outside any try, so a notification with no state throws out of
            // the constructor.
            IdEstado = notificarAlarma.IDEstado.Value;

            TextoLargo = notificarAlarma.TextoAlarma;
            TextoCorto = notificarAlarma.TextoCorto;
            // A notification without a short text falls back to the long one, so TextoCorto is
            // only empty when both texts are.
            if (string.IsNullOrEmpty(TextoCorto))
                TextoCorto = TextoLargo;

            FechaCreacion = notificarAlarma.FechaDisparo;
            FechaAceptacion = notificarAlarma.FechaAceptacion;
            FechaAtencion = notificarAlarma.FechaAtencion;
            Prioridad = notificarAlarma.PrioridadAlarma;

            using (var bd = new BD.BDDataContext())
            {
                try
                {
                    IDZona = notificarAlarma.IDZona.Value;
                    // FirstOrDefault gives null when no zone has that id, and reading Nombre then
                    // throws into the catch. A null IDZona throws on .Value the same way. Either
                    // case ends with id 0 and an empty name.
                    Zona = bd.PLA_Zonas.FirstOrDefault(x => x.ID == notificarAlarma.IDZona).Nombre;
                }
                catch
                {
                    IDZona = 0;
                    Zona = "";
                }

                try
                {
                    IDCliente = notificarAlarma.IDCliente == null ? 0 : notificarAlarma.IDCliente.Value;
                    // First throws when no client row matches. The catch then resets IDCliente to
                    // 0, even though it was copied from the notification just before.
                    Cliente = bd.CLI_Clientes.First(x => x.IDPersona == notificarAlarma.IDCliente).PAC_Persona.NombreCompleto;
                }
                catch
                {
                    IDCliente = 0;
                    Cliente = "";
                }

            }

            ListaConsolas = notificarAlarma.IDConsolas;
        }

        public Alarma(SAEvento_CrearNuevoAviso eventoNuevoAlarma)
        {
            // A notice without an id gives 0.
            Identificador = eventoNuevoAlarma.Aviso.IDAviso.HasValue? eventoNuevoAlarma.Aviso.IDAviso.GetValueOrDefault() : 0;

            IdEstado = (int)EstadoAlarma.DISPARADA;

            TextoCorto = eventoNuevoAlarma.Aviso.Texto;
            TextoLargo = eventoNuevoAlarma.Aviso.Texto;

            FechaCreacion = eventoNuevoAlarma.Aviso.FechaCreacion;
            // Both dates take the moment of construction while the state is DISPARADA.
            FechaAtencion = DateTime.Now;
            FechaAceptacion = DateTime.Now;
            Prioridad = eventoNuevoAlarma.Aviso.Prioridad;

            using (var bd = new BD.BDDataContext())
            {
                try
                {
                    IDZona = eventoNuevoAlarma.Aviso.IDZona.Value;
                    Zona = bd.PLA_Zonas.FirstOrDefault(x => x.ID == IDZona).Nombre;
                }
                catch
                {
                    IDZona = 0;
                    Zona = "";
                }

                try
                {
                    // The client name is looked up only when the notice refers to a person, and
                    // that person's id becomes the client id; otherwise both stay empty.
                    if (eventoNuevoAlarma.Aviso.Referencia.EsPersona)
                    {
                        IDCliente = eventoNuevoAlarma.Aviso.Referencia.ID;
                        Cliente = bd.CLI_Clientes.First(x => x.IDPersona == eventoNuevoAlarma.Aviso.Referencia.ID).PAC_Persona.NombreCompleto;
                    }
                    else
                    { 
                        Cliente = "";
                        IDCliente = 0;
                    }
                }
                catch
                {
                    IDCliente = 0;
                    Cliente = "";
                }

            }

            // Events carry no console list, so this alarm starts with none.
            ListaConsolas = new List<int>();
        }

        /// <summary>
        /// Refreshes an existing alarm from a later notification. Unlike the constructor, it keeps
        /// Identificador and does not fall back to TextoAlarma when TextoCorto is empty.
        /// </summary>
        public void Set(NotificarAlarmaEnConsolaEnfermera notificarAlarma)
        {
            IdEstado = notificarAlarma.IDEstado.Value;

            TextoCorto = notificarAlarma.TextoCorto;
            TextoLargo = notificarAlarma.TextoAlarma;

            FechaCreacion = notificarAlarma.FechaDisparo;
            // As in the constructor, the acceptance and attention dates are read from the
            // notification.
            FechaAtencion = notificarAlarma.FechaAtencion;
            FechaAceptacion = notificarAlarma.FechaAceptacion;
            Prioridad = notificarAlarma.PrioridadAlarma;

            using (var bd = new BD.BDDataContext())
            {
                try
                {
                    IDZona = notificarAlarma.IDZona.Value;
                    Zona = bd.PLA_Zonas.FirstOrDefault(x => x.ID == IDZona).Nombre;
                }
                catch
                {
                    IDZona = 0;
                    Zona = "";
                }

                try
                {
                    IDCliente = notificarAlarma.IDCliente == null ? 0 : notificarAlarma.IDCliente.Value;
                    Cliente = bd.CLI_Clientes.First(x => x.IDPersona == notificarAlarma.IDCliente).PAC_Persona.NombreCompleto;
                }
                catch
                {
                    IDCliente = 0;
                    Cliente = "";
                }

            }

            ListaConsolas = notificarAlarma.IDConsolas;
        }

        /// <summary>
        /// Overwrites the alarm from a pending-action event, with a state chosen by the caller. The
        /// acceptance and attention dates are cleared. The client name follows the same person-only
        /// rule as the event constructor, but IDCliente and ListaConsolas keep their previous
        /// values.
        /// </summary>
        public void Set(SAEvento_NuevaAccionPendiente nuevaAccionPendiente, int estado)
        {
            Identificador = nuevaAccionPendiente.Aviso.IDAviso.HasValue ? nuevaAccionPendiente.Aviso.IDAviso.GetValueOrDefault() : 0;
            IdEstado = estado;

            TextoCorto = nuevaAccionPendiente.Aviso.Texto;
            TextoLargo = nuevaAccionPendiente.Aviso.Texto;

            Prioridad = nuevaAccionPendiente.Aviso.Prioridad;

            FechaCreacion = nuevaAccionPendiente.Aviso.FechaCreacion;
            FechaAceptacion = null;
            FechaAtencion = null;

            using (var bd = new BD.BDDataContext())
            {
                try
                {
                    IDZona = nuevaAccionPendiente.Aviso.IDZona.Value;
                    Zona = bd.PLA_Zonas.FirstOrDefault(x => x.ID == nuevaAccionPendiente.Aviso.IDZona).Nombre;
                }
                catch
                {
                    IDZona = 0;
                    Zona = "";
                }

                try
                {
                    if(nuevaAccionPendiente.Aviso.Referencia.EsPersona)
                        Cliente = bd.CLI_Clientes.First(x => x.IDPersona == nuevaAccionPendiente.Aviso.Referencia.ID).PAC_Persona.NombreCompleto;
                    else
                        Cliente = "";
                }
                catch
                {
                    Cliente = "";
                }
            }
        }

        /// <summary>
        /// Only ACEPTADA and ATENDIDA stamp a date. Moving to DISPARADA, or to any other value,
        /// changes the state alone and leaves both dates as they were.
        /// </summary>
        public void SetEstado(int idNuevoEstado, DateTime fecha)
        {
            IdEstado = idNuevoEstado;

            if (IdEstado == (int)EstadoAlarma.ACEPTADA)
            {
                FechaAceptacion = fecha;
            }
            else if(IdEstado == (int)EstadoAlarma.ATENDIDA)
            {
                FechaAtencion = fecha;
            }
        }

        /// <summary>
        /// The states are stored as plain ints in IdEstado, so the code compares them by casting.
        /// </summary>
        public enum EstadoAlarma
        {
            DISPARADA = 1,
            ACEPTADA = 2,
            ATENDIDA = 3
        }
    }
}
