/*
 * Builds the message that sends a patient's image, following the same steps as the employee and
 * reason image messages: look up the patient, require an image id, fetch hash and content, and
 * serialize one ImagenPaciente. Errors are logged and produce an empty list, and IDImagenEnviada
 * changes only when all steps succeed.
 */
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Imagenes.Dominio.Exceptions;
using Servicio_IntegracionNX1071.Shared;
using System;
using System.Collections.Generic;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeImagenPaciente
{
    public class MensajeImagenPaciente : MensajeAEnviar
    {
        private InterfacesServicio _Repo;

        private int _IDPaciente = 0;

        public int IDImagenEnviada { get; internal set; }

        //Repositorios de la aplicación
        private Imagenes.Dominio.IImagenesRepository _RepoImagenes => _Repo.RepoImagenes;
        private Pacientes.Dominio.IPacientesRepository _RepoPacientes => _Repo.RepoPacientes;

        // Logger
        private Shared.Loggers.ILoggerEventos _LogEventos => _Repo.LogEventos;

        public override List<string> Mensaje
        {
            get
            {
                //Rellenamos el mensaje
                ImagenPaciente MensajeSend = new ImagenPaciente();
                try
                {
                    Pacientes.Dominio.Paciente pac = _RepoPacientes.Get(_IDPaciente);
                    MensajeSend.IDPaciente = _IDPaciente;
                    // A patient without an image id is routed through ExceptionImageNotFound, so
                    // it is logged and nothing is sent.
                    if (pac.IDImagen == null)
                        throw new ExceptionImageNotFound(_IDPaciente);
                    // The hash lookup uses the Imagen_Paciente element type; the content call
                    // takes only the image id.
                    MensajeSend.Hash = _RepoImagenes.GetHash(pac.IDImagen.Value, Imagenes.Dominio.Enum.TipoElementoImagen.Imagen_Paciente);
                    MensajeSend.Img = _RepoImagenes.GetContenidoImagen(pac.IDImagen.Value);

                    IDImagenEnviada = pac.IDImagen ?? 0;
                }
                catch (Exception ex)
                {
                    _LogEventos.MensajeExcepcion("", "", $"Error al enviar a la consola la imagen del motivo {_IDPaciente}", "0x000C90", ex);
                    return new List<string>();
                }

                List<string> mensajesRet = new List<string>();
                mensajesRet.Add(MensajeSend.Serializar());

                return mensajesRet;
            }
        }

        #region Constructors
        /// <summary>
        /// The idMotivo parameter is stored as the patient id that Mensaje looks up.
        /// </summary>
        public MensajeImagenPaciente(InterfacesServicio repo, int idMotivo)
        {
            this._Repo = repo;
            this._IDPaciente = idMotivo;
        }
        #endregion
    }
}
