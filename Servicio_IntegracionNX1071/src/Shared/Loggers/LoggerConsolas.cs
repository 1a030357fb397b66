/*
 * Forwards console list updates to the service window, each wrapped in an Action passed to the
 * window's Invoke. Every method does nothing when no window was given, so callers need no null
 * check of their own.
 */
using System;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.View;

namespace Servicio_IntegracionNX1071.Shared.Loggers
{
    internal class LoggerConsolas : ILoggerConsolas
    {
        private FServicioIntegracion_NX1071 _Ventana;

        /// <summary>
        /// A null window is allowed and turns every method into a no-op.
        /// </summary>
        public LoggerConsolas(FServicioIntegracion_NX1071 ventana)
        {
            _Ventana = ventana;
        }

        public void ActualizarEstadoConsola(int idConsola, string estado)
        {
            if (_Ventana != null)
                _Ventana.Invoke(new Action(() => { _Ventana.ActualizarEstadoConsola(idConsola, estado); }));
        }

        public void ActualizarInfoConsola(Consola consola)
        {
            if (_Ventana != null)
                _Ventana.Invoke(new Action(() => { _Ventana.ActualizarInfoConsola(consola); }));
        }

        public void ActualizarTipoEquipo(int idConsola, string tipoEquipo)
        {
            if (_Ventana != null)
                _Ventana.Invoke(new Action(() => { _Ventana.ActualizarTipoEquipo(idConsola, tipoEquipo); }));
        }

        public void ActualizarTrabajadorLogado(int idConsola, string nombre)
        {
            if (_Ventana != null)
                _Ventana.Invoke(new Action(() => { _Ventana.ActualizarTrabajadorLogado(idConsola, nombre); }));
        }

        public void EliminarConsola(int idConsola)
        {
            if (_Ventana != null)
                _Ventana.Invoke(new Action(() => { _Ventana.EliminarConsola(idConsola); }));
        }

        public void EliminarTodasConsolas()
        {
            if (_Ventana != null)
                _Ventana.Invoke(new Action(() => { _Ventana.LimpiarListaConsolas(); }));
        }

        public void NuevaConsola(Consola consola)
        {
            if (_Ventana != null)
                _Ventana.Invoke(new Action(() => { _Ventana.NuevaConsola(consola); }));
        }
    }
}
