/*
 * Device state whose tick only calls ActualizarEstadoActivo on the device. Entry and exit are just
 * reported through the device's interface.
 */
namespace LectorHuellaZKTecoLib.EstadosDispositivo
{

    internal sealed class EstadoDesactivado : EstadoDispositivo
    {
        internal EstadoDesactivado(ZKDispositivo dispositivo) : base(dispositivo)
        {
        }

        internal override void Activar()
        {
            InformarActivacion();
        }

        internal override void OnMetodoPeriodico()
        {
            _Dispositivo.ActualizarEstadoActivo();
        }

        internal override void Desactivar()
        {
            InformarDesactivacion();
        }
    }
    
}
