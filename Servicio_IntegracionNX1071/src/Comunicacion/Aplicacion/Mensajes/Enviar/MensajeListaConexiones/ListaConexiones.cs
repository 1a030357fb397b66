/*
 * Describes the XML form of one page of a connection list: a CONFIG_CONEXIONES root holding a
 * ListaConexiones array of Conexion items and a FinTransmision flag, which MensajeListaConexiones
 * sets to 0 on every page but the last.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using PGNucleo;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaConexiones
{
    public class Conexion
    {
        // Propiedades
        public string IP { get; set; }
        public int TipoConexion { get; set; }
        public string Nombre { get; set; }

    }

    [XmlRoot("CONFIG_CONEXIONES")]
    public class ListaConexiones : PGObjetoSerializableXML
    {
        // Propiedades
        [XmlArray("ListaConexiones")]
        [XmlArrayItem(typeof(Conexion), ElementName = "Conexion")]
        public List<Conexion> Conexiones { get; set; }

        [XmlElement(ElementName = "FinTransmision")]
        public int FinTransmision { get; set; }

        public ListaConexiones()
        {
            Conexiones = new List<Conexion>();
            // The default of 1 makes a lone page read as the final one; the paging code overwrites
            // it on pages that are flushed early.
            FinTransmision = 1;
        }
    }
}
