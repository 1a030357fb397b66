/*
 * XML body of the personnel list, with root CONFIG_PERSONAL, holding entries under ListaEmpleados,
 * each written as Empleado. FinTransmision starts at 1, so a list that is built alone is already
 * marked as the last chunk.
 */
using PGNucleo;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaEmpleados
{
    [XmlRoot("CONFIG_PERSONAL")]
    public class ListaEmpleados : PGObjetoSerializableXML
    {

        [XmlArray("ListaEmpleados")]
        [XmlArrayItem(typeof(InfoEmpleado), ElementName = "Empleado")]
        public List<InfoEmpleado> Empleados { get; set; }

        [XmlElement(ElementName = "FinTransmision")]
        public int FinTransmision { get; set; }

        public ListaEmpleados()
        {
            Empleados = new List<InfoEmpleado>();
            FinTransmision = 1;
        }
    }
}
