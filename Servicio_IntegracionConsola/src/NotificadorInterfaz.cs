/*
 * Forwards event text and console-list changes to the FServicioConsola window, passing each call
 * through the window's Invoke. With a null window, every method does nothing.
 */
using System;

namespace Servicio_IntegracionConsola
{
    class NotificadorInterfaz
    {
        /// <summary>
        /// May be null; each method checks it before calling Invoke.
        /// </summary>
        private FServicioConsola _Ventana;
        public NotificadorInterfaz(FServicioConsola ventana)
        {
            _Ventana = ventana;
        }

        public void SetEvento(string texto)
        {
            if (_Ventana != null)
            {
                // The window method is wrapped in an Action and handed to Invoke instead of being
                // called directly.
                _Ventana.Invoke(new Action(() => _Ventana.SetEvento(texto)));
            }
        }

        public void InsertarConsola(int ID, string IP)
        {
            if (_Ventana != null)
            {
                _Ventana.Invoke(new Action(() => _Ventana.InsertarConsola(ID, IP)));
            }
        }

        public void ActualizarEstadoConsola(int ID, string estado)
        {
            if (_Ventana != null)
            {
                _Ventana.Invoke(new Action(() => _Ventana.ActualizarEstadoConsola(ID, estado)));
            }
        }

        public void ActualizarLoginConsola(int ID, string login)
        {
            if (_Ventana != null)
            {
                _Ventana.Invoke(new Action(() => _Ventana.ActualizarLoginConsola(ID, login)));
            }
        }

        public void EliminarConsola(int ID)
        {
            if (_Ventana != null)
            {
                _Ventana.Invoke(new Action(() => _Ventana.EliminarConsola(ID)));
            }
        }
    }
}
