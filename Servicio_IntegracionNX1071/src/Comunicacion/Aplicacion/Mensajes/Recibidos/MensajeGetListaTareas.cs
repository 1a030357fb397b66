/*
 * Handles a console's request for one employee's task list. The constructor reads the IDEmpleado
 * child element. ProcesarMensaje loads that employee's tasks, wraps them in MensajeListaTareas,
 * which may produce several chunks, and sends them to the same console. It logs before and after.
 */
using Servicio_IntegracionNX1071.Avisos.Dominio;
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaTareas;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Shared;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Recibidos
{
    public class MensajeGetListaTareas : MensajeRecibido
    {
        public int IDTrabajador { get; private set; }
        public MensajeGetListaTareas(XmlDocument xml)
        {
            foreach (XmlNode node in xml.DocumentElement.ChildNodes)
            {
                // Int32.Parse throws on non-numeric text, so building the message fails. If the
                // element is missing, IDTrabajador stays 0. If it repeats, the last one wins.
                if (node.Name == "IDEmpleado")
                    IDTrabajador = Int32.Parse(node.InnerText);
            }
        }
        public override void ProcesarMensaje(Consola consola, InterfacesServicio repoServicio)
        {
            repoServicio.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, $"Recibida petición de actualizar la lista de tareas del trabajador con ID {IDTrabajador} en la consola", "0x009E74");

            List<Task> tareas = repoServicio.RepoAvisos.GetAllTasks(IDTrabajador);
            MensajeListaTareas mensaje = new MensajeListaTareas(IDTrabajador, tareas, repoServicio.RepoTerminales);
            consola.EnviarMensaje(mensaje);

            repoServicio.LogEventos.MensajeDebug(consola.DireccionIP, consola.DireccionMAC, $"La lista de tareas del trabajador con ID {IDTrabajador} se ha actualizado en la consola", "0x009F75");
        }
    }
}
