/*
 * Finds devices by an SDK broadcast and sends network settings to each listed device that is
 * pending configuration and answered the broadcast. ConfigurarDispositivos is the entry point.
 * BroadCastDispositivos creates the SDK instance that ConfigurarParametrosRed later uses, so it
 * must run first. Errors are reported through Notificador instead of being thrown.
 */
using System;
using System.Collections.Generic;
using Servicio_IntegracionBravero.Dispositivos.XPass2.SDK;

namespace Servicio_IntegracionBravero.Dispositivos.XPass2
{
    public class ServidorUDPBasico
    {
        private SupremaSDK _SupremaSDK;
        public NotificadorUI Notificador { get; set; }

        /// <summary>
        /// Drops the message when no Notificador is set. Reports use device id 0 and a fixed label
        /// where an IP would go.
        /// </summary>
        public void Notificar(string texto)
        {
            if (Notificador == null)
            {
                return;
            }

            Notificador.Enviar(0, "Servidor UDP", texto);
        }

        private Dictionary<uint, string> BroadCastDispositivos()
        {
            try
            {
                // Each broadcast replaces the shared instance that ConfigurarParametrosRed calls.
                _SupremaSDK = new SupremaSDK(false);

                Dictionary<uint, string> encontrados;
                if (_SupremaSDK.SearchDevicesBroadcast(out encontrados))
                {
                    return encontrados;
                }
            }
            catch (Exception ex)
            {
                Notificar(ex.Message);
            }

            // Null covers both an exception and a search that returned false.
            return null;
        }

        private bool ConfigurarParametrosRed(Dispositivo dispositivo)
        {
            try
            {
                NetworkParams networkParams = new NetworkParams()
                {
                    DireccionIP = dispositivo.DireccionIP,
                    MascaraRed = dispositivo.MascaraRed,
                    Gateway = dispositivo.Gateway,
                    Puerto = dispositivo.PuertoTCP,
                };

                // Identificador is cast to uint to match the broadcast keys. DHCP is never
                // assigned, so its clearing setter does not run.
                _SupremaSDK.SetIPConfig((uint)dispositivo.Identificador, networkParams);
                return true;
            }
            catch (Exception ex)
            {
                Notificar(ex.Message);
                return false;
            }
        }

        private bool IteracionDispositivos(List<Dispositivo> dispositivos, Dictionary<uint, string> encontrados)
        {
            bool resultado = true;
            foreach (Dispositivo dispositivo in dispositivos)
            {
                // Devices that are not pending, or did not answer the broadcast, are skipped and
                // do not affect the result.
                if (dispositivo.PendienteConfigurar && encontrados.ContainsKey((uint)dispositivo.Identificador))
                {
                    // The loop keeps going after a failure, so one bad device does not stop the
                    // rest.
                    if (ConfigurarParametrosRed(dispositivo) == false)
                    {
                        resultado = false;
                    }
                }
            }

            return resultado;
        }

        public bool ConfigurarDispositivos(List<Dispositivo> dispositivos)
        {
            bool resultado = true;

            Dictionary<uint, string> encontrados = BroadCastDispositivos();
            // When no device answers, nothing is configured and false is returned.
            if (encontrados == null || encontrados.Count == 0)
            {
                Notificar("No se encontraron dispositivos");
                return false;
            }

            resultado = IteracionDispositivos(dispositivos, encontrados);
            Notificar(resultado ? "Todos los dispositivos pendientes se han configurado correctamente" : "Alguno de los dispositivos no se han configurado correctamente");
            return resultado;
        }
    }

}
