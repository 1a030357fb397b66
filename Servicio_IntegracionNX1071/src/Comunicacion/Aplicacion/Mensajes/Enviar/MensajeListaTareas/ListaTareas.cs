/*
 * XML body of a task list, with root LISTA_TAREAS, holding IDEmpleado, tasks under Tareas written
 * as Tarea, and FinTransmision. The constructor sets IDEmpleado to -1 and FinTransmision to 1.
 * MensajeListaTareas overwrites both on every chunk it sends.
 */
using PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.GestionAvisos;
using PGNucleo;
using Servicio_IntegracionNX1071.Avisos.Dominio;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaTareas
{
    [XmlRoot("LISTA_TAREAS")]
    public class ListaTareas : PGObjetoSerializableXML
    {
        [XmlElement(ElementName = "IDEmpleado")]
        public int IDEmpleado { get; set; }

        [XmlArray("Tareas")]
        [XmlArrayItem(typeof(TareaParaTerminal), ElementName = "Tarea")]
        public List<TareaParaTerminal> Tareas { get; set; }

        [XmlElement(ElementName = "FinTransmision")]
        public int FinTransmision { get; set; }

        public ListaTareas()
        {
            Tareas = new List<TareaParaTerminal>();
            FinTransmision = 1;
            IDEmpleado = -1;
        }

        /// <summary>
        /// Converts a domain task from its Aviso, FechaDisparo and IDTarea, then stamps the IP of
        /// the task's terminal on it.
        /// </summary>
        public void AddTask(Task tarea, string ip)
        {
            TareaParaTerminal tareaEnTerminal = TareaParaTerminal.CrearTareaParaTerminal(tarea.Aviso, tarea.FechaDisparo, tarea.IDTarea);
            tareaEnTerminal.IP = ip;
            Tareas.Add(tareaEnTerminal);
        }
    }
}
