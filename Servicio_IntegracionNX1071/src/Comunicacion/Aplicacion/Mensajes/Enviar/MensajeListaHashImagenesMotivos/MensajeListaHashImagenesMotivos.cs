/*
 * Builds the console message that lists, for each reason code with an image, its ID, a JPEG flag
 * and the image hash. Mensaje walks all reason codes from the repository inside InterfacesServicio
 * and looks up each image's hash and format in the image repository. It gathers the entries into a
 * single ListaImagenesMotivos serialized as one string. A failure on one image is logged with that
 * reason's name and leaves only that entry out.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.Imagenes;
using Servicio_IntegracionNX1071.Imagenes.Dominio;
using Servicio_IntegracionNX1071.Imagenes.Dominio.Enum;
using Servicio_IntegracionNX1071.MotivosCodificacion.Dominio;
using PGNucleo;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Shared;
using Servicio_IntegracionNX1071.Shared.Loggers;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaHashImagenesMotivos
{
    public class ImagenMotivo
    {
        // Propiedades
        public int IDMotivo { get; set; }
        public int Jpeg { get; set; }
        public string Hash { get; set; }
    }

    [XmlRoot("CONFIG_IMAGENES_MOTIVO")]
    public class ListaImagenesMotivos : PGObjetoSerializableXML
    {
        // Propiedades
        [XmlArray("ListaImagenes")]
        [XmlArrayItem(typeof(ImagenMotivo), ElementName = "Imagen")]
        public List<ImagenMotivo> ListaImagenes { get; set; }

        [XmlElement(ElementName = "FinTransmision")]
        public int FinTransmision { get; set; }

        public ListaImagenesMotivos()
        {
            // A non-null empty list is needed so entries can be added directly and an empty result
            // still serializes as an empty ListaImagenes element.
            ListaImagenes = new List<ImagenMotivo>();
            FinTransmision = 1;
        }
    }

    /// <summary>
    /// Sends the image hash of every reason code that has an image, in one message.
    /// </summary>
    public class MensajeListaHashImagenesMotivos : MensajeAEnviar
    {
        private InterfacesServicio _Repo;

        private IImagenesRepository _RepoImagenes { get => _Repo.RepoImagenes; }
        private IMotivosRepository _RepoMotivos { get => _Repo.RepoMotivos; }
        private ILoggerEventos _LogEventos { get => _Repo.LogEventos; }

        // Propiedades
        public override List<string> Mensaje
        {
            get
            {
                ListaImagenesMotivos listaImagenes = new ListaImagenesMotivos();
                foreach (MotivoCodificacion motivo in _RepoMotivos.GetAll())
                {
                    if (!motivo.IDImagen.HasValue)
                        continue;
                    ImagenMotivo imagenTransmit = new ImagenMotivo();

                    // Obtener el hash + encriptación
                    try
                    {
                        // Both repository calls come before Add. If either GetHash or GetFormato
                        // throws, the half-built entry is discarded rather than sent with a
                        // missing Hash or Jpeg.
                        imagenTransmit.Hash = _RepoImagenes.GetHash(motivo.IDImagen.Value, TipoElementoImagen.Imagen_Motivo);
                        imagenTransmit.IDMotivo = motivo.ID;
                        // Jpeg is 1 only for JPEG-format images and 0 for any other format. This
                        // is the only list here that reads the real format.
                        imagenTransmit.Jpeg = _RepoImagenes.GetFormato(motivo.IDImagen.Value) == GestorImagen.TipoFormato.Formato_Jpg ? 1 : 0;
                        listaImagenes.ListaImagenes.Add(imagenTransmit);
                    }
                    catch(Exception ex)
                    {
                        // Catching per item keeps one unreadable image from losing the whole list,
                        // and the loop continues with the next reason code.
                        _LogEventos.MensajeExcepcion("", "", "Error al enviar a la consola la imagen asociada al motivo " + motivo.Nombre, "0x000C87", ex);
                    }
                }

                // Set to 1 because the list goes out as one message, which is also the last of its
                // sequence.
                listaImagenes.FinTransmision = 1;

                List<string> listaHashes = new List<string>();
                listaHashes.Add(listaImagenes.Serializar());
                return listaHashes;
            }
        }

        // Constructores
        public MensajeListaHashImagenesMotivos(InterfacesServicio repo)
        {
            _Repo = repo;
        }

    }
}
