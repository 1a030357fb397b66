/*
 * XML body of the console configuration, with root CONFIG_CONSOLA. It holds parameters under
 * ListaParametros, each written as Parametro, and FinTransmision, which defaults to 1 as in the
 * other list messages.
 */
using PGNucleo;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaParametros
{
    [XmlRoot("CONFIG_CONSOLA")]
    public class ListaParametros : PGObjetoSerializableXML
    {
        [XmlArray("ListaParametros")]
        [XmlArrayItem(typeof(Parametro), ElementName = "Parametro")]
        public List<Parametro> Parametros { get; set; }

        [XmlElement(ElementName = "FinTransmision")]
        public int FinTransmision { get; set; }

        public ListaParametros()
        {
            Parametros = new List<Parametro>();
            FinTransmision = 1;
        }
    }

    /// <summary>
    /// One configuration entry: a numeric parameter ID paired with its value, held as a string.
    /// </summary>
    public class Parametro
    {
        public int IDParametro { get; set; }
        public string Valor { get; set; }
    }
}
