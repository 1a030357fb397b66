/*
 * Deactivation of the concentrator's configuration-update state writes two events tagged with the
 * concentrator's MAC and IP addresses; a private nested type pairs two integer identifiers.
 */
using System.Data.SqlClient;

namespace Servicio_IntegracionMatrix
{
    partial class EstadoActualizarConfiguracion : EstadoConcentrador
    {
        /// <summary>
        /// Overrides the base state's deactivation; it only logs, and the second event is a
        /// separator line.
        /// </summary>
        public override void Desactivar()
        {
            Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, "Se desactiva la actualización de la configuracion de concentrador");
            Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, ".............................................");

        }

        private class TransPuntoAcceso
        {
            public int IdRecurso { get; set; }
            public int IdElemento { get; set; }
        }
    }
}
