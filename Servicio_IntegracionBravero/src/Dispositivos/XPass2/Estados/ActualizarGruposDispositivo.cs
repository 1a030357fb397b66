/*
 * Device state whose periodic step and state update are both empty, so a device in this state
 * stays in it.
 */
namespace Servicio_IntegracionBravero.Dispositivos.XPass2.Estados
{
    internal class ActualizarGruposDispositivo : EstadoDispositivo
    {
        public ActualizarGruposDispositivo(Dispositivo dispositivo)
            : base(dispositivo)
        {

        }

        public override void OnMetodoPeriodico() { }
        internal override void ActualizarEstado() { }
    }
}
