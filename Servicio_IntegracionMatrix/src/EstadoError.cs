/*
 * Handles the error state of a device's state machine. Each periodic call retries
 * EstablecerConexion and then calls CambiarEstado. An exception from either call is caught and
 * reported as two errors, a fixed text and then the exception message. The state is left in place
 * so that the next periodic call retries.
 */
using System;
using PAComun;

namespace Servicio_IntegracionMatrix
{
    class EstadoError : EstadoConcentrador
    {
        public EstadoError(Concentrador concentrador)
        {
            Concentrador = concentrador;
        }

        public override void Activar()
        {
            Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, "Se activa el modo Error en concentrador");
        }

        public override void OnMetodoPeriodico()
        {
            try
            {
                Concentrador.EstablecerConexion();
                Concentrador.CambiarEstado();
            }
            catch (Exception ex)
            {
                Notificador.Error(Concentrador.DireccionMAC, Concentrador.DireccionIP, "Salta una excepcion en modo error estableciendo la conexion con la BD interna del concentrador");
                Notificador.Error(Concentrador.DireccionMAC, Concentrador.DireccionIP, ex.Message);
            }
        }

        public override void Desactivar()
        {
            Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, "Se desactiva el modo Error en concentrador");
            Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, ".............................................");
        }
    }
}
