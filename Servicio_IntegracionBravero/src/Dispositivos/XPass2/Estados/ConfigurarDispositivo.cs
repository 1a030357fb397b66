/*
 * Device state that runs the device configuration on each tick. On success the device moves on to
 * LeyendoUsuariosDispositivo, and on failure it goes into error mode.
 */
namespace Servicio_IntegracionBravero.Dispositivos.XPass2.Estados
{
    public class ConfigurarDispositivo : EstadoDispositivo
    {
        public ConfigurarDispositivo(Dispositivo dispositivo)
            : base(dispositivo)
        {
        }

        public override void OnMetodoPeriodico()
        {
            MetodoPeriodicoComun(_Dispositivo.ConfigurarDispositivo());
        }

        internal override void ActualizarEstado()
        {
            _Dispositivo.Estado = new LeyendoUsuariosDispositivo(_Dispositivo);
        }
    }
}
