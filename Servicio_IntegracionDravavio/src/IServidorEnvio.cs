/*
 * Contract for sending terminal messages, checking for a connected client and reporting terminal
 * errors.
 */
namespace Servicio_IntegracionDravavio
{
    internal interface IServidorEnvio
    {
        void EnviarMensaje(Mensajes.MensajeTerminalMEDIP mensaje);

        bool HayClienteConectado();

        void ErrorTerminal(Servicio_IntegracionDravavio.Terminal_MEDIP terminal);
    }
}
