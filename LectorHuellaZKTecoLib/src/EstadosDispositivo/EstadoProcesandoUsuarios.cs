/*
 * Device state that processes one user per tick, starting at index 0 after each activation.
 */
namespace LectorHuellaZKTecoLib.EstadosDispositivo
{

    internal sealed class EstadoProcesandoUsuarios : EstadoDispositivo
    {
        int indice = 0;

        internal EstadoProcesandoUsuarios(ZKDispositivo dispositivo) : base(dispositivo)
        {
        }

        internal override void Activar()
        {
            InformarActivacion();
            indice = 0;
        }

        internal override void OnMetodoPeriodico()
        {
            _Dispositivo.ProcesarUsuario(indice);
            // The index rises whatever ProcesarUsuario does. The add state, by contrast, advances
            // only when its check returns true.
            indice++;
        }

        internal override void Desactivar()
        {
            InformarDesactivacion();
        }
    }

}
