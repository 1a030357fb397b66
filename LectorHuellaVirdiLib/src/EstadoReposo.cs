/*
 * Idle state that only announces itself on entry and exit, and on each periodic tick asks the
 * device to re-evaluate its active state through ActualizarEstadoActivo.
 */
namespace LectorHuellaVirdiLib
{
    class EstadoReposo : EstadoDispositivo
    {
        public EstadoReposo(VDispositivo dispositivo)
        {
            Dispositivo = dispositivo;
        }

        public override void Activar()
        {
            Dispositivo.MostrarInterfaz("Se activa EstadoReposo");
            this.Dispositivo.MostrarEstado();
        }

        public override void OnMetodoPeriodico()
        {
            Dispositivo.ActualizarEstadoActivo();
        }

        public override void Desactivar()
        {
            Dispositivo.MostrarInterfaz("Se desactiva EstadoReposo");
        }
    }
}
