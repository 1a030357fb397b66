/*
 * XML payload under a CONFIG_IMAGEN root carrying a system image id, the image content as a string
 * and its hash.
 */
using PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.Imagenes;
using PGNucleo;
using System.Xml.Serialization;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeImagenSistema
{
    [XmlRoot("CONFIG_IMAGEN")]
    public class ImagenSistema : PGObjetoSerializableXML
    {
        public int IDImagen { get; set; }
        public string Img { get; set; }
        public string Hash { get; set; }
    }
}
