namespace Protocolo
{
    /// <summary>
    /// What a line gives the terminal protocol: the means to transmit (FSK, DTMF, silence, or a frame over IP)
    /// and the callbacks for the requests and replies that the protocol decodes.
    /// </summary>
    public interface IFSK
    {
        void TransmitirFSK(byte[] datos);

        void TransmitirDTMF(char tono, int duracion);

        void TransmitirSilencio(int duracion);

        void ActivarFSK(bool activar);

        void OnTxFinalizada();

        void OnErrorEnvio();

        Respuesta OnComandoRecibido(Peticion peticion);

        void OnRespuestaRecibida(Respuesta respuesta);
    }
}
