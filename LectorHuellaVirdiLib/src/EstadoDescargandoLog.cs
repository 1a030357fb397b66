/*
 * Log-download state that asks the device for its log once on entry; the periodic tick is idle, so
 * progress depends on the device handling incoming messages.
 */
namespace LectorHuellaVirdiLib
{
    class EstadoDescargandoLog : EstadoDispositivo
    {
        public EstadoDescargandoLog(VDispositivo dispositivo)
        {
            Dispositivo = dispositivo;
        }

        public override void Activar()
        {
            Dispositivo.MostrarInterfaz("Se entra del estado EstadoDescargandoLog");
            this.Dispositivo.MostrarEstado();
            Dispositivo.SolicitarLog();
        }

        public override void OnMetodoPeriodico()
        {
            //Do none but wait for incomming messages
        }

        public override void Desactivar()
        {
            Dispositivo.MostrarInterfaz("Se sale del estado EstadoDescargandoLog");
        }
    }
}
