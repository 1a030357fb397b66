/*
 * Device state that calls ConectarSinCambiarEstado on entry and then requests the device's user
 * list on each tick. Here a true result is what triggers ActualizarEstadoActivo, the reverse of
 * the single-user and access states.
 */
namespace LectorHuellaZKTecoLib.EstadosDispositivo
{

    internal sealed class EstadoLeyendoListaUsuariosDispositivos : EstadoDispositivo
    {
        public EstadoLeyendoListaUsuariosDispositivos(ZKDispositivo dispositivo) : base(dispositivo)
        {
        }

        internal override void Activar()
        {
            _Dispositivo.ConectarSinCambiarEstado();
            InformarActivacion();
        }

        internal override void OnMetodoPeriodico()
        {
            if (_Dispositivo.SolicitarListaUsuariosDispositivo()) {
                _Dispositivo.ActualizarEstadoActivo();
            }
        }

        internal override void Desactivar()
        {
            InformarDesactivacion();
        }
    }

}
