using PGNucleo;
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar;

using System.Collections.Generic;
using System.Xml.Serialization;

namespace Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes
{
    /// <summary>
    /// Un mensaje enviado desde el servidor a la consola
    /// </summary>
    public abstract class MensajeAEnviar : PGObjetoSerializableXML
    {
        public MensajeAEnviar() { }

        /// <summary>
        /// Kept out of serialization, since it holds the serialized form of the message itself.
        /// </summary>
        [XmlIgnore]
        public virtual List<string> Mensaje => new List<string> { this.Serializar() };
    }
}
