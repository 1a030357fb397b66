/*
 * Forwards events to the attached service's server, and does nothing while no service is set.
 */
using BD;
using PAComun.Clases;
using PGNucleo;

namespace Servicio_Safenex
{
    public class NotificadorServicio
    {

        public PGServicio Servicio { get; set; } = null;
        
        public void EnviarEvento(PGEvento evento)
        {
            if (Servicio == null)
                return;

            // The service is handed to the server along with the event.
            Servicio.Servidor.EnviarEvento(Servicio, evento);
        }

    }
}
