/*
 * Subscribes VServidor's handlers to the events of the _Virdi server object: terminal connection,
 * user count, list, data, add and delete, access-log count and entries, real-time punches and
 * firmware version.
 */
namespace LectorHuellaVirdiLib
{
    public partial class VServidor
    {
        /// <summary>
        /// Joins the UCSAPI server's events to their handlers.
        /// </summary>
        private void RegitrarEventos()
        {
            // Every += adds another handler, so running RegitrarEventos twice would make each
            // handler run twice per event.
            _Virdi.EventTerminalConnected += OnConectarDispositivo;
            _Virdi.EventGetUserCount += OnRecibirNumeroUsuarios;
            _Virdi.EventGetUserInfoList += OnRecibirListaUsuarios;
            _Virdi.EventGetUserData += OnRecibirUsuario;
            _Virdi.EventAddUser += OnRecibirAltaUsuario;
            _Virdi.EventDeleteUser += OnRecibirBajaUsuario;
            _Virdi.EventGetAccessLogCount += OnRecibirNumeroFichajesSinDescargar;
            _Virdi.EventGetAccessLog += OnRecibirFichaje;
            _Virdi.EventRealTimeAccessLog += OnFichajeTiempoReal;
            _Virdi.EventFirmwareVersion += OnRecibirVersion;
        }
    }
}
