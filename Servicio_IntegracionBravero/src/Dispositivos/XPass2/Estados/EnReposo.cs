/*
 * Idle device state that checks both schedules on every tick and leaves idle once a user update or
 * an event download is due.
 */
using System;

namespace Servicio_IntegracionBravero.Dispositivos.XPass2.Estados
{
    internal class EnReposo : EstadoDispositivo
    {
        public EnReposo(Dispositivo dispositivo)
            : base(dispositivo)
        {

        }

        public override void OnMetodoPeriodico()
        {
            _Dispositivo.ActualizarEstado();
        }

        internal override void ActualizarEstado()
        {
            // The update check comes first, so when both dates have passed the user refresh from
            // the database runs and the download waits; if neither has passed, the state is
            // unchanged.
            if (_Dispositivo.ObtenerSiguienteFechaActualizacion() < DateTime.Now)
            {
                _Dispositivo.Estado = new LeyendoUsuariosBaseDatos(_Dispositivo);
            }
            else if(_Dispositivo.ObtenerSiguienteFechaDescarga() < DateTime.Now)
            {
                _Dispositivo.Estado = new DescargandoEventos(_Dispositivo);
            }
        }
    }
}
