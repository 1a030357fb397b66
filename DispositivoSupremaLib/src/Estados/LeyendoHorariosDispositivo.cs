/*
 * Device state that reads schedules from the device on each periodic tick. Entering and leaving
 * the state do nothing.
 */
namespace DispositivoSupremaLib.Estados
{
    using DispositivoSupremaLib;

    /// <summary>
    /// Lee los horarios del dispostivo
    /// </summary>
    class LeyendoHorariosDispositivo : EstadoDispositivo
    {
        public LeyendoHorariosDispositivo(SprDispositivoBasico dispositivo)
            : base(dispositivo)
        { }

        public override void Activar()
        {
        }

        public override void OnMetodoPeriodico()
        {
            // Failure goes to error mode and returns, so ActualizarEstado runs only after a
            // successful read.
            if (!_Dispositivo.LeerHorariosDispositivo())
            {
                _Dispositivo.ActivarModoError();
                return;
            }

            _Dispositivo.ActualizarEstado();
        }

        public override void Desactivar()
        {
        }
    }
}
