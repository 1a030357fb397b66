/*
 * Device state that, on each periodic tick, asks the device to check one database user's
 * registration at a cursor index, and records the device's last-update time when the state is
 * left.
 */
namespace LectorHuellaVirdiLib
{
    class EstadoDarAltaUsuariosBaseDatos:EstadoDispositivo
    {
        private int indice = 0;

        public EstadoDarAltaUsuariosBaseDatos(VDispositivo dispostivo)
        {
            Dispositivo = dispostivo;
        }

  
        public override void Activar()
        {
            Dispositivo.MostrarInterfaz("Se activa EstadoDarAltaUsuariosBaseDatos");
            this.Dispositivo.MostrarEstado();
            indice = 0;          
        }

        public override void OnMetodoPeriodico()
        {
            // A false result leaves indice unchanged, so the same index is retried on the next
            // tick.
            if (Dispositivo.ComprobarAltaUsuarioBaseDatos(indice))
            {
                indice++;
            }
            
        }

        public override void Desactivar()
        {
            Dispositivo.MostrarInterfaz("Se desactiva EstadoDarAltaUsuariosBaseDatos");
            Dispositivo.FechaUltimaActualizacion = System.DateTime.Now;
        }
    }
}
