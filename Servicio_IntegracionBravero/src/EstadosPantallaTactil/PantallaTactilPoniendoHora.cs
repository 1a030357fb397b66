/*
 * Once per activation, sends the device a time-setting request and then moves to the next state
 * whether or not the device accepted it. A rejected reply is only reported; it does not switch to
 * the error state.
 */
namespace Servicio_IntegracionBravero.EstadosPantallaTactil
{
    class PantallaTactilPoniendoHora : EstadoPantallaTactil
    {
        public PantallaTactilPoniendoHora(PantallaTactil dispositivo) : base(dispositivo)
        {
            // 24 * 60 * 60 = 86400 seconds, one day.
            NumSegundosActivacion = 24 * 60 * 60;
        }

        private bool EsRespuestaCorrecta(byte[] buffer)
        {
            if (buffer == null)
                return false;

            if (buffer.Length < 7)
                return false;

            // Needs at least seven bytes, with bytes 1 to 5 matching fixed values.
            return (buffer[1] == 0x36 && buffer[2] == 0x30 && buffer[3] == 0x41 && buffer[4] == 0x31 && buffer[5] == 0x31);

        }

        public override void OnMetodoPeriodico()
        {
            byte[] bufCambioHora = ConstructorMensajes.PonerDispositivoHoraExt();
            byte[] responseCambioHora = Dispositivo.EmitirPeticion(bufCambioHora);

            if (!EsRespuestaCorrecta(responseCambioHora))
            {
                Dispositivo.NotificarError("No se ha podido poner el dispositivo en hora");
            }

            Dispositivo.PasarSiguienteEstado();
        }
    }
}
