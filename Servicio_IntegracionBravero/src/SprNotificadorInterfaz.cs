/*
 * Forwards device notifications to the service window, running each update on the window's UI
 * thread through Control.Invoke; when no window is set, every notification is dropped.
 */
using System;
using System.Windows.Forms;
using System.Net.FtpClient;
using PAComun;
using BD;
using DispositivoSupremaLib;

namespace Servicio_IntegracionBravero
{
    class SprNotificadorInterfaz : SprNotificadorInterfazBasico
    {
        private FServicioBravero _Ventana;
        public FServicioBravero Ventana
        {
            get { return _Ventana; }
            set { _Ventana = value; }
        }
        /// <summary>
        /// Invoke blocks the calling thread until the UI thread has run the update; the terminal id
        /// is not passed on, an empty first value is used instead.
        /// </summary>
        public override void Enviar(int idTerminal, string direccionIP, string texto)
        {
            if (_Ventana != null)
            {
                _Ventana.Invoke(new Action(() =>
                {
                    _Ventana.SetSuceso("", direccionIP, texto);
                }));
            }
        }
        public override void EnviarEstado(int identificador, string direccionIP, string estado)
        {
            if (_Ventana != null)
            {
                _Ventana.Invoke(new Action(delegate ()
                {
                    // This inner Invoke already runs on the UI thread, where Control.Invoke
                    // executes the delegate directly.
                    _Ventana.Invoke(new Action(() =>
                    {
                        _Ventana.SetDispositivo(identificador, "", direccionIP, estado);
                    }));
                }));
            }
        }
        /// <summary>
        /// Passes the MAC address where EnviarEstado passes an empty string.
        /// </summary>
        public void NuevoDispositivo(int identificador, string direccionMAC, string direccionIP, string texto)
        {
            if (_Ventana != null)
            {
                _Ventana.Invoke(new Action(() =>
                {
                    _Ventana.SetDispositivo(identificador, direccionMAC, direccionIP, texto);
                }));
            }
        }
    }
}
