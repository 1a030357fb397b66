/*
 * A configuration state whose activation, periodic and deactivation hooks all do nothing, so
 * entering, staying in or leaving it sends nothing to the device.
 */
namespace Servicio_IntegracionBravero
{
    class EstadoSinConfigurarCOM : EstadoDispositivo
    {
        public EstadoSinConfigurarCOM(kDispositivo dispositivo)
        {
            Dispositivo = dispositivo;
        }
        public override void Activar()
        {
            //nothing to do


        }

        public override void OnMetodoPeriodico()
        {
            //ningun estado posible al periodico
        }

        public override void Desactivar()
        {
        }
    }
}
