/*
 * Device state that does all its work on entry: it calls ConectarSinCambiarEstado, reports
 * activation, then requests the access list once. Its periodic tick is empty.
 */
namespace LectorHuellaZKTecoLib.EstadosDispositivo
{

    internal sealed class EstadoLeyendoListaAccesos : EstadoDispositivo
    {
        internal EstadoLeyendoListaAccesos(ZKDispositivo dispositivo) : base(dispositivo)
        {
        }

        internal override void Activar()
        {
            _Dispositivo.ConectarSinCambiarEstado();
            InformarActivacion();
            _Dispositivo.SolicitarListaAccesos();
        }

        internal override void OnMetodoPeriodico()
        {
        }

        internal override void Desactivar()
        {
            InformarDesactivacion();
        }
    }

}
