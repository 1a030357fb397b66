/*
 * Forwards device events and status to the service window, and does nothing while no window is
 * set.
 */
using System;

namespace Servicio_IntegracionBravero.Dispositivos.XPass2
{
    public class NotificadorUI
    {
        public FServicioBravero Ventana { get; set; }

        public NotificadorUI()
        {
        }

        public void Enviar(int idDispositivo, string direccionIP, string texto)
        {
            if (Ventana != null)
            {
                // Invoke runs the update on the window's UI thread and waits for it to finish.
                Ventana.Invoke(new Action(() => { Ventana.SetSuceso(string.Empty, direccionIP, texto); }));
            }
        }

        public void EnviarEstado(int idDispositivo, string direccionIP, string estado)
        {
            if (Ventana != null)
            {
                // Passes an empty MAC, while NuevoDispositivo passes the real one to the same
                // method.
                Ventana.Invoke(new Action(() => { Ventana.SetDispositivo(idDispositivo, string.Empty, direccionIP, estado); }));
            }
        }

        public void NuevoDispositivo(int idDispositivo, string direccionMAC, string direccionIP, string texto)
        {
            if (Ventana != null)
            {
                Ventana.Invoke(new Action(() => { Ventana.SetDispositivo(idDispositivo, direccionMAC, direccionIP, texto); }));
            }
        }
    }
}
