/*
 * Device state that downloads stored events: Activar starts the download and each tick fetches
 * more. When a fetch succeeds with no reading, the device returns to EnReposo and the next
 * download time is scheduled and announced.
 */
namespace Servicio_IntegracionBravero.Dispositivos.XPass2.Estados
{
    internal class DescargandoEventos : EstadoDispositivo
    {
        public DescargandoEventos(Dispositivo dispositivo)
            : base(dispositivo)
        {

        }

        public override void Activar()
        {
            _Dispositivo.IniciarDescargaEventos();
        }

        public override void OnMetodoPeriodico()
        {
            bool existioLectura;
            // A successful call that still returned a reading keeps this state, so the download
            // continues on the next tick, while a failed call switches to error mode.
            if (_Dispositivo.DescargarEventos(out existioLectura))
            {
                if (!existioLectura)
                {
                    _Dispositivo.ActualizarEstado();
                }
            }
            else
            {
                _Dispositivo.ActivarModoError();
            }
        }

        internal override void ActualizarEstado()
        {
            _Dispositivo.Estado = new EnReposo(_Dispositivo);
            var fechaSiguienteDescarga = _Dispositivo.EstablecerSiguienteDescarga();
            _Dispositivo.Notificar(string.Format("Siguiente descarga a las {0}", fechaSiguienteDescarga));
        }
    }
}
