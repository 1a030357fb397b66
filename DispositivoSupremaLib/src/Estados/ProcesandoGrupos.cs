/*
 * Device state whose periodic tick runs group processing, then moves the device on to its next
 * state or into error mode.
 */
namespace DispositivoSupremaLib.Estados
{
    class ProcesandoGrupos : EstadoDispositivo
    {
        public ProcesandoGrupos(SprDispositivoBasico dispositivo) : base(dispositivo) { }

        public override void Activar()
        {
        }

        public override void OnMetodoPeriodico()
        {
            if (_Dispositivo.ProcesarGrupos())
            {
                _Dispositivo.ActualizarEstado();
                return;
            }

            // Reached only when ProcesarGrupos returns false.
            _Dispositivo.ActivarModoError();
        }

        public override void Desactivar()
        {

        }
    }
}
