/*
 * Idle state that does no work itself and asks the device to change state on its first tick.
 */
namespace Servicio_IntegracionBravero
{
	class EstadoReposo:EstadoDispositivo
	{
		public EstadoReposo(kDispositivo dispositivo)
		{
			Dispositivo=dispositivo;
		}
		public override void OnMetodoPeriodico()
		{
			Dispositivo.CambiarEstado();
		}
		public override void Activar()
		{
		}
		public override void Desactivar()
		{
		}
	}
}
