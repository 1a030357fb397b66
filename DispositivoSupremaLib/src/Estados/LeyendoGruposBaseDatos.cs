/*
 * Device state that reads groups from the database on each periodic tick. Entering and leaving the
 * state do nothing.
 */
namespace DispositivoSupremaLib.Estados
{
    using DispositivoSupremaLib;

    /// <summary>
    /// Lee los grupos de la base de datos
    /// </summary>
    class LeyendoGruposBaseDatos : EstadoDispositivo
    {
        public LeyendoGruposBaseDatos(SprDispositivoBasico dispositivo)
            : base(dispositivo)
        { }

        public override void Activar()
        {
        }

        public override void OnMetodoPeriodico()
        {
            // Failure goes to error mode and returns, so ActualizarEstado runs only after a
            // successful read.
            if (!_Dispositivo.LeerGruposBaseDatos())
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
