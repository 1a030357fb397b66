/*
 * Event-download state: entering it starts the download once, then each periodic tick fetches more
 * events and chooses between ActualizarEstado, error mode or no call at all.
 */
namespace DispositivoSupremaLib.Estados
{
    using DispositivoSupremaLib;

    /// <summary>
    /// Lee los eventos del dispositivo
    /// </summary>
    class DescargandoEventos : EstadoDispositivo
    {
        public DescargandoEventos(SprDispositivoBasico dispositivo)
            : base(dispositivo)
        { }


        public override void Activar()
        {
            _Dispositivo.IniciarDecargaEventos();
        }

        public override void OnMetodoPeriodico()
        {
            bool descargaCompleta = false;
            if (_Dispositivo.DescargarEventos(out descargaCompleta))
            {
                // When the call succeeds and reports the download complete, the tick makes no call
                // at all. Success with an incomplete download calls ActualizarEstado.
                if (!descargaCompleta)
                {
                    _Dispositivo.ActualizarEstado();
                    return;
                }
            }
            else
            {
                _Dispositivo.ActivarModoError();
            }
        }

        public override void Desactivar()
        {
        }
    }
}
