/*
 * Message announcing a new alarm, written under the XML root element NUEVA_ALARMA. The constructor
 * copies the alarm's Aviso, FechaDisparo and IDAlarma into an AlarmaParaTerminal through
 * CrearAlarmaParaTerminal and keeps the given IP string beside it.
 */
using System;
using System.Xml.Serialization;
using Servicio_IntegracionNX1071.Avisos.Dominio;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.GestionAvisos;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeAlarmaNueva
{
    [XmlRoot("NUEVA_ALARMA")]
    public class MensajeAlarmaNueva : MensajeAEnviar
    {
        public AlarmaParaTerminal Alarma { get; set; }
        public String IP { get; set; }

        public MensajeAlarmaNueva()
        {
        }

        public MensajeAlarmaNueva(Alarm alarma, string ip)
        {
            Alarma = AlarmaParaTerminal.CrearAlarmaParaTerminal(alarma.Aviso, alarma.FechaDisparo, alarma.IDAlarma);
            IP = ip;
		}
    }
}
