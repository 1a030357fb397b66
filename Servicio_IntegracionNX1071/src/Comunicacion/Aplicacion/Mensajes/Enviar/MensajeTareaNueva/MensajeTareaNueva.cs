/*
 * Message announcing a new task, written under the XML root element NUEVA_TAREA. The constructor
 * converts the task the same way ListaTareas.AddTask does and stores the given IP on the nested
 * Tarea.
 */
using PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.GestionAvisos;
using Servicio_IntegracionNX1071.Avisos.Dominio;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using System;
using System.Xml.Serialization;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeTareaNueva
{
    [XmlRoot("NUEVA_TAREA")]
    public class MensajeTareaNueva : MensajeAEnviar
    {
		public TareaParaTerminal Tarea { get; set; }
		public String IP { get; set; }

		public MensajeTareaNueva()
		{
		}

		public MensajeTareaNueva(Task tarea, String ip)
        {
            Tarea = TareaParaTerminal.CrearTareaParaTerminal(tarea.Aviso, tarea.FechaDisparo, tarea.IDTarea);
            Tarea.IP = ip;
        }
    }
}
