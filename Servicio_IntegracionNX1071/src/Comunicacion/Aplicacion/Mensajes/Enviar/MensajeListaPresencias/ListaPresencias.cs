/*
 * XML body of the presence list, with root LISTA_PRESENCIAS, holding entries under Presencias,
 * each written as Presencia. Unlike the employee and task lists, it has no FinTransmision element.
 */
using PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.Presencia;
using PGNucleo;
using Servicio_IntegracionNX1071.Presencias.Dominio;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaPresencias
{
    [XmlRoot("LISTA_PRESENCIAS")]
    public class ListaPresencias : PGObjetoSerializableXML
    {
        [XmlArray("Presencias")]
        [XmlArrayItem(typeof(PresenciaParaTerminal), ElementName = "Presencia")]
        public List<PresenciaParaTerminal> Presencias { get; set; }

        public ListaPresencias()
        {
            this.Presencias = new List<PresenciaParaTerminal>();
        }

        /// <summary>
        /// Converts a domain presence by passing its info, zone and terminal IP to SetPresencia,
        /// then appends it. The order of insertion is kept.
        /// </summary>
        public void AddPresencia(Presencia presencia)
        {
            var presenciaTerminal = new PresenciaParaTerminal();

            presenciaTerminal.SetPresencia(presencia.InfoPresencia, presencia.zonaPresencia, presencia.IPTerminal);
            this.Presencias.Add(presenciaTerminal);
        }
    }
}
