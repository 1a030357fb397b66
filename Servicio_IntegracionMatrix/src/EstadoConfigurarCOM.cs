/*
 * Handles one state of a device's state machine: applying its network configuration. Each periodic
 * call clears ConfiguradoCOM, asks the device to configure, and only on success sets the flag and
 * calls CambiarEstado. On failure it logs and stays in this state, so the next periodic call tries
 * again.
 */
using PAComun;

namespace Servicio_IntegracionMatrix
{
    class EstadoConfigurarCOM : EstadoConcentrador
    {
        public EstadoConfigurarCOM(Concentrador concentrador)
        {
            Concentrador = concentrador;
        }

        public override void Activar()
        {
            Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, "Se activa el estado configurando los parámetros de red del concentrador");
        }

        public override void OnMetodoPeriodico()
        {
            Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, "Se inicia la configuracion de los parámetros de red del concentrador");

            // Cleared first so that, during an attempt or after a failed one, the device reads as
            // not configured.
            Concentrador.ConfiguradoCOM = false;

            if (!Concentrador.ConfigurarCOM())
            {
                Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, "Error configurando los parámetros de red del concentrador");
                return;
            }

            // En este punto la configuracion ha sido aceptada correctamente en el concentrador
            Concentrador.ConfiguradoCOM = true;
            // The flag is already true when CambiarEstado runs.
            Concentrador.CambiarEstado();

            Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, "Finaliza la configuracion de los parámetros de red del concentrador");
        }

        public override void Desactivar()
        {
            Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, "Se desactiva el estado configurando los parámetros de red del concentrador");
            Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, ".............................................");
        }
    }
}
