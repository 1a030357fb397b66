/*
 * Device state whose every tick calls ActualizarEnMemoriaUsuariosBaseDatos on the device. It never
 * calls ActualizarEstadoActivo itself, so it has no exit condition of its own.
 */
namespace LectorHuellaZKTecoLib.EstadosDispositivo
{
    internal sealed class EstadoLeyendoUsuariosBaseDatos : EstadoDispositivo
    {
        public EstadoLeyendoUsuariosBaseDatos(ZKDispositivo dispositivo) : base(dispositivo)
        {
        }

        internal override void Activar()
        {
            InformarActivacion();
        }

        internal override void OnMetodoPeriodico()
        {
            _Dispositivo.ActualizarEnMemoriaUsuariosBaseDatos();
        }

        internal override void Desactivar()
        {
            InformarDesactivacion();
        }
    }

}
