/*
 * Splits a worker's pending tasks into serialized messages of up to 20 tasks, each carrying the
 * same IDEmpleado, with only the final one flagged as the end of transmission.
 */
using System.Collections.Generic;

namespace Servicio_IntegracionNX0418
{
    public class MensajeListaTareas : MensajeNX0418Enviar
    {
        private int MAX_NUM_TAREAS = 20;
        private int IDEmpleado { get; set; }
        private TareasPendientes ListaTareas { get; set; }

        /// <summary>
        /// The getter recomputes the pieces on every read. Because the full-chunk check runs before
        /// adding a task, 41 tasks give 20, 20 and 1 with FinTransmision 0, 0, 1. Exactly 20 tasks
        /// give one piece flagged 1, and no tasks still give one empty piece flagged 1.
        /// </summary>
        public override List<string> Mensaje
        {
            get
            {
                // Dividimos la lista en las subpartes que se van a enviar
                // MAX_NUM_TAREAS como mucho
                List<TareasPendientes> lista = new List<TareasPendientes>();
                TareasPendientes tareasPendientes = new TareasPendientes();
                foreach (TareasPendientes.Tarea tarea in ListaTareas.Tareas)
                {
                    if (tareasPendientes.Tareas.Count == MAX_NUM_TAREAS)
                    {
                        tareasPendientes.FinTransmision = 0;
                        tareasPendientes.IDEmpleado = IDEmpleado;
                        lista.Add(tareasPendientes);
                        tareasPendientes = new TareasPendientes();
                    }
                    tareasPendientes.Tareas.Add(tarea);
                }
                tareasPendientes.FinTransmision = 1;
                tareasPendientes.IDEmpleado = IDEmpleado;
                lista.Add(tareasPendientes);

                // Serializamos la lista
                List<string> salida = new List<string>();
                foreach (TareasPendientes tareasPendientesSalida in lista)
                {
                    salida.Add(tareasPendientesSalida.Serializar());
                }
                return salida;
            }
        }

        public MensajeListaTareas(int idTrabajador, TareasPendientes lista)
        {
            this.IDEmpleado = idTrabajador;
            this.ListaTareas = lista;
        }
    }
}
