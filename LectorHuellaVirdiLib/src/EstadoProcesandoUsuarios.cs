/*
 * State that processes one user per periodic tick, passing a cursor that is reset to 0 on entry.
 */
namespace LectorHuellaVirdiLib
{
    public class EstadoProcesandoUsuarios : EstadoDispositivo
    {
        private int indice = 0;
        public EstadoProcesandoUsuarios(VDispositivo dispositivo)
        {
            Dispositivo = dispositivo;

        }

        public override void Activar()
        {
            Dispositivo.MostrarInterfaz("Se activa EstadoProcesandoUsuarios");
            Dispositivo.MostrarEstado();
            indice = 0;
        }

        public override void OnMetodoPeriodico()
        {
            Dispositivo.ProcesarUsuario(indice);
            // Unlike the other cursor states, indice advances unconditionally, so ticks 1, 2 and 3
            // process indices 0, 1 and 2 with no retry.
            indice++;
        }

        public override void Desactivar()
        {
            Dispositivo.MostrarInterfaz("Se desactiva del EstadoProcesandoUsuarios");
        }
    }
}
