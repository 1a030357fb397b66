/*
 * XML payload under a CONFIG_IMAGEN_PERSONAL root carrying an employee id, the image content as a
 * string and its hash.
 */
using PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.Imagenes;
using PGNucleo;
using System.Xml.Serialization;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeImagenEmpleado
{
    [XmlRoot("CONFIG_IMAGEN_PERSONAL")]
    public class ImagenEmpleado : PGObjetoSerializableXML
    {
        public int IDPersonal { get; set; }
        public string Img { get; set; }
        public string Hash { get; set; }
    }
}
