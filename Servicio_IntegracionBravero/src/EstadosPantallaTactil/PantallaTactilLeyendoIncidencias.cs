/*
 * Reads the terminal's hardware incidencias one per tick. Activar sends an initialising request,
 * and each tick then fetches the next incidencia and stores its content on the device. When the
 * reply shows no incidencia is left, it moves to the next state. Any rejected reply reports an
 * error and switches to the error state.
 */
namespace Servicio_IntegracionBravero.EstadosPantallaTactil
{
    class PantallaTactilLeyendoIncidencias : EstadoPantallaTactil
    {
        private bool EsRespuestaCorrecta(byte[] buffer)
        {
            if (buffer == null)
                return false;

            if (buffer.Length < 5)
                return false;
            // Accepts non-null replies of at least five bytes whose bytes 1 to 3 are 0x36 0x34
            // 0x36 or 0x36 0x34 0x38.
            return ((buffer[1] == 0x36 && buffer[2] == 0x34 && buffer[3] == 0x36) || (buffer[1] == 0x36 && buffer[2] == 0x34 && buffer[3] == 0x38));
            
        }
        /// <summary>
        /// Any reply longer than 7 bytes counts as an incidencia. A shorter reply means the end
        /// only when bytes 1 to 5 are 0x36 0x34 0x38 0x30 0x30. For example, a 7-byte reply with
        /// exactly those bytes ends the reading.
        /// </summary>
        private bool HayMasIncidencias(byte[] buffer)
        {
            if (buffer.Length>7)
                return true;
           
            return (!(buffer[1] == 0x36 && buffer[2] == 0x34 && buffer[3] == 0x38 &&buffer[4] == 0x30 && buffer[5] == 0x30));
        }

        public PantallaTactilLeyendoIncidencias(PantallaTactil dispositivo) : base(dispositivo)
        {
        }

        public override void Activar()
        {
            base.Activar();

            byte[] buf = ConstructorMensajes.InitLecturaIncidencias();
            byte[] response = Dispositivo.EmitirPeticion(buf);

            if (!EsRespuestaCorrecta(response))
            {
                Dispositivo.NotificarError("Se ha recibido una respuesta no esperada leyendo las incidencias del terminal");
                Dispositivo.PasarEstadoError();
            }

        }

        public override void OnMetodoPeriodico()
        {   
            byte[] buf = ConstructorMensajes.GetNextIncidencia();
            byte[] response = Dispositivo.EmitirPeticion(buf);
            if (EsRespuestaCorrecta(response))
            {
                if (HayMasIncidencias(response))
                {
                    string contenido = ConstructorMensajes.GetContenido(response);
                    // The first three characters of the extracted content are dropped before it is
                    // stored.
                    Dispositivo.SetIncidenciaHW(contenido.Substring(3));
                }
                else
                {
                    Dispositivo.PasarSiguienteEstado();
                    return;
                }
            }
            else
            {
                Dispositivo.NotificarError("Se ha recibido una respuesta no esperada leyendo las incidencias del terminal");
                Dispositivo.PasarEstadoError();
            }
        }

    }
}
