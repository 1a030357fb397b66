/*
 * Empty message that consists only of the PING root element. MensajeInfoConsola sends it as the
 * first reply to a console.
 */
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using System.Xml.Serialization;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar
{
    [XmlRoot("PING")]
    public class MensajePingEnviar : MensajeAEnviar
    {
    }
}
