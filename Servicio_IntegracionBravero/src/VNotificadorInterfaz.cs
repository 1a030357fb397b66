/*
 * Forwards device-status and event-text notifications to the service window, running each update
 * through the window's Invoke; while no window is set they are dropped.
 */
using LectorHuellaVirdiLib;
using System;

namespace Servicio_IntegracionBravero
{
    class VNotificadorInterfaz : VNotificadorInterfazBasico
    {
        private FServicioBravero _Ventana;

        public FServicioBravero Ventana
        {
            get { return _Ventana; }
            set { _Ventana = value; }
        }

        public override void EstadoDispositivo(int identificador, string direccionIP, string estado)
        {
            if(_Ventana != null)
            {
                _Ventana.Invoke(new Action(() =>
                {
                    // This notifier has no MAC address, so an empty string fills that column.
                    _Ventana.SetDispositivo(identificador, "", direccionIP, estado);
                }));
            }
        }

        /// <summary>
        /// idTerminal is not used; only the address and text reach the window.
        /// </summary>
        public override void Escribir(int idTerminal, string direccionIP, string texto)
        {
            if (_Ventana != null)
            {
                _Ventana.Invoke(new Action(() =>
                {
                     _Ventana.SetSuceso("", direccionIP, texto);
                }));
            }
        }
    }
}
