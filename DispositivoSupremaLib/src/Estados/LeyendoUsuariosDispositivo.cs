/*
 * Device state that reads users from the device on each periodic tick. Entering and leaving the
 * state do nothing.
 */
namespace DispositivoSupremaLib.Estados
{
    using DispositivoSupremaLib;

    /// <summary>
    /// Lee los usuarios del dispositivo
    /// </summary>
    class LeyendoUsuariosDispositivo : EstadoDispositivo
    {
        public LeyendoUsuariosDispositivo(SprDispositivoBasico dispositivo)
            : base(dispositivo)
        { }


        public override void Activar()
        {
        }

        public override void OnMetodoPeriodico()
        {
            // Failure goes to error mode and returns, so ActualizarEstado runs only after a
            // successful read.
            if (!_Dispositivo.LeerUsuariosDispositivo())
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
