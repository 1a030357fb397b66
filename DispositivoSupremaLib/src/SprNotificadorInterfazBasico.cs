namespace DispositivoSupremaLib
{
    /// <summary>
    /// Interface para enviar notificaciones a las suscripciones.
    /// </summary>
    public class SprNotificadorInterfazBasico
    {

        /// <summary>
        /// Envia un texto a la suscripción
        /// </summary>
        public virtual void Enviar(int idTerminal, string direccionIP, string texto)
        {
        }

        /// <summary>
        /// Both methods are empty here, so this base class silently discards every message unless a
        /// subclass overrides them.
        /// </summary>
        public virtual void EnviarEstado(int idTerminal, string direccionIP, string estado)
        {
        }
    }
}
