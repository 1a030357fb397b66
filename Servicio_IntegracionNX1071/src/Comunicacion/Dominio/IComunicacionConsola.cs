using Servicio_IntegracionNX1071.Comunicacion.Dominio.Enum;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;

namespace Servicio_IntegracionNX1071.Comunicacion.Dominio
{
    public interface IComunicacionConsola
    {
        /// <summary>
        /// Iniciar el protocolo de comunicacion actual. Hay que parametrizarlo con anticipación
        /// </summary>
        void IniciarComunicacion();

        /// <summary>
        /// Finalizar la comunicación actual
        /// </summary>
        void FinalizarComunicacion();

        /// <summary>
        /// Called when the UDP identification step finishes.
        /// </summary>
        void IdentificacionUDPFinalizada();

        /// <summary>
        /// Clave para la encriptación
        /// </summary>
        /// <param name="key"></param>
        void SetClaveEncriptacion(string key);

        EstadoConexion GetEstadoConexion();
        void SetEstadoConexion(EstadoConexion estado);

        /// <summary>
        /// Sends a message to the console on the current connection.
        /// </summary>
        void EnviarMensaje(MensajeAEnviar mensajeEnviar);
    }
}
