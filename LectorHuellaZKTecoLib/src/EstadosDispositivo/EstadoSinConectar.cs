/*
 * Device state whose tick only calls ActualizarEstadoActivo. Instead of the base helpers it writes
 * fixed entry and exit messages, and it shows the device state on entry only.
 */
namespace LectorHuellaZKTecoLib.EstadosDispositivo
{

    internal sealed class EstadoSinConectar : EstadoDispositivo
    {
        internal EstadoSinConectar(ZKDispositivo dispositivo) : base(dispositivo)
        {
        }

        internal override void Activar()
        {
            _Dispositivo.MostrarInterfaz("Se entra al EstadoSinConectar.");
            _Dispositivo.MostrarEstado();

        }

        internal override void OnMetodoPeriodico()
        {
            _Dispositivo.ActualizarEstadoActivo();
        }

        internal override void Desactivar()
        {
            _Dispositivo.MostrarInterfaz("Se sale del EstadoSinConectar.");

        }
    }

}
