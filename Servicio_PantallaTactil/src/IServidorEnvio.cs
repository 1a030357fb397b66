namespace Servicio_PantallaTactil
{
    /// <summary>Outbound channel to the touch screens (through the gateway), plus the hook for reporting a terminal that has failed.</summary>
    internal interface IServidorEnvio
    {
        void EnviarMensaje(MensajesPantallaTactil mensaje);

        bool HayClienteConectado();

        void ErrorTerminal(Servicio_PantallaTactil.NX0419 terminal);
    }
}
