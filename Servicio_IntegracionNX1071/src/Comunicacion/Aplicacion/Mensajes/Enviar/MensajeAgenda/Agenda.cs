/*
 * XML model of the phone book message. Entries serialize as Agenda elements inside ListaAgendas
 * under a CONFIG_AGENDA root, and FinTransmision starts at 1, so a freshly built message is marked
 * final.
 */
using PGNucleo;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeAgenda
{
    [XmlRoot("CONFIG_AGENDA")]
    public class Agenda : PGObjetoSerializableXML
    {
        [XmlArray("ListaAgendas"), XmlArrayItem(typeof(EntradaTelefono), ElementName = "Agenda")]
        public List<EntradaTelefono> ListaTelefonos { get; set; }

        [XmlElement(ElementName = "FinTransmision")]
        public int FinTransmision { get; set; }

        public Agenda()
        {
            ListaTelefonos = new List<EntradaTelefono>();
            FinTransmision = 1;
        }
    }
}
