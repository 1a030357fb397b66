namespace DispositivoSupremaLib.Estados
{
    using DispositivoSupremaLib;

    /// <summary>
    /// Procesa las listas de usuarios del dispositivo y de la base de datos
    /// </summary>
    class ProcesandoUsuarios : EstadoDispositivo
    {
        public ProcesandoUsuarios(SprDispositivoBasico dispositivo)
            : base(dispositivo)
        {
        }

        public override void Activar()
        {
        }

        public override void OnMetodoPeriodico()
        {
            // Success advances the cycle; any failure falls through to error handling.
            if (_Dispositivo.ProcesarUsuarios())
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
