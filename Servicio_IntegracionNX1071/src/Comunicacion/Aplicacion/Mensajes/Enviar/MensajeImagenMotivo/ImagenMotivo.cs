/*
 * XML payload under a CONFIG_IMAGEN_MOTIVO root carrying a reason id, the image content as a
 * string and its hash.
 */
using PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.Imagenes;
using PGNucleo;
using System.Xml.Serialization;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeImagenMotivo
{
    [XmlRoot("CONFIG_IMAGEN_MOTIVO")]
    public class ImagenMotivo : PGObjetoSerializableXML
    {
        public int IDMotivo { get; set; }
        public string Img { get; set; }
        public string Hash { get; set; }
    }
}
