/*
 * Builds the console message listing patients that have an image, each with its patient ID, a JPEG
 * flag fixed at 1 and the image hash. Mensaje reads every patient from the repository held by
 * InterfacesServicio and fetches each hash from the image repository using the patient image type.
 * It then serializes all entries as one ListaImagenesPacientes. A hash lookup that throws is
 * logged with the patient's name and only that patient is left out, and the message is rebuilt
 * from the repositories on every read of Mensaje.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.Imagenes;
using Servicio_IntegracionNX1071.Imagenes.Dominio;
using Servicio_IntegracionNX1071.Imagenes.Dominio.Enum;
using Servicio_IntegracionNX1071.Pacientes.Dominio;
using PGNucleo;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Shared;
using Servicio_IntegracionNX1071.Shared.Loggers;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaHashImagenesPacientes
{
    public class ImagenPaciente
    {
        // Propiedades
        public int IDPaciente { get; set; }
        public int Jpeg { get; set; }
        public string Hash { get; set; }
    }

    [XmlRoot("CONFIG_IMAGENES_PACIENTE")]
    public class ListaImagenesPacientes : PGObjetoSerializableXML
    {
        // Propiedades
        [XmlArray("ListaImagenes")]
        [XmlArrayItem(typeof(ImagenPaciente), ElementName = "Imagen")]
        public List<ImagenPaciente> ListaImagenes { get; set; }

        [XmlElement(ElementName = "FinTransmision")]
        public int FinTransmision { get; set; }

        public ListaImagenesPacientes()
        {
            // Initialized here so Mensaje can add without a null check and an empty result still
            // serializes as an empty ListaImagenes element.
            ListaImagenes = new List<ImagenPaciente>();
            FinTransmision = 1;
        }
    }

    /// <summary>
    /// Sends the image hash of every patient that has an image, across all terminals, in one
    /// message.
    /// </summary>
    public class MensajeListaHashImagenesPacientes : MensajeAEnviar
    {
        private InterfacesServicio _Repo;

        /// <summary>
        /// Resolved through _Repo on each access. _Repo must be non-null before Mensaje is read,
        /// since the constructor stores it without checking.
        /// </summary>
        private IImagenesRepository _RepoImagenes { get => _Repo.RepoImagenes; } 
        private IPacientesRepository _RepoPacientes { get => _Repo.RepoPacientes; }
        private ILoggerEventos _LogEventos { get => _Repo.LogEventos; } 

        // Propiedades
        public override List<string> Mensaje
        {
            get
            {
                ListaImagenesPacientes listaImagenes = new ListaImagenesPacientes();
                foreach (Paciente paciente in _RepoPacientes.GetAll())
                {
                    // Patients without an image are skipped and are not sent.
                    if (!paciente.IDImagen.HasValue)
                        continue;
                    ImagenPaciente imagenTransmit = new ImagenPaciente();

                    // Obtener el hash + encriptación
                    try
                    {
                        // The entry is only added after GetHash succeeds, so a throw here leaves
                        // no entry with a null Hash in the list.
                        imagenTransmit.Hash = _RepoImagenes.GetHash(paciente.IDImagen.Value, TipoElementoImagen.Imagen_Paciente);
                        imagenTransmit.IDPaciente = paciente.ID;
                        // Patient images are always declared as JPEG.
                        imagenTransmit.Jpeg = 1;
                        listaImagenes.ListaImagenes.Add(imagenTransmit);
                    }
                    catch(Exception ex)
                    {
                        _LogEventos.MensajeExcepcion("", "", "Error al enviar a la consola la imagen asociada al paciente " + paciente.Nombre, "0x000CA7", ex);
                    }
                }

                listaImagenes.FinTransmision = 1;

                List<string> listaHashes = new List<string>();
                // Exactly one serialized string is returned, so the caller sends one message
                // regardless of patient count.
                listaHashes.Add(listaImagenes.Serializar());
                return listaHashes;
            }
        }

        // Constructores
        public MensajeListaHashImagenesPacientes(InterfacesServicio repo)
        {
            _Repo = repo;
        }

    }
}
