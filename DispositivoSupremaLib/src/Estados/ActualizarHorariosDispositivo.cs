/*
 * Device state that runs the schedule update on each periodic tick and picks the follow-up call
 * from its result. Entering and leaving the state do nothing.
 */
namespace DispositivoSupremaLib.Estados
{
    using DispositivoSupremaLib;

    /// <summary>
    /// Actializa el dispositivo con los horarios
    /// </summary>
    class ActualizarHorariosDispositivo : EstadoDispositivo
    {
        public ActualizarHorariosDispositivo(SprDispositivoBasico dispositivo)
        : base(dispositivo)
        {
        }

        public override void Activar()
        {
        }

        public override void OnMetodoPeriodico()
        {
            // True calls ActualizarEstado and returns early, so ActivarModoError is reached only
            // when the update reports false.
            if (_Dispositivo.ActualizarHorariosDispositivo())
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
