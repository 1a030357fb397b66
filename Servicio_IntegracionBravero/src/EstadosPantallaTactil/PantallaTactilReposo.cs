/*
 * Runs the same incidencia reading as the reading state. Activar sends the initialising request,
 * and each tick fetches one incidencia and stores its content. An empty reply moves to the next
 * state, and a rejected reply reports an error and switches to the error state.
 */
namespace Servicio_IntegracionBravero.EstadosPantallaTactil
{
    class PantallaTactilReposo : EstadoPantallaTactil
    {
        private bool EsRespuestaCorrecta(byte[] buffer)
        {
            if (buffer == null)
                return false;

            if (buffer.Length < 5)
                return false;
            return ((buffer[1] == 0x36 && buffer[2] == 0x34 && buffer[3] == 0x36) || (buffer[1] == 0x36 && buffer[2] == 0x34 && buffer[3] == 0x38));

        }
        /// <summary>
        /// More than 7 bytes means an incidencia is present. Otherwise the reading ends only if
        /// bytes 1 to 5 equal 0x36 0x34 0x38 0x30 0x30.
        /// </summary>
        private bool HayMasIncidencias(byte[] buffer)
        {
            if (buffer.Length > 7)
                return true;

            return (!(buffer[1] == 0x36 && buffer[2] == 0x34 && buffer[3] == 0x38 && buffer[4] == 0x30 && buffer[5] == 0x30));
        }

        public PantallaTactilReposo(PantallaTactil dispositivo) : base(dispositivo)
        {
        }

        public override void Activar()
        {
            base.Activar();
            byte[] buf = ConstructorMensajes.InitLecturaIncidencias();
            byte[] response = Dispositivo.EmitirPeticion(buf);

            // A rejected initialising reply is reported, and the state switches to error before
            // any tick fetches an incidencia.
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
                    // Substring(3) strips the first three characters of the content, so the
                    // content must be at least three characters long.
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
