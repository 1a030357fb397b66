/*
 * Device state that requests one device user on each tick. A false result calls
 * ActualizarEstadoActivo, while a true result ends the tick with nothing else done.
 */
namespace LectorHuellaZKTecoLib.EstadosDispositivo
{
    internal sealed class EstadoLeyendoUsuarioDispositivo : EstadoDispositivo
    {

        public EstadoLeyendoUsuarioDispositivo(ZKDispositivo dispositivo) : base(dispositivo)
        {
        }

        internal override void Activar()
        {
            InformarActivacion();
        }

        internal override void OnMetodoPeriodico()
        {
            if (!_Dispositivo.SolicitarUsuarioDispositivo()) {
                _Dispositivo.ActualizarEstadoActivo();
            }
        }

        internal override void Desactivar()
        {
            InformarDesactivacion();
        }
    }

}
