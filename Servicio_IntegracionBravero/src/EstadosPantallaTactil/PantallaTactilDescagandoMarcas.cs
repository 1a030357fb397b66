/*
 * A touch-screen state that pulls marcas off the device one per periodic tick. Activar opens a
 * download on the device and Desactivar closes it. Each tick requests a marca; if the reply still
 * carries data, the marca is saved through the device and a delete request follows. A reply with
 * no data moves to the next state. A rejected reply or a failed save reports an error and switches
 * to the error state.
 */
namespace Servicio_IntegracionBravero.EstadosPantallaTactil
{
    class PantallaTactilDescagandoMarcas : EstadoPantallaTactil
    {
        /// <summary>
        /// A reply is accepted only if it is non-null, has at least five bytes, and bytes 1 to 3
        /// are either 0x36 0x38 0x37 or 0x36 0x38 0x32. Byte 0 is not checked.
        /// </summary>
        private bool EsRespuestaCorrecta(byte[] buffer)
        {
            if (buffer == null)
                return false;

            if (buffer.Length < 5)
                return false;

            return ((buffer[1] == 0x36 && buffer[2] == 0x38 && buffer[3] == 0x37) || (buffer[1] == 0x36 && buffer[2] == 0x38 && buffer[3] == 0x32));
        }
        /// <summary>
        /// Scans from index 4 up to, but not including, the last byte. A 5-byte reply gives an
        /// empty scan and so returns false. A 6-byte reply is judged on index 4 alone. It is only
        /// called after EsRespuestaCorrecta, so the buffer is non-null.
        /// </summary>
        private bool HayMasMarcas(byte[] buffer)
        {
            for (int i = 4; i < buffer.Length - 1; i++)
            {
                if (buffer[i] != 0x30)
                    return true;
            }

            return false;
        }

        public PantallaTactilDescagandoMarcas(PantallaTactil dispositivo) : base(dispositivo)
        {
            NumSegundosActivacion = 10;
        }

        public override void Activar()
        {
            base.Activar();

            // base.Activar runs before the download is opened, and Desactivar likewise runs the
            // base step before closing it.
            Dispositivo.IniciarDescarga();
        }
        public override void Desactivar()
        {
            base.Desactivar();

            Dispositivo.FinalizarDescarga();
        }

        public override void OnMetodoPeriodico()
        {
            byte[] buf = ConstructorMensajes.GetMarca();
            byte[] response = Dispositivo.EmitirPeticion(buf);

            if (EsRespuestaCorrecta(response))
            {
                if (HayMasMarcas(response))
                {
                    // The delete request is sent only after GuardarMarca succeeds, so a failed
                    // save never triggers a delete.
                    if (!Dispositivo.GuardarMarca(response))
                    {
                        Dispositivo.NotificarError("No se ha podido guardar una descarga");
                        Dispositivo.PasarEstadoError();
                        return;
                    }
                    else
                    {
                        buf = ConstructorMensajes.EliminarMarca();
                        response = Dispositivo.EmitirPeticion(buf);

                        // The reply to the delete is checked with the same two accepted codes as
                        // the fetch reply.
                        if (!EsRespuestaCorrecta(response))
                        {
                            Dispositivo.NotificarError("Se ha recibido una respuesta no esperada del dispositivo descargando marcas");
                            Dispositivo.PasarEstadoError();
                            return;
                        }

                    }

                }
                else
                {
                    Dispositivo.PasarSiguienteEstado();
                    return;
                }
            }
            else
            {
                Dispositivo.NotificarError("Se ha recibido una respuesta no esperada del dispositivo descargando marcas");
                Dispositivo.PasarEstadoError();
            }
        }
    }
}
