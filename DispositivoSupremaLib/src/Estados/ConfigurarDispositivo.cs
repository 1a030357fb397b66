/*
 * Device state that runs device configuration on each periodic tick. Entering and leaving the
 * state do nothing.
 */
namespace DispositivoSupremaLib.Estados
{
    using DispositivoSupremaLib;

    /// <summary>
    /// Configura el dispositivo
    /// </summary>
    class ConfigurarDispositivo : EstadoDispositivo
    {
        public ConfigurarDispositivo(SprDispositivoBasico dispositivo)
            : base(dispositivo)
        {
        }

        public override void Activar()
        {
        }

        public override void OnMetodoPeriodico()
        {
            // The return skips ActivarModoError, so a successful configuration calls only
            // ActualizarEstado and a failed one calls only ActivarModoError.
            if (_Dispositivo.ConfigurarDispositivo())
            {
                _Dispositivo.ActualizarEstado();
                return;
            }

            _Dispositivo.ActivarModoError();
        }

        public override void Desactivar()
        {
        }
    }
}
