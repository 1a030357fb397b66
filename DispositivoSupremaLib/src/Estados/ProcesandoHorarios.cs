/*
 * State whose periodic tick runs ProcesarHorarios on the device and, if it succeeds, calls
 * ActualizarEstado.
 */
namespace DispositivoSupremaLib.Estados
{
    class ProcesandoHorarios : EstadoDispositivo
    {
        public ProcesandoHorarios(SprDispositivoBasico dispositivo) : base(dispositivo) { }
        public override void Activar(){ }

        public override void OnMetodoPeriodico()
        {
            // A false result calls ActivarModoError on the device instead of ActualizarEstado.
            if (_Dispositivo.ProcesarHorarios())
                _Dispositivo.ActualizarEstado();
            else
                _Dispositivo.ActivarModoError();
        }

        public override void Desactivar()
        {
        }
    }
}
