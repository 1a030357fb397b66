namespace DispositivoSupremaLib.Estados
{
    class PendienteConexion : EstadoDispositivo
    {
        public PendienteConexion(SprDispositivoBasico dispositivo) : base(dispositivo) { }
        public override void Activar() { }

        public override void OnMetodoPeriodico()
        {
            // se conecta al servidor y si se conecta, pasa a estados de actualizar la fecha y hora o de procesar horarios, en otro caso se intenta de nuevo en el siguiente método periódico
            if (_Dispositivo.Conectar())
                _Dispositivo.ActualizarEstado();

        }

        public override void Desactivar() { }
    }
}
