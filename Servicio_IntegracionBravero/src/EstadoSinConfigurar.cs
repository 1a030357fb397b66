/*
 * Drives a device through its configuration phase as one state of the device's state machine.
 * Activar opens a text script of alternating request and expected-reply lines, from
 * Configuracion.txt or, failing that, from an embedded resource, and loads the first pair. Each
 * OnMetodoPeriodico call sends the current request and moves to the next pair only on a matching
 * reply, retrying otherwise. An empty or missing request marks the device configured and asks it
 * to change state. Desactivar then closes the script, sends the commands for the device's
 * operating mode, sets the device clock and saves the configured flag when set.
 */
using System;
using System.Text;
using Servicio_IntegracionBravero.Properties;
using System.IO;

namespace Servicio_IntegracionBravero
{
    class EstadoSinConfigurar : EstadoDispositivo
    {
        /// <summary>
        /// Number of consecutive failed or unexpected replies allowed for one request before the
        /// error state is requested.
        /// </summary>
        private int _MaxNumReintentos = 10;
        /// <summary>
        /// Current request line of the script and the reply text it must produce; both are replaced
        /// together each time a pair is accepted.
        /// </summary>
        private string _NextSolicitud;
        private string _NextRespuesta;
        /// <summary>
        /// Failures counted for the current request only; reset to 0 whenever a new pair is loaded.
        /// </summary>
        private int _NumReintentos;

        private int _TiempoEsperaRespuesta = 3000;
        StreamReader _FichConfig;
        bool _ConfigCorrecta = false;
        /// <summary>
        /// Compares the content extracted by ConstructorMensajes.GetContenido with the expected
        /// text using exact string equality, so any difference in case or spacing counts as a
        /// mismatch.
        /// </summary>
        private bool EsRespuestaEsperada(byte[] respuesta, string respuestaEsperada)
        {
            string _respuesta = ConstructorMensajes.GetContenido(respuesta);
            if (respuestaEsperada == _respuesta)
                return true;
            else
                return false;
        }
        public EstadoSinConfigurar(kDispositivo dispositivo)
        {
            Dispositivo = dispositivo;

        }
        public override void Activar()
        {
            try
            {
                // A relative path, so it is resolved against the process's current working
                // directory.
                _FichConfig = new StreamReader("Configuracion.txt");
            }
            catch (Exception ex)
            {
                Dispositivo.NotificarError(ex.Message);
                Dispositivo.NotificarError("No se ha encontrado el fichero de configuración");
                Dispositivo.NotificarError("Se va a usar la opción por defecto");
                // Fallback script: the embedded resource string is turned into ASCII bytes and
                // read through a MemoryStream, so the rest of the class reads it the same way as
                // the file.
                _FichConfig = new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(Resources.Configuracion)));
            }
            //Leo el fichero de configuración
            _NextSolicitud = _FichConfig.ReadLine();
            // The script is consumed in pairs, one line for the request and the next for its
            // expected reply. If the script has no lines, both become null and the next periodic
            // call treats configuration as finished.
            _NextRespuesta = _FichConfig.ReadLine();
            _NumReintentos = 0;

        }

        /// <summary>
        /// Called repeatedly while the device is in this state; each call performs at most one
        /// request and reply exchange.
        /// </summary>
        public override void OnMetodoPeriodico()
        {
            byte[] _respuesta = null;
            // End of script: ReadLine returns null past the last line, and a blank line also stops
            // processing, so any lines after a blank one are never sent.
            if (_NextSolicitud == null || _NextSolicitud == "")
            {
                Dispositivo.NotificarEvento("El dispositivo se ha configurado correctamente");
                Dispositivo.Configurado = true;
                Dispositivo.CambiarEstado();
                return;
            }
            try
            {
                // A thrown exception ends configuration at once with the error state, without
                // using the retry count.
                _respuesta = Dispositivo.EmitirPeticion(_NextSolicitud);
            }
            catch (System.Exception ex)
            {
                Dispositivo.NotificarError("Error configurando el dispositivo");
                Dispositivo.NotificarError(ex.Message);
                //notificar de un estado no configurado correctamente
                Dispositivo.CambiarEstadoError(true);
                return;
            }

            // A null reply counts as a failed attempt, the same as a reply that does not match.
            if (_respuesta != null && EsRespuestaEsperada(_respuesta, _NextRespuesta))
            {
                //Si la respuesta es la esperada obtengo la siguiete solicitud del fichero
                _NextSolicitud = _FichConfig.ReadLine();
                _NextRespuesta = _FichConfig.ReadLine();
                _NumReintentos = 0;

            }
            else
            {
                // Example: with the limit of 10, nine mismatches leave the count at 9 and the same
                // request is resent on the next call; the tenth makes 10 <= 10 true and the error
                // state is requested.
                _NumReintentos++;
                if (_MaxNumReintentos <= _NumReintentos)
                {
                    Dispositivo.NotificarError("Se ha recibido una respuesta no esperada configurando el dispositivo");
                    Dispositivo.CambiarEstadoError(true);
                }
            }
        }

        /// <summary>
        /// Runs the mode-specific setup once configuration ends; the reader is released first
        /// because no more script lines are needed.
        /// </summary>
        public override void Desactivar()
        {
            if (_FichConfig != null)
            {
                _FichConfig.Close();
                _FichConfig.Dispose();
            }

            // Each mode sends its access and presence switches and, where a relay is used, the
            // relay opening time, checking every reply against the same expected code.
            if (Dispositivo.ModoFuncionamiento == DispositivoModoFuncionamiento.SoloAccesos)
            {
                Dispositivo.NotificarEvento("Configurado el terminal como solo de accesos");
                //Configuro dispositivo como solo accesos
                byte[] pet = ConstructorMensajes.ConfigDispositivoAccesos(true);
                byte[] variableNoUsada = Dispositivo.EmitirPeticion(pet);
                // In this mode the later steps are nested, so a wrong reply to the first command
                // skips them without reporting an error.
                if (this.EsRespuestaEsperada(variableNoUsada, "41111"))
                {
                    //Configuro a no presencia
                    pet = ConstructorMensajes.ConfigDispositivoPresencia(false);
                    variableNoUsada = Dispositivo.EmitirPeticion(pet);
                    if (!this.EsRespuestaEsperada(variableNoUsada, "41111"))
                    {
                        Dispositivo.NotificarError("Se ha recibido una respuesta no esperada configurando el dispositivo");
                        Dispositivo.CambiarEstadoError(true);
                    }
                    else //Configuro tiempo de apertura
                    {
                        // The relay opening time comes from the device's NumSegundosAperturaRele
                        // setting.
                        pet = ConstructorMensajes.SetTiempoAperturaRele(Dispositivo.NumSegundosAperturaRele);
                        variableNoUsada = Dispositivo.EmitirPeticion(pet);
                        if (!this.EsRespuestaEsperada(variableNoUsada, "41111"))
                        {
                            Dispositivo.NotificarError("Se ha recibido una respuesta no esperada configurando el dispositivo");
                            Dispositivo.CambiarEstadoError(true);
                        }
                    }

                }
            }
            else if (Dispositivo.ModoFuncionamiento == DispositivoModoFuncionamiento.SoloPresencia)
            {
                Dispositivo.NotificarEvento("Configurado el terminal como solo presencia");
                //Configuro a presencia
                byte[] pet = ConstructorMensajes.ConfigDispositivoPresencia(true);
                byte[] variableNoUsada = Dispositivo.EmitirPeticion(pet);
                //Compruebo la respuesta obtenida
                if (this.EsRespuestaEsperada(variableNoUsada, "41111"))
                {
                    //Configuro a no accesos
                    pet = ConstructorMensajes.ConfigDispositivoAccesos(false);
                    variableNoUsada = Dispositivo.EmitirPeticion(pet);
                    //Compruebo la respuesta obtenida
                    if (!this.EsRespuestaEsperada(variableNoUsada, "41111"))
                    {
                        Dispositivo.NotificarError("Se ha recibido una respuesta no esperada configurando el dispositivo");
                        Dispositivo.CambiarEstadoError(true);
                    }
                }
            }
            else if (Dispositivo.ModoFuncionamiento == DispositivoModoFuncionamiento.PresenciaYAccesos)
            {
                // Here, unlike the access-only mode, every step is sent even when an earlier reply
                // did not match, so several errors can be reported in one pass.
                Dispositivo.NotificarEvento("se va a configurar el dispositivo como accesos Y presencia");
                //Configuro a accesos
                byte[] pet = ConstructorMensajes.ConfigDispositivoAccesos(true);
                byte[] variableNoUsada = Dispositivo.EmitirPeticion(pet);
                if (!this.EsRespuestaEsperada(variableNoUsada, "41111"))
                {
                    Dispositivo.NotificarError("Se ha recibido una respuesta no esperada configurando el dispositivo como accesos");
                    Dispositivo.CambiarEstadoError(true);
                }
                Dispositivo.NotificarEvento("Configurado como accesos");
                //Configuro a presencia
                pet = ConstructorMensajes.ConfigDispositivoPresencia(true);
                variableNoUsada = Dispositivo.EmitirPeticion(pet);
                //Compruebo la respuesta obtenida
                if (!this.EsRespuestaEsperada(variableNoUsada, "41111"))
                {
                    Dispositivo.NotificarError("Se ha recibido una respuesta no esperada configurando el dispositivo como presencia");
                    Dispositivo.CambiarEstadoError(true);
                }
                pet = ConstructorMensajes.SetTiempoAperturaRele(Dispositivo.NumSegundosAperturaRele);
                variableNoUsada = Dispositivo.EmitirPeticion(pet);
                if (!this.EsRespuestaEsperada(variableNoUsada, "41111"))
                {
                    Dispositivo.NotificarError("Se ha recibido una respuesta no esperada configurando el tiempo de apertura del rele del dispositivo");
                    Dispositivo.CambiarEstadoError(true);
                }
            }
            else if (Dispositivo.ModoFuncionamiento == DispositivoModoFuncionamiento.PresenciaOAccesos)
            {
                Dispositivo.NotificarEvento("se va a configurar el dispositivo como accesos O presencia");
                //Configuro a accesos
                byte[] pet = ConstructorMensajes.ConfigDispositivoAccesos(false);
                byte[] variableNoUsada = Dispositivo.EmitirPeticion(pet);
                //Compruebo la respuesta obtenida
                if (!this.EsRespuestaEsperada(variableNoUsada, "41111"))
                {
                    Dispositivo.NotificarError("Se ha recibido una respuesta no esperada configurando el dispositivo como accesos");
                    Dispositivo.CambiarEstadoError(true);
                }
                Dispositivo.NotificarEvento("Configurado como accesos");
                //Configuro a presencia
                pet = ConstructorMensajes.ConfigDispositivoPresencia(false);
                //Envío la config al dispositivo
                variableNoUsada = Dispositivo.EmitirPeticion(pet);
                //Compruebo la respuesta obtenida
                if (!this.EsRespuestaEsperada(variableNoUsada, "41111"))
                {
                    Dispositivo.NotificarError("Se ha recibido una respuesta no esperada configurando el dispositivo como presencia");
                    Dispositivo.CambiarEstadoError(true);
                }

                pet = ConstructorMensajes.SetTiempoAperturaRele(Dispositivo.NumSegundosAperturaRele);
                variableNoUsada = Dispositivo.EmitirPeticion(pet);
                if (!this.EsRespuestaEsperada(variableNoUsada, "41111"))
                {
                    Dispositivo.NotificarError("Se ha recibido una respuesta no esperada configurando el tiempo de apertura del rele del dispositivo");
                    Dispositivo.CambiarEstadoError(true);
                }
            }

            //Pongo el dispositivo en hora
            byte[] petHora = ConstructorMensajes.PonerDispositivoHora();
            // The clock is set in every mode, including one that matches none of the branches
            // above, and its reply is checked against a different expected code; a failure here is
            // only reported, not turned into the error state.
            byte[] respHora = Dispositivo.EmitirPeticion(petHora);
            //Compruebo la respuesta obtenida
            if (!this.EsRespuestaEsperada(respHora, "60411"))
            {
                Dispositivo.NotificarError("No se ha podido poner en hora el dispositivo");
            }
            else
            {
                Dispositivo.NotificarEvento("El dispositivo se ha puesto en hora correctamente");
            }
            // The flag is saved only when set; OnMetodoPeriodico sets it when the script runs out.
            if (Dispositivo.Configurado)
            {
                Dispositivo.GuardarConfiguradoBD();
            }
        }
    }
}
