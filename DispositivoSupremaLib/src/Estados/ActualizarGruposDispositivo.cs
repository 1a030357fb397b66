namespace DispositivoSupremaLib.Estados
{
    class ActualizarGruposDispositivo : EstadoDispositivo
    {
        public ActualizarGruposDispositivo(SprDispositivoBasico dispositivo) : base(dispositivo) { }
        public override void Activar() { }

        public override void OnMetodoPeriodico()
        {
            // Failure goes to error mode instead of staying here, so the group update is not
            // retried automatically from this state.
            if (_Dispositivo.ActualizarGruposDispositivo()) // si ha realizado el proceso completo con éxito paga al estado ON_LINE, en caso contrario pasa a estado de error con la opción de reintentar
                _Dispositivo.ActualizarEstado();
            else
                _Dispositivo.ActivarModoError();
        }

        public override void Desactivar() { }
    }
}
