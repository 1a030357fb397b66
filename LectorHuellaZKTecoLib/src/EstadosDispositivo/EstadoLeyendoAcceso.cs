/*
 * Device state that requests an access on each tick. Entry and exit only report through the
 * device's interface.
 */
namespace LectorHuellaZKTecoLib.EstadosDispositivo
{

    internal sealed class EstadoLeyendoAcceso : EstadoDispositivo
    {

        public EstadoLeyendoAcceso(ZKDispositivo dispositivo) : base(dispositivo)
        {
        }

        internal override void Activar()
        {
            InformarActivacion();
        }

        internal override void OnMetodoPeriodico()
        {
            // Only a false result calls ActualizarEstadoActivo. After a true result nothing else
            // runs this tick.
            if (!_Dispositivo.SolicitarAcceso()) {
                _Dispositivo.ActualizarEstadoActivo();
            }
        }

        internal override void Desactivar()
        {
            InformarDesactivacion();
        }
    }

}
