using System;

namespace Servicio_Migracion
{
    /// <summary>
    /// Forwards migration log messages to the service window, marshalling each one onto the window's UI thread.
    /// </summary>
    public class NotificadorInterfaz
    {
        public FServicioMigracion Ventana { get; set; }

        public void InsertarMensajeLog(String mensaje)
        {
            if (null == Ventana)
                return;
            Ventana.Invoke(new Action(() => Ventana.MensajeLog(mensaje)));
        }
    }
}
