/*
 * XML payload under a CONFIG_IMAGEN_PACIENTE root carrying a patient id, the image content as a
 * string and its hash.
 */
using PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.Imagenes;
using PGNucleo;
using System.Xml.Serialization;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeImagenPaciente
{
    [XmlRoot("CONFIG_IMAGEN_PACIENTE")]
    public class ImagenPaciente : PGObjetoSerializableXML
    {
        public int IDPaciente { get; set; }
        public string Img { get; set; }
        public string Hash { get; set; }
    }
}
