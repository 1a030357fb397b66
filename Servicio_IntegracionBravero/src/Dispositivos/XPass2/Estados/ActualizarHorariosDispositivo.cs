/*
 * Device state with empty periodic and update methods, so while it is current each tick leaves the
 * device where it is.
 */
namespace Servicio_IntegracionBravero.Dispositivos.XPass2.Estados
{
    internal class ActualizarHorariosDispositivo : EstadoDispositivo
    {
        public ActualizarHorariosDispositivo(Dispositivo dispositivo)
            : base(dispositivo)
        {
        }
        public override void OnMetodoPeriodico() { }
        internal override void ActualizarEstado() { }
    }
}
