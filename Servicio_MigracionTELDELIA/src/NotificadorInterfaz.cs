/*
 * Forwards log messages to the service's window by running its MensajeLog through the window's
 * Invoke; when no window is set, messages are dropped.
 */
using System;

namespace Servicio_MigracionTELDELIA
{
    class NotificadorInterfaz
    {
        private FServicioMigracionTELDELIA _Ventana = null;
        public FServicioMigracionTELDELIA Ventana
        {
            get { return _Ventana; }
            set { _Ventana = value; }
        }

        public void InsertarMensajeLog(String mensaje)
        {
            if (null == _Ventana)
            {
                return;
            }

            _Ventana.Invoke(new Action(() =>
            {
                _Ventana.MensajeLog(mensaje);
            }));            
        }
    }
}
