/*
 * Uninitialised state whose messages take the name from GetNombre, the text after the last dot of
 * ToString, e.g. "LectorHuellaVirdiLib.EstadoSinInicializar" gives "EstadoSinInicializar"; each
 * tick defers to ActualizarEstadoActivo.
 */
namespace LectorHuellaVirdiLib
{
    class EstadoSinInicializar : EstadoDispositivo
    {
        public EstadoSinInicializar(VDispositivo dispositivo)
        {
            Dispositivo = dispositivo;
        }

        public override void Activar()
        {
            Dispositivo.MostrarInterfaz("Se activa " + GetNombre());
            this.Dispositivo.MostrarEstado();
        }

        public override void OnMetodoPeriodico()
        {
            Dispositivo.ActualizarEstadoActivo();
        }

        public override void Desactivar()
        {
            Dispositivo.MostrarInterfaz("Se desactiva " + GetNombre());
        }
    }
}
