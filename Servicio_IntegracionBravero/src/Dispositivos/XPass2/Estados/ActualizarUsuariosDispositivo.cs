/*
 * Device state that pushes users to the device on each tick through the shared success-or-error
 * helper. On success it leaves the state by setting the device clock, configuring the relay from
 * the device's access list, returning to EnReposo, and then scheduling and announcing the next
 * update time.
 */
using System;

namespace Servicio_IntegracionBravero.Dispositivos.XPass2.Estados
{
    internal class ActualizarUsuariosDispositivo : EstadoDispositivo
    {
        public ActualizarUsuariosDispositivo(Dispositivo dispositivo)
            : base(dispositivo)
        {
        }

        public override void OnMetodoPeriodico()
        {
           MetodoPeriodicoComun(_Dispositivo.ActualizarUsuariosDispositivo());
        }

        internal override void ActualizarEstado()
        {
            _Dispositivo.PonerEnHora();
            _Dispositivo.ConfigurarRele(_Dispositivo.Accesos);
            _Dispositivo.Estado = new EnReposo(_Dispositivo);
            _Dispositivo.EstablecerSiguienteFechaActualizacion();
            DateTime fechaSiguienteActualizacion = _Dispositivo.ObtenerSiguienteFechaActualizacion();
            _Dispositivo.Notificar(string.Format("Siguiente actualización a las {0}", fechaSiguienteActualizacion));

        }
    }
}
