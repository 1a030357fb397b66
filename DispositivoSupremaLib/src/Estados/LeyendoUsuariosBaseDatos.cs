namespace DispositivoSupremaLib.Estados
{
    using DispositivoSupremaLib;

    /// <summary>
    /// Lee de la base de datos la lista de usuarios del terminal
    /// </summary>
    class LeyendoUsuariosBaseDatos : EstadoDispositivo
    {
        public LeyendoUsuariosBaseDatos(SprDispositivoBasico dispositivo)
            : base(dispositivo)
        { }

        public override void Activar()
        {
        }

        public override void OnMetodoPeriodico()
        {
            // A failed database read goes to error handling instead of going on with a missing
            // list.
            if (!_Dispositivo.LeerUsuariosBaseDatos())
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
