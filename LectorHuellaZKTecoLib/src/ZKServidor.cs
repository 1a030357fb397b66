/*
 * Holds the registered devices keyed by identifier. On each periodic call it drives only the
 * device at the current index, which stays put while that device is connected and active.
 * Otherwise the index moves forward to the next connected device, which is activated.
 * Registration, connection and the periodic call share one lock.
 */
using System.Collections.Generic;
using System.Linq;

namespace LectorHuellaZKTecoLib
{

    public class ZKServidor
    {
        /// <summary>
        /// Serialises OnMetodoPeriodico, AddDispositivo and both ConectarDispositivo overloads over
        /// the dictionary and the index.
        /// </summary>
        private readonly object _Lock;

        private readonly Dictionary<int, ZKDispositivo> _Dispositivos;

        public ZKNotificadorInterfazBasico NotificadorInterfaz { get; set; }

        /// <summary>
        /// Stays below the device count at the time it was last advanced, and it is still taken
        /// modulo the current count before use.
        /// </summary>
        private int _IndiceActivo;

        public ZKServidor()
        {
            _Lock = new object();
            _Dispositivos = new Dictionary<int, ZKDispositivo>();
            _IndiceActivo = 0;
        }

        public void Iniciar()
        {
        }

        public void OnMetodoPeriodico()
        {
            lock (_Lock) {
                // With no devices there is nothing to drive, and returning here also avoids a
                // modulo by zero.
                if (_Dispositivos.Count == 0)
                    return;

                // Positions follow the order in which Values enumerates. With three devices and
                // _IndiceActivo 4, lindice is 4 % 3 = 1, the second device.
                int lindice = _IndiceActivo % _Dispositivos.Count;
                var dispositivo = _Dispositivos.Values.ToList()[lindice];
                // The loop tries each following position once, wrapping around, and activates the
                // first connected device. With three devices, index 0 disconnected, 1 disconnected
                // and 2 connected, the index goes 1 then 2 and device 2 is activated. If none is
                // connected, Count steps bring the index back to its start.
                if (!dispositivo.EstaConectado()) {
                    NotificadorInterfaz.Escribir(dispositivo.IdentificadorDispositivo, dispositivo.DireccionMAC, dispositivo.DireccionIP, string.Format("El dispositivo con identificador {0} esta desconectado. Se busca otro para activar", dispositivo.IdentificadorDispositivo));
                    for (int i = 0; i < _Dispositivos.Count; i++) {
                        _IndiceActivo = (_IndiceActivo + 1) % _Dispositivos.Count;
                        if (_Dispositivos.Values.ToList()[_IndiceActivo].EstaConectado()) {
                            // The message is written under the skipped device's identifiers and
                            // names the device being activated.
                            NotificadorInterfaz.Escribir(dispositivo.IdentificadorDispositivo, dispositivo.DireccionMAC, dispositivo.DireccionIP, string.Format("Se va a activar el dispositivo con identificador {0} ", _Dispositivos.Values.ToList()[_IndiceActivo].IdentificadorDispositivo));

                            _Dispositivos.Values.ToList()[_IndiceActivo].Activar();
                            // The tick ends after activation. The chosen device gets its own
                            // OnMetodoPeriodico only on a later call, and only if it is then
                            // connected and active.
                            return;
                        }
                    }
                    return;
                }

                // A connected but inactive device is handled the same way. Because the search
                // makes Count steps, the last step lands back on this device; with devices 1 and 2
                // disconnected, device 0 itself is the one activated.
                if (!dispositivo.EstaActivo()) {
                    NotificadorInterfaz.Escribir(dispositivo.IdentificadorDispositivo, dispositivo.DireccionMAC, dispositivo.DireccionIP, string.Format("El dispositivo con identificador {0} no esta activo. Se busca otro para activar", dispositivo.IdentificadorDispositivo));
                    for (int i = 0; i < _Dispositivos.Count; i++) {
                        _IndiceActivo = (_IndiceActivo + 1) % _Dispositivos.Count;
                        if (_Dispositivos.Values.ToList()[_IndiceActivo].EstaConectado()) {
                            NotificadorInterfaz.Escribir(dispositivo.IdentificadorDispositivo, dispositivo.DireccionMAC, dispositivo.DireccionIP, string.Format("Se va a activar el dispositivo con identificador {0} ", _Dispositivos.Values.ToList()[_IndiceActivo].IdentificadorDispositivo));
                            _Dispositivos.Values.ToList()[_IndiceActivo].Activar();
                            return;
                        }
                    }
                    return;
                }

                // The only path that ticks a device. Every other branch above returns first.
                dispositivo.OnMetodoPeriodico();
            }
        }

        public void AddDispositivo(ZKDispositivo dispositivo)
        {
            lock (_Lock) {
                if ((dispositivo.IdentificadorDispositivo == 0)) {
                    // An identifier of 0 gets the largest registered key plus one. Keys {1, 4}
                    // give 5, and an empty server gives 1.
                    dispositivo.IdentificadorDispositivo = _Dispositivos.Keys.DefaultIfEmpty(0).Max() + 1;
                }

                // A device already under this identifier is disconnected before the new one
                // replaces it.
                if (_Dispositivos.ContainsKey(dispositivo.IdentificadorDispositivo)) {
                    _Dispositivos[dispositivo.IdentificadorDispositivo].Desconectar();
                }

                // Every added device starts in EstadoSinConectar, whatever state it held before,
                // and is then flagged as registered.
                dispositivo.EstadoDispositivo = new EstadosDispositivo.EstadoSinConectar(dispositivo);
                _Dispositivos[dispositivo.IdentificadorDispositivo] = dispositivo;
                dispositivo.Registrado = true;
            }
        }

        public bool ConectarDispositivo(int identificador)
        {
            lock (_Lock) {
                // The dictionary indexer throws KeyNotFoundException for an unregistered
                // identifier.
                return _Dispositivos[identificador].Conectar();
            }
        }

        public bool ConectarDispositivo(ZKDispositivo dispositivo)
        {
            lock (_Lock) {
                // Looks the device up by identifier, so the registered instance is connected. That
                // can be a different object than the argument if another device was added under
                // the same identifier.
                return _Dispositivos[dispositivo.IdentificadorDispositivo].Conectar();
            }
        }

        public void DesconectarDispositivos()
        {
            // Disconnects each registered device in turn, and every device stays in the
            // dictionary.
            foreach (ZKDispositivo dispositivo in _Dispositivos.Values) {
                dispositivo.Desconectar();
            }
        }

        public void Finalizar()
        {
            DesconectarDispositivos();
        }
    }

}
