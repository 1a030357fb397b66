/*
 * Builds the console message describing system images: screensaver images and patient-screen
 * images, each with its ID, display settings and hash. Mensaje asks the image repository for the
 * two ID lists in turn and fetches each image's hash with the system image type. It turns each one
 * into an ImagenSistema through the matching factory, so both groups share one list and one
 * serialized string. Unlike the employee, reason and patient lists, this class receives the image
 * repository and logger directly rather than through InterfacesServicio. A hash lookup that throws
 * is logged and drops only that image.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.Imagenes;
using Servicio_IntegracionNX1071.Imagenes.Dominio;
using Servicio_IntegracionNX1071.Imagenes.Dominio.Enum;
using PGNucleo;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Shared.Loggers;
using System;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaHashImagenesSistema
{
    /// <summary>
    /// Entry of the system image list. The two factory methods differ only in which of
    /// Salvapantallas and MainPac is 1.
    /// </summary>
    public class ImagenSistema
    {
        // Propiedades
        public int IDImagen { get; set; }
        public int Jpeg { get; set; }
        public int Orden { get; set; }
        public int Tiempo { get; set; }
        public int Ampliar { get; set; }
        public string ColorFg { get; set; }
        public string ColorBg { get; set; }
        public int Salvapantallas { get; set; }
        public int MainPac { get; set; }
        public string Hash { get; set; }

        /// <summary>
        /// Every field except IDImagen and Hash is a constant, so two screensaver entries differ
        /// only in ID and hash, and Jpeg is always 1 here.
        /// </summary>
        public static ImagenSistema GetImagenSalvaPantallas(int idImagen, string hash)
        {
            return new ImagenSistema()
            {
                IDImagen = idImagen,
                Jpeg = 1,
                Orden = 0,
                Tiempo = 0,
                Ampliar = 0,
                ColorFg = "",
                ColorBg = "e",
                Salvapantallas = 1,
                MainPac = 0,
                Hash = hash
            };
        }
        /// <summary>
        /// Patient-screen counterpart of the factory above. A change to the shared constants has to
        /// be made in both for the two kinds of entry to stay alike.
        /// </summary>
        public static ImagenSistema GetImagenPantallaPaciente(int idImagen, string hash)
        {
            return new ImagenSistema()
            {
                IDImagen = idImagen,
                Jpeg = 1,
                Orden = 0,
                Tiempo = 0,
                Ampliar = 0,
                ColorFg = "",
                ColorBg = "e",
                Salvapantallas = 0,
                MainPac = 1,
                Hash = hash
            };
        }
    }

    [XmlRoot("CONFIG_IMAGENES")]
    public class ListaImagenesSistema : PGObjetoSerializableXML
    {
        // Propiedades
        [XmlArray("ListaImagenes")]
        [XmlArrayItem(typeof(ImagenSistema), ElementName = "Imagen")]
        public List<ImagenSistema> ListaImagenes { get; set; }

        [XmlElement(ElementName = "FinTransmision")]
        public int FinTransmision { get; set; }

        public ListaImagenesSistema()
        {
            // Non-null so both loops can add directly. With no images of either kind, the
            // serialized list is still present but empty.
            ListaImagenes = new List<ImagenSistema>();
            FinTransmision = 1;
        }
    }

    /// <summary>
    /// Sends screensaver images first and patient-screen images after, all in one unchunked
    /// message.
    /// </summary>
    public class MensajeListaHashImagenesSistema : MensajeAEnviar
    {
        private IImagenesRepository _RepoImagenes;
        private ILoggerEventos _LogEventos;

        // Propiedades
        public override List<string> Mensaje
        {
            get
            {
                ListaImagenesSistema listaSalvapantallas = new ListaImagenesSistema();
                // The screensaver group is added first, so its entries precede the patient-screen
                // entries in the serialized list.
                List<int> setImagenes = _RepoImagenes.GetIdImagenesSalvaPantallas();
                foreach (int id in setImagenes)
                {
                    // An image whose hash cannot be read is logged and left out. The rest of the
                    // list is still sent.
                    try
                    {
                        string hash = _RepoImagenes.GetHash(id, TipoElementoImagen.Imagen_Sistema);
                        // The entry is built only after GetHash returns, so a failing lookup adds
                        // nothing for that ID.
                        ImagenSistema imagenSistema = ImagenSistema.GetImagenSalvaPantallas(id, hash);
                        listaSalvapantallas.ListaImagenes.Add(imagenSistema);
                    }
                    catch(Exception ex)
                    {
                        _LogEventos.MensajeExcepcion("", "", "No se ha encontrado la imagen de salvapantallas para la consola", "0x0009E77", ex);
                    }
                }

                // Both image groups use the system image hash type, and both catch blocks log the
                // same error code.
                setImagenes = _RepoImagenes.GetIdImagenesPantallaCliente();
                foreach (int id in setImagenes)
                {
                    try
                    {
                        string hash = _RepoImagenes.GetHash(id, TipoElementoImagen.Imagen_Sistema);
                        // Added to the same list as the screensavers. Salvapantallas and MainPac,
                        // set by the factory, are what tell the two groups apart.
                        ImagenSistema imagenSistema = ImagenSistema.GetImagenPantallaPaciente(id, hash);
                        listaSalvapantallas.ListaImagenes.Add(imagenSistema);
                    }
                    catch (Exception ex)
                    {
                        _LogEventos.MensajeExcepcion("", "", "No se ha encontrado la imagen de fondo de pantalla para la consola", "0x0009E77", ex);
                    }
                }

                // Single message, so it is always marked as final, even when both groups are
                // empty.
                listaSalvapantallas.FinTransmision = 1;

                List<string> listaHashes = new List<string>();
                // One string is returned, holding both groups.
                listaHashes.Add(listaSalvapantallas.Serializar());
                return listaHashes;
            }
        }

        // Constructores
        public MensajeListaHashImagenesSistema(IImagenesRepository repoImagenes, ILoggerEventos logEventos)
        {
            // Both dependencies are stored unchecked. _RepoImagenes is used on every read of
            // Mensaje and _LogEventos whenever a hash lookup throws, so each must be non-null by
            // then.
            _RepoImagenes = repoImagenes;
            _LogEventos = logEventos;
        }
    }
}
