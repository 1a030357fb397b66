/*
 * Device state whose tick only calls ActualizarEstadoActivo on the device. Entry reports and shows
 * the state, and exit reports through the base helpers.
 */
namespace LectorHuellaZKTecoLib.EstadosDispositivo
{

    internal sealed class EstadoSinInicializar : EstadoDispositivo
    {
        internal EstadoSinInicializar(ZKDispositivo dispositivo) : base(dispositivo)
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
