/*
 * Builds the task list of one employee for a console. The constructor resolves each task's
 * terminal IP through the terminal repository. Mensaje then splits the tasks into chunks of at
 * most MAX_NUM_TAREAS, each serialized as LISTA_TAREAS and stamped with the employee ID. Every
 * chunk except the last has FinTransmision 0.
 */
using System.Collections.Generic;
using Servicio_IntegracionNX1071.Avisos.Dominio;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Terminales.Dominio;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaTareas
{
    public class MensajeListaTareas : MensajeAEnviar
    {
        private const int MAX_NUM_TAREAS = 10;
        private int _IDEmpleado { get; }
        private ListaTareas Lista { get; }

        public MensajeListaTareas(int idTrabajador, List<Task> lista, ITerminalRepository repoTerminales)
        {
            _IDEmpleado = idTrabajador;

            Lista = new ListaTareas();
            foreach (var tarea in lista)
            {
                // Any exception while resolving the terminal or adding the task is swallowed, so
                // only that task is left out and the rest are still listed.
                try
                {
                    // Tasks with no terminal are skipped without a lookup.
                    if(tarea.IDTerminal == null)
					{
                       continue;
					}

                    var terminal = repoTerminales.Get((int)tarea.IDTerminal);
                    Lista.AddTask(tarea, terminal.IP);
                }
                catch
                {
                }
            }
        }

        public override List<string> Mensaje
        {
            get
            {
                List<ListaTareas> listaTotal = new List<ListaTareas>();
                ListaTareas listaEnviar = new ListaTareas();

                foreach (var tarea in Lista.Tareas)
                {
                    // With 12 tasks, the chunks hold 10 and 2 tasks with FinTransmision 0 and 1.
                    // With none, one empty chunk still carries the employee ID and FinTransmision
                    // 1.
                    if (listaEnviar.Tareas.Count == MAX_NUM_TAREAS)
                    {
                        listaEnviar.FinTransmision = 0;
                        listaEnviar.IDEmpleado = _IDEmpleado;
                        listaTotal.Add(listaEnviar);
                        listaEnviar = new ListaTareas();
                    }
                    listaEnviar.Tareas.Add(tarea);
                }
                listaEnviar.FinTransmision = 1;
                listaEnviar.IDEmpleado = _IDEmpleado;
                listaTotal.Add(listaEnviar);

                List<string> mensajes = new List<string>();
                foreach (var lista in listaTotal)
                {
                    mensajes.Add(lista.Serializar());
                }
                return mensajes;
            }
        }
    }
}
