/*
 * Device state that, on each tick, loads the incidences from the database into the device and
 * clears all work codes. It then registers one work code per loaded incidence and finally calls
 * ActualizarEstadoActivo.
 */
namespace LectorHuellaZKTecoLib.EstadosDispositivo
{
    internal class EstadoInicializarIncidencias : EstadoDispositivo
    {
        internal EstadoInicializarIncidencias(ZKDispositivo dispositivo) : base(dispositivo)
        {
        }

        internal override void Activar()
        {
            InformarActivacion();
        }

        internal override void OnMetodoPeriodico()
        {
            _Dispositivo._IncidenciasLector = _Dispositivo.LeerIncidenciasBaseDatos();
            _Dispositivo.BorrarTodosWorkCodes();
            foreach (ZKIncidencia incidencia in _Dispositivo._IncidenciasLector) {
                _Dispositivo.DarAltaWorkCode(incidencia);
            }
            _Dispositivo.ActualizarEstadoActivo();
        }

        internal override void Desactivar()
        {
            InformarDesactivacion();
        }
    }

}
