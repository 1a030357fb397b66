/*
 * Device state whose periodic tick asks the device to process incidences and then calls
 * ActualizarEstadoActivo. Entry and exit only report through the device's interface.
 */
namespace LectorHuellaZKTecoLib.EstadosDispositivo
{
    internal class EstadoActualizarIncidenciasTerminal : EstadoDispositivo
    {
        internal EstadoActualizarIncidenciasTerminal(ZKDispositivo dispositivo) : base(dispositivo)
        {
        }

        internal override void Activar()
        {
            InformarActivacion();
        }

        internal override void OnMetodoPeriodico()
        {
            _Dispositivo.ProcesarIncidencias();
            _Dispositivo.ActualizarEstadoActivo();
        }

        internal override void Desactivar()
        {
            InformarDesactivacion();
        }
    }

}
