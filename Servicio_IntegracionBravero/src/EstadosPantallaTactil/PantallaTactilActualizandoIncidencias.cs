/*
 * Synchronises the device's incidence list with the database, handling one item per periodic tick.
 * A pending database entry is written to the device when the device has no entry with that
 * identifier or its text differs. Once no database entry is pending, unprocessed device entries
 * are deleted one per tick. When both lists are exhausted, processing is closed and the device
 * moves to its next state. Any unexpected reply reports an error and switches the device to its
 * error state. Activar starts processing on the device, and the state asks to be reactivated 600
 * seconds after deactivation.
 */
using PAComun;

namespace Servicio_IntegracionBravero.EstadosPantallaTactil
{
    class PantallaTactilActualizandoIncidencias : EstadoPantallaTactil
    {
        /// <summary>
        /// Accepts an insert reply only if it has at least 7 bytes and bytes 1 to 5 are the ASCII
        /// characters '6','4','4','1','1'; bytes 0 and 6 are not examined.
        /// </summary>
        private bool EsRespuestaCorrectaInsertar(byte[] buffer)
        {
            if (buffer == null)
            {
                return false;
            }
            if(buffer.Length<7)
            {
                return false;
            }
            return buffer[1] == (byte)'6' && buffer[2] == (byte)'4' && buffer[3] == (byte)'4' && buffer[4] == (byte)'1' && buffer[5] == (byte)'1';
        }
        /// <summary>
        /// Same shape as the insert check, but bytes 1 to 5 must read '6','4','2','1','1'.
        /// </summary>
        private bool EsRespuestaCorrectaEliminar(byte[] buffer)
        {
            if (buffer == null)
            {
                return false;
            }
            if (buffer.Length < 7)
            {
                return false;
            }
            return buffer[1] == (byte)'6' && buffer[2] == (byte)'4' && buffer[3] == (byte)'2' && buffer[4] == (byte)'1' && buffer[5] == (byte)'1';
        }

        public PantallaTactilActualizandoIncidencias(PantallaTactil dispositivo) : base(dispositivo)
        {
            // Together with FechaNextActivacion, this makes the state due again 600 seconds after
            // Desactivar.
            NumSegundosActivacion = 600;
        }
        public override void Activar()
        {
            base.Activar();
            Dispositivo.IniciarProcesamientoIncidencias();
        }

        public override void OnMetodoPeriodico()
        {
            kIncidencia incidenciaBBDD = Dispositivo.GetNextIncidenciaSinProcesarBD();
            if (incidenciaBBDD!=null)
            {
                // Marked before any request is sent, so it stays marked even when the device reply
                // below is rejected.
                incidenciaBBDD.Procesado = true;
                kIncidencia incidenciaHW = Dispositivo.GetIncidenciaHW(incidenciaBBDD.Identificador);
                if (incidenciaHW == null)
                {
                    // The device has no entry with this identifier, so the incidence is inserted;
                    // the 60 and ActivarSalida are passed to the message builder unchanged.
                    byte[] bufferPeticion = ConstructorMensajes.SetIncidencia(incidenciaBBDD.Identificador, incidenciaBBDD.Texto, 60, incidenciaBBDD.ActivarSalida);
                    byte[] bufferRespuesta = Dispositivo.EmitirPeticion(bufferPeticion);
                    if (!EsRespuestaCorrectaInsertar(bufferRespuesta))
                    {
                        Dispositivo.NotificarError("Se ha recibido una respuesta no esperada del dispositivo insertando incidencias");
                        Dispositivo.PasarEstadoError();
                        return;
                    }
                }
                else
                {
                    // An entry with the same identifier and the same text needs no request.
                    if (incidenciaHW.Texto != incidenciaBBDD.Texto)
                    {
                        byte[] bufferPeticion = ConstructorMensajes.SetIncidencia(incidenciaBBDD.Identificador, incidenciaBBDD.Texto, 60, incidenciaBBDD.ActivarSalida);
                        byte[] bufferRespuesta = Dispositivo.EmitirPeticion(bufferPeticion);
                        if (!EsRespuestaCorrectaInsertar(bufferRespuesta))
                        {
                            Dispositivo.NotificarError("Se ha recibido una respuesta no esperada del dispositivo insertando incidencias");
                            Dispositivo.PasarEstadoError();
                            return;
                        }
                    }
                    // Reached only if no rewrite was needed or the rewrite succeeded; a rejected
                    // reply returns before this line.
                    incidenciaHW.Procesado = true;
                }
                // Returns after one database item, so each tick sends at most one request.
                return;
            }
            // Reached only when the database has no pending item.
            kIncidencia incidenciaHWEliminar = Dispositivo.GetNextIncidenciaSinProcesarHW();
            if (incidenciaHWEliminar != null)
            {
                incidenciaHWEliminar.Procesado = true;
                byte[] bufferPeticion = ConstructorMensajes.EliminarIncidencia(incidenciaHWEliminar.Identificador);
                byte[] bufferRespuesta = Dispositivo.EmitirPeticion(bufferPeticion);
                if (!EsRespuestaCorrectaEliminar(bufferRespuesta))
                {
                    Dispositivo.NotificarError("Se ha recibido una respuesta no esperada del dispositivo eliminando incidencias");
                    Dispositivo.PasarEstadoError();
                    return;
                }
                return;
            }
            // Nothing is left in either list, so processing is closed before the state change.
            Dispositivo.FinalizarProcesamientoIncidencias();
            Dispositivo.PasarSiguienteEstado();
        }
    }
}
