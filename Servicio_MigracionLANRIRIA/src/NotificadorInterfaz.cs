/*
 * Forwards log messages to the service window by running its MensajeLog through the window's
 * Invoke, and silently drops them when no window is set.
 */
using System;

namespace Servicio_MigracionLANRIRIA
{
    class NotificadorInterfaz
    {
        FServicioMigracionLANRIRIA _Ventana;
        public FServicioMigracionLANRIRIA Ventana
        {
            get { return _Ventana; }
            set { _Ventana = value; }
        }

        public void InsertarMensajeLog(string mensaje)
        {
            if (_Ventana == null)
                return;
            
            _Ventana.Invoke(new Action(() => { _Ventana.MensajeLog(mensaje); } ));
        }
    }
}
