/*
 * Writes service events to the window's log list, one TipoEventoLog level per method, each through
 * the window's Invoke. Exceptions are also sent to PGNucleo.PGLog, and that call does not depend
 * on the window, so exceptions are recorded either way.
 */
using System;
using Servicio_IntegracionNX1071.View;
using Servicio_IntegracionNX1071.View.Enum;

namespace Servicio_IntegracionNX1071.Shared.Loggers
{
    public class LoggerEventos : ILoggerEventos
    {
        private FServicioIntegracion_NX1071 _Ventana;

        public LoggerEventos(Servicio_IntegracionNX1071 servicio)
        {
            // The as cast leaves _Ventana null when the service's Ventana is missing or of another
            // type; then only exceptions are recorded.
            _Ventana = servicio.Ventana as FServicioIntegracion_NX1071;
        }

        public void MensajeAtencion(string ip, string mac, string mensaje, string codigoMensaje)
        {
            if (_Ventana != null)
                _Ventana.Invoke(new Action(() => { _Ventana.NuevoMensajeLog(ip, mac, mensaje, codigoMensaje, TipoEventoLog.ATENCION); }));
        }

        public void MensajeDebug(string ip, string mac, string mensaje, string codigoMensaje)
        {
            if (_Ventana != null)
                _Ventana.Invoke(new Action(() => { _Ventana.NuevoMensajeLog(ip, mac, mensaje, codigoMensaje, TipoEventoLog.DEBUG); }));
        }

        public void MensajeError(string ip, string mac, string mensaje, string codigoMensaje)
        {
            if (_Ventana != null)
                _Ventana.Invoke(new Action(() => { _Ventana.NuevoMensajeLog(ip, mac, mensaje, codigoMensaje, TipoEventoLog.ERROR); }));
        }

        public void MensajeExcepcion(string ip, string mac, string mensaje, string codigoMensaje, Exception excepcion)
        {
            // Called before the window check, so it runs even without a window.
            PGNucleo.PGLog.LogError(mensaje, excepcion);
            if (_Ventana != null)
                _Ventana.Invoke(new Action(() =>
                {
                    // Three entries share one code: the caller's text, then the exception message,
                    // then its stack trace.
                    _Ventana.NuevoMensajeLog(ip, mac, mensaje, codigoMensaje, TipoEventoLog.ERROR);
                    _Ventana.NuevoMensajeLog(ip, mac, excepcion.Message, codigoMensaje, TipoEventoLog.ERROR);
                    _Ventana.NuevoMensajeLog(ip, mac, excepcion.StackTrace, codigoMensaje, TipoEventoLog.ERROR);
                }));
        }

        public void MensajeInformacion(string ip, string mac, string mensaje, string codigoMensaje)
        {
            if (_Ventana != null)
                _Ventana.Invoke(new Action(() => { _Ventana.NuevoMensajeLog(ip, mac, mensaje, codigoMensaje, TipoEventoLog.INFO); }));
        }

        /// <summary>
        /// Controls whether the window shows DEBUG entries.
        /// </summary>
        public void MostrarMensajesDebug(bool mostrar)
        {
            if (_Ventana != null)
                _Ventana.Invoke(new Action(() => { _Ventana.SetMostrarMensajeDebug(mostrar); }));
        }
    }
}
