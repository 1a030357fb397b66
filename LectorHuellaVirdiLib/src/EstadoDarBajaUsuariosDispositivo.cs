/*
 * Device state for removals: each periodic tick asks the device to check removal of the user at a
 * cursor index, and the cursor advances only when that check succeeds.
 */
namespace LectorHuellaVirdiLib
{
    class EstadoDarBajaUsuariosDispositivo:EstadoDispositivo
    {
        private int indice = 0;

        public EstadoDarBajaUsuariosDispositivo(VDispositivo dispostivo)
        {
            Dispositivo = dispostivo;
        }

        public override void Activar()
        {
            Dispositivo.MostrarInterfaz("Se activa EstadoDarBajaUsuariosDispositivo");
            Dispositivo.MostrarEstado();
            // Reset so that each entry into this state starts again from index 0.
            indice = 0;
        }

        public override void OnMetodoPeriodico()
        {
            if (Dispositivo.ComprobarBajaUsuarioDispositivo(indice))
            {
                indice++;
            }
            
        }

        public override void Desactivar()
        {
            Dispositivo.MostrarInterfaz("Se desactiva EstadoDarBajaUsuariosDispositivo");
        }
    }
}
