/*
 * On every periodic tick, asks the device to pass to its next state; the state holds no other
 * logic.
 */
namespace Servicio_IntegracionBravero.EstadosPantallaTactil
{
    class PantallaTactilError : EstadoPantallaTactil
    {
        public PantallaTactilError(PantallaTactil dispositivo) : base(dispositivo)
        {
        }

        public override void OnMetodoPeriodico()
        {
            Dispositivo.PasarSiguienteEstado();
        }
    }
}
