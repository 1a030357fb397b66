/*
 * State for reading database users: entry only announces itself, and each periodic tick asks the
 * device to refresh its in-memory permissions from the database, repeating while the state stays
 * active.
 */
namespace LectorHuellaVirdiLib
{
    public class EstadoLeyendoUsuariosBaseDatos : EstadoDispositivo
    {
        public EstadoLeyendoUsuariosBaseDatos(VDispositivo dispositivo)
        {
            this.Dispositivo = dispositivo;
        }

        public override void Activar()
        {
            Dispositivo.MostrarInterfaz("Se activa EstadoLeyendoUsuarioBasedeDatos");
            Dispositivo.MostrarEstado();
        }

        public override void OnMetodoPeriodico()
        {
            Dispositivo.ActualizarEnMemoriaPermisosBaseDatos();
        }

        public override void Desactivar()
        {
            Dispositivo.MostrarInterfaz("Se desactiva EstadoLeyendoUsuarioBasedeDatos");
        }
    }
}
