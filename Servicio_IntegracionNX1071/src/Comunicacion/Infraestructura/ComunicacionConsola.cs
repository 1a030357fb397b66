/*
 * Drives the link to one console. It either waits in the BUSCAR_UDP state until
 * IdentificacionUDPFinalizada is called, or it opens the TCP channel at once. The TCP channel is
 * built once and shares this object's EstadoConexionConsola and encryptor. The channel reports
 * each decoded message back here, where the message processes itself against the console and the
 * service interfaces. Sending, key setup and state queries are passed through to that channel and
 * state object. FinalizarComunicacion or Dispose tears the channel down, so a later start builds a
 * fresh one.
 */
using System;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Comunicacion.Dominio;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.DTO;
using Servicio_IntegracionNX1071.Shared;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Enum;
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;

namespace Servicio_IntegracionNX1071.Comunicacion.Infraestructura
{
    public class ComunicacionConsola : IComunicacionConsola, IDisposable
    {
        ComunicacionTCP _ComunicacionTCP = null;
        /// <summary>
        /// One encryptor instance is created here and handed to every ComunicacionTCP this object
        /// builds. The channel clears its key on each connect and close, so SetClaveEncriptacion
        /// must be called again after every new connection.
        /// </summary>
        EncriptacionSHA256 _Encriptador = null;
        /// <summary>
        /// Shared with the TCP channel: both read and write the same connection state.
        /// SetEstadoConexion here therefore changes what the channel's receive thread does on its
        /// next pass.
        /// </summary>
        private EstadoConexionConsola _EstadoComunicacion;
        InterfacesServicio _Repo;
        Consola _Consola;
        private InfoComunicacionDTO _InfoComunicacionDTO;
        public ComunicacionConsola(InterfacesServicio repo, Consola consola, InfoComunicacionDTO infoComunicacionDTO)
        {
            _Consola = consola;
            _Repo = repo;
            _InfoComunicacionDTO = infoComunicacionDTO;
            _Encriptador = new EncriptacionSHA256();
            _EstadoComunicacion = new EstadoConexionConsola(_Repo.LogConsolas, _Repo.LogEventos, consola);
        }
        #region interface IComunicacionConsola 
        public void IniciarComunicacion()
        {
           // With UDP detection on, no socket is opened yet; the TCP channel is only created when
           // IdentificacionUDPFinalizada is called.
           if (_InfoComunicacionDTO.HabilitarDeteccionUDP)
            {
                _EstadoComunicacion.SetEstadoConsola(EstadoConexion.BUSCAR_UDP);
            }
            else
            {
                IniciarComunicacionTCP();
            }
        }

        private void IniciarComunicacionTCP()
        {
            // The channel's thread only starts a connection attempt while the state is
            // NO_CONECTADO, so this must be set before the thread runs.
            _EstadoComunicacion.SetEstadoConsola(EstadoConexion.NO_CONECTADO);
            // Prevents a second channel and thread; a repeat call only resets the state.
            if (_ComunicacionTCP == null)
            {
                _ComunicacionTCP = new ComunicacionTCP(_Repo, _EstadoComunicacion, _Encriptador);
                _ComunicacionTCP.SetCommInfo(_InfoComunicacionDTO.PuertoTCP, _Consola);
                // Subscribed before Connect, because Connect starts the receive thread and a
                // message decoded before this line would have no handler.
                _ComunicacionTCP.OnMensajeRecibido += new ComunicacionTCP.MensajeRecibidoHandler(_ServicioComunicacionTCP_OnMensajeRecibido);
                _ComunicacionTCP.Connect();
            }
        }

        public void IdentificacionUDPFinalizada()
        {
            IniciarComunicacionTCP();
        }

        public void FinalizarComunicacion()
        {
            if (_ComunicacionTCP != null)
            {
                _ComunicacionTCP.Disconnect();
                _ComunicacionTCP.Dispose();
            }
            _ComunicacionTCP = null;
        }

        public void SetClaveEncriptacion(string key)
        {
            // Before the TCP channel exists, the key is dropped, not stored.
            if (_ComunicacionTCP !=null) 
                _ComunicacionTCP.SetCryptoKey(key);
        }

        public EstadoConexion GetEstadoConexion()
        {
            return  _EstadoComunicacion.GetEstadoConsola();
        }
        public void SetEstadoConexion(EstadoConexion estado)
        {
            _EstadoComunicacion.SetEstadoConsola(estado);
        }

       

        /// <summary>
        /// Needs the TCP channel to exist, so IniciarComunicacionTCP must have run and
        /// FinalizarComunicacion must not have run since.
        /// </summary>
        public void EnviarMensaje(MensajeAEnviar mensajeEnviar)
        {
            _ComunicacionTCP.EnviarMensaje(mensajeEnviar);
        }
        #endregion
        private void _ServicioComunicacionTCP_OnMensajeRecibido(Dominio.Mensajes.MensajeRecibido mensaje)
        {
            try
            {
                mensaje.ProcesarMensaje(_Consola, _Repo);
            }
            catch (Exception ex) {
                _Repo.LogEventos.MensajeExcepcion(_Consola.DireccionIP, _Consola.DireccionMAC, "Excepción procesando el mensaje recibido", "0x002000", ex);
            }
           
        }

        /// <summary>
        /// Same teardown as FinalizarComunicacion: Disconnect first stops the receive thread, then
        /// Dispose releases the client.
        /// </summary>
        public void Dispose()
        {
            if (_ComunicacionTCP != null)
            {
                _ComunicacionTCP.Disconnect();
                _ComunicacionTCP.Dispose();
                
            }
           _ComunicacionTCP = null;
        }
    }

}
