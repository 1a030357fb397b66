/*
 * State that requests device users one at a time, following the device's permission list in order
 * with a cursor that advances only when a request is accepted; once the cursor reaches the list's
 * end, the device re-evaluates its state.
 */
namespace LectorHuellaVirdiLib
{
    public class EstadoLeyendoUsuarioDispositivo : EstadoDispositivo
    {
        private int indice;
        public EstadoLeyendoUsuarioDispositivo(VDispositivo dispositivo)
        {
            Dispositivo = dispositivo;
        }

        public override void Activar()
        {
            Dispositivo.MostrarInterfaz("Se activa EstadoLeyendoUsuarioDispositivo");
            Dispositivo.MostrarEstado();
            // With no permissions indice is not reset, but the first tick still finds the count
            // not greater than indice and calls ActualizarEstadoActivo.
            if (Dispositivo.GetNumPermisosDispositivo() != 0)
            {
                indice = 0;
                if (Dispositivo.SolicitarUsuarioDispositivo(Dispositivo.GetPermisoDispositivolByIndice(indice).Identificador))
                {
                    indice++;
                }
            }

        }

        public override void OnMetodoPeriodico()
        {
            if (Dispositivo.GetNumPermisosDispositivo() > indice)
            {
                if (Dispositivo.SolicitarUsuarioDispositivo(Dispositivo.GetPermisoDispositivolByIndice(indice).Identificador))
                {
                    indice++;
                }
            }
            else
            {
                Dispositivo.ActualizarEstadoActivo();
            }

        }

        public override void Desactivar()
        {
            Dispositivo.MostrarInterfaz("Se desactiva EstadoLeyendoUsuarioDispositivo");
        }
    }
}
