/*
 * Disabled state that does nothing on entry beyond announcing itself, and on each periodic tick
 * asks the device to re-evaluate its active state.
 */
namespace LectorHuellaVirdiLib
{
    class EstadoDesactivado : EstadoDispositivo
    {
        public EstadoDesactivado(VDispositivo dispositivo)
        {
            Dispositivo = dispositivo;
        }
        public override void Activar()
        {
            Dispositivo.MostrarInterfaz("Se activa EstadoDesactivado");
            this.Dispositivo.MostrarEstado();
        }
        public override void OnMetodoPeriodico()
        {
            Dispositivo.ActualizarEstadoActivo();
        }

        public override void Desactivar()
        {
            Dispositivo.MostrarInterfaz("Se desactiva EstadoDesactivado");
        }

    }
}
