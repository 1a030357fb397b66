/*
 * Not-connected state: entry and exit only log and show status, and each periodic tick calls
 * ActualizarEstadoActivo so the device can reassess its state.
 */
namespace LectorHuellaVirdiLib
{
    public class EstadoSinConectar : EstadoDispositivo
    {
        public EstadoSinConectar(VDispositivo dispositivo)
        {
            Dispositivo = dispositivo;
        }

        public override void Activar()
        {
            Dispositivo.MostrarInterfaz("Se entra al EstadoSinConectar.");
            this.Dispositivo.MostrarEstado();
        }

        public override void OnMetodoPeriodico()
        {
            Dispositivo.ActualizarEstadoActivo();
        }

        public override void Desactivar()
        {
            Dispositivo.MostrarInterfaz("Se sale del EstadoSinConectar.");
        }
    }
}
