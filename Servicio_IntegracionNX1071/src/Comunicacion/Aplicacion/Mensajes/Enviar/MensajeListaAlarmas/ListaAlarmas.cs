/*
 * XML model of an alarm list message under a LISTA_ALARMAS root, with the terminal IP, the alarms
 * in protocol form and an end-of-transmission flag. MensajeListaAlarmas reads the Alarmas gathered
 * here and repacks them into messages of at most 10, marking all but the last with FinTransmision
 * 0. For example, 23 alarms give messages of 10, 10 and 3, flagged 0, 0 and 1.
 */
using PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.GestionAvisos;
using PAComun.SistemaAvisos;
using PGNucleo;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaAlarmas
{
    [XmlRoot("LISTA_ALARMAS")]
    public class ListaAlarmas : PGObjetoSerializableXML
    {
        [XmlElement(ElementName = "IP")]
        public string IP { get; set; }

        [XmlArray("Alarmas"), XmlArrayItem(typeof(PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.GestionAvisos.AlarmaParaTerminal), ElementName = "Alarma")]
        public List<PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.GestionAvisos.AlarmaParaTerminal> Alarmas { get; set; }

        [XmlElement(ElementName = "FinTransmision")]
        public int FinTransmision { get; set; }

        public ListaAlarmas()
        {
            this.Alarmas = new List<PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.GestionAvisos.AlarmaParaTerminal>();
            this.FinTransmision = 1;
            this.IP = "";
        }

        /// <summary>
        /// Converts the domain alarm into an AlarmaParaTerminal built from its aviso, firing time
        /// and id.
        /// </summary>
        public void AddAlarma(Avisos.Dominio.Alarm alarma)
        {
            // Convertimos la alarma en el formato del PROTOCOLO

            PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.GestionAvisos.AlarmaParaTerminal alarmaTerminal = PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.GestionAvisos.AlarmaParaTerminal.CrearAlarmaParaTerminal(alarma.Aviso, alarma.FechaDisparo, alarma.IDAlarma);
            Alarmas.Add(alarmaTerminal);
        }

    }
}
