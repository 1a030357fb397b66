/*
 * State for reading the device's user list: entry only announces and shows the state, and the
 * request for the list is reissued on every periodic tick while this state stays active.
 */
namespace LectorHuellaVirdiLib
{
    public class EstadoLeyendoListaUsuariosDispositivo : EstadoDispositivo
    {

        public EstadoLeyendoListaUsuariosDispositivo(VDispositivo dispositivo)
        {
            Dispositivo = dispositivo;
        }

        public override void Activar()
        {
            Dispositivo.MostrarInterfaz("Se entra al EstadoLeyendoListaUsuariosDispositivo");
            Dispositivo.MostrarEstado();
        }

        public override void OnMetodoPeriodico()
        {
            Dispositivo.SolicitarListaUsuariosDispositivo();
        }

        public override void Desactivar()
        {
            Dispositivo.MostrarInterfaz("Se sale del EstadoLeyendoListaUsuariosDispositivo");
        }
    }
}
