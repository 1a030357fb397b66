/*
 * Holds the connection state of one console behind a lock and, on each change, mirrors it to the
 * console log table and the event log. The constructor copies the console's resource id, IP and
 * MAC once, so later changes on the Consola object are not seen here. GetEstadoConsola only reads
 * the stored value, while SetEstadoConsola stores it and then makes two logger calls.
 */
using PGNucleo;
using Servicio_IntegracionNX1071.Comunicacion.Dominio;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Enum;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Shared.Loggers;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion
{
    public class EstadoConexionConsola : IEstadoConexionConsola
    {
        ILoggerEventos _ILogEventos;
        ILoggerConsolas _ILogConsola;

        string _DireccionIP;
        string _DireccionMAC;
        int _IDRecurso;

        public EstadoConexionConsola(ILoggerConsolas log, ILoggerEventos logEventos, Consola consola)
        {
            _ILogConsola = log;
            _ILogEventos = logEventos;

            _IDRecurso = consola.IDRecurso;
            _DireccionIP = consola.DireccionIP;
            _DireccionMAC = consola.DireccionMAC;
        }

        #region Estado de la conexión con la consola

        /// <summary>
        /// Stays SIN_INICIALIZAR until the first SetEstadoConsola call.
        /// </summary>
        private EstadoConexion _Estado = EstadoConexion.SIN_INICIALIZAR;

        private object _LockEstado = new object();

        /// <summary>
        /// Devuelve el estado de la conexión con la consola
        /// </summary>
        public EstadoConexion GetEstadoConsola()
        {
            lock (_LockEstado)
            {
                return _Estado;
            }
        }

        /// <summary>
        /// Establece el estado de la conexión con la consola
        /// </summary>
        public void SetEstadoConsola(EstadoConexion estado)
        {
            // Only the assignment is locked; both logger calls run after the lock is released, so
            // readers in GetEstadoConsola do not wait on them.
            lock (_LockEstado)
            {
                _Estado = estado;
            }

            //Se actualiza el estado en la tabla LOGCONSOLAS
            _ILogConsola.ActualizarEstadoConsola(_IDRecurso, estado.ToStringTrans());

            _ILogEventos.MensajeInformacion(_DireccionIP, _DireccionMAC, $"Actualizando el estado de la consola a {estado.ToStringTrans()}", "0x000060");
        }

        #endregion
    }
}
