/*
 * Runs a WebSocket server on the configured port and a WebSocket client that connects to a remote
 * peer, with per-product table names supplied by a TipoServicio. OnIniciar starts the shared
 * server, and InitCliente connects out with identifying cookies. Binary data received from the
 * peer is loaded into the database, and local data is then sent back. A numeric text message
 * instead deletes change rows up to that stamp. The server, client socket and notifier are static,
 * so every instance shares them, and all logging goes through the notifier to the window.
 */
using BD;
using PAComun;
using PAComun.Clases;
using PGNucleo;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using static PAComun.Properties.Resources;

namespace Servicio_Websockets
{
    /// <summary>
    /// Supplies the table, view and column names that are handed to UtilsDB, plus the path the
    /// WebSocket service is published under. Subclasses only return constants.
    /// </summary>
    public abstract class TipoServicio
    {
        protected TipoServicio() { }

        /// <summary>
        /// This is evaluated once, when the class is first used, and is shared by every subclass.
        /// </summary>
        public static PGLicencia licencia = PGLicencia.DeBD(false, false);
        public abstract string _TablaEmpresa { get; }
        public abstract string _TablaDatosCliente { get; }
        public abstract string _TablaDatosPistola { get; }
        public abstract string _TablaLogBorrar { get; }
        public abstract string _IdLogBorrar { get; }
        public abstract string[] _TablasIni { get; }
        public abstract string[] _CamposCliente { get; }
        public abstract string[] _CamposPistola { get; }
        public abstract string servicio { get; }
        public abstract string _TablaEstado { get; }
        public abstract string _TablaPermisosPistola { get; }
        public abstract string[] _CamposPermisosPistola { get; }
        public abstract string _TablaUsuariosPistola { get; }
        public abstract string[] _CamposUsuariosPistola { get; }
    }

    public class TipoServicioLavanderias : TipoServicio
    {
        #region Abstract
        public override string _TablaDatosCliente => "LAV_Prenda";
        /// <summary>
        /// Each read builds a new array, so a caller that changes the result does not affect later
        /// reads.
        /// </summary>
        public override string[] _CamposCliente => new string[] { "IdTag", "IDEmpresa", "IdColor", "IdTemporada", "IdTipoLavado", "IdTipoPlanchado", "IdTipoPrenda", "IdTipoSecado", "NumLavados", "IdTalla", "FechaCompra", "FechaRegistro", "stamp" };
        public override string _TablaDatosPistola => "VLAV_Prenda";
        public override string[] _CamposPistola => new string[] { "IdTag", "Id", "IDEmpresa", "IdColor", "IdTemporada", "IdTipoLavado", "IdTipoPlanchado", "IdTipoPrenda", "IdTipoSecado", "NumLavados", "NumLavadosCiclo", "IdEstado", "IdTalla", "CodigoColor", "IdPropietario", "Propietario", "Situacion", "CodigoClasificacion", "FechaCompra", "FechaRegistro", "SituacionEspecial", "stamp", "Perdida", "IDPlaza", "IDPlazaReposo" };
        public override string _TablaEmpresa => "LAV_Empresa";
        public override string _TablaLogBorrar => "LAV_TagBorrado";
        public override string _IdLogBorrar => "IdTag";
        public override string _TablaEstado => "LAV_TipoAntenaLog";
        public override string[] _TablasIni => new string[] { "ID", "LAV_Talla", "LAV_Temporada", "LAV_Color", "LAV_TipoPrenda", "LAV_TipoLavado", "LAV_TipoPlanchado", "LAV_TipoSecado", "VLAV_Plaza", "PLA_Plaza" };
        /// <summary>
        /// This is both the server path that OnFinalizar looks for and the suffix of the client URL
        /// built in InitCliente.
        /// </summary>
        public override string servicio => "/Lav";
        public override string _TablaPermisosPistola => "VLAV_Permiso";
        public override string[] _CamposPermisosPistola => new string[] { "Id", "NombreCompleto", "PIN", "Permisos" };
        public override string _TablaUsuariosPistola => "VLAV_Persona";
        public override string[] _CamposUsuariosPistola => new string[] { "Id", "NombreCompleto" };
        #endregion
    }

    public abstract class Servicio_Websockets : PGServicio
    {
        #region variables y abstract
        protected abstract TipoServicio tipoServicio { get; }

        /// <summary>
        /// These are shared across instances. Each new instance replaces _Notificador, and wssv
        /// survives restarts so that OnIniciar can reuse it.
        /// </summary>
        protected static NotificadorInterfaz _Notificador;
        protected static WebSocketSharp.Server.WebSocketServer wssv;
        protected static WebSocketSharp.WebSocket ws;

        protected override abstract void OnProcesarEvento(PGEvento evento);
        public override abstract List<Type> ClasesEventoRecepcion { get; }
        public override abstract Image Imagen { get; }
        public override abstract string Descripcion { get; }
        public override abstract string Nombre { get; }
        public override abstract int IDServicio { get; }
        #endregion

        #region logs
        public static void LogSrv(string msg)
        {
            LogSrv(msg, null, null);
        }
        /// <summary>
        /// This does nothing until a notifier exists, and the notifier in turn skips when it has no
        /// window.
        /// </summary>
        public static void LogSrv(string msg, string de, string a)
        {
            if (_Notificador != null)
            {
                _Notificador.InsertarMensajeLog(msg, de, a);
            }
        }

        /// <summary>
        /// The Cliente value is logged as the sender and the configured remote IP as the receiver.
        /// </summary>
        public void LogClient(string msg)
        {
            LogSrv(msg, Cliente, MiConfiguracion.IpCliente);
        }

        #endregion

        #region enviar datos atras
        /// <summary>
        /// The message is sent only while the client socket exists and is open; otherwise it is
        /// dropped without a log. The log line is written from the completion callback, whatever
        /// the result.
        /// </summary>
        public void SendClient(string msg)
        {
            if (ws != null && ws.IsAlive)
            {
                ws.SendAsync(msg, res => LogClient(msg));
            }
        }

        public void SendClient(byte[] msg, string log)
        {
            if (ws != null && ws.IsAlive)
            {
                // Only the given label is logged, never the raw bytes, and nothing is logged when
                // the label is empty.
                ws.SendAsync(msg, res => { if (!string.IsNullOrEmpty(log)) LogClient(log); });
            }
        }
        #endregion

        protected bool tieneLicencia = true;

        /// <summary>
        /// InitCliente sets this to five seconds after it starts connecting.
        /// </summary>
        protected DateTime _FechaSiguienteMigracion = DateTime.Now;

        #region constructores
        protected Servicio_Websockets()
        {
            // If Ventana is not an FServicioWebsockets, the cast yields null and every log call
            // becomes a no-op.
            _Notificador = new NotificadorInterfaz
            {
                Ventana = Ventana as FServicioWebsockets
            };
        }
        #endregion

        #region constantes y propiedades
        protected virtual ConfiguracionWebsockets MiConfiguracion => Configuracion as ConfiguracionWebsockets;

        public override bool RequiereLicencia => true;

        protected override Type ClaseConfiguracion => typeof(ConfiguracionWebsockets);
        #endregion

        #region parada y caida
        /// <summary>
        /// Only this service's path is removed; the server keeps listening and stays in the static
        /// field.
        /// </summary>
        protected override void OnFinalizar()
        {
            if (ExisteServicio(tipoServicio.servicio))
            {
                wssv.RemoveWebSocketService(tipoServicio.servicio);
            }
        }

        protected static bool ExisteServicio(string servicio)
        {
            return wssv != null && wssv.WebSocketServices.Paths.Contains(servicio);
        }
        protected override Type ClaseVentana => typeof(FServicioWebsockets);
        #endregion

        #region arrancada
        protected override void OnIniciar()
        {
            // These are assigned before the port check, so the company id and notifier config are
            // set even when no server starts.
            _Notificador.Config = MiConfiguracion;
            UtilsDB._IdEmpresa = MiConfiguracion.IDEmpresa;
            int puerto = MiConfiguracion.Puerto;
            // A port of 0 means unconfigured: the method logs and returns, and no server is
            // created.
            if (puerto == 0)
            {
                LogSrv(NoSeHaConfiguradoElPuerto);
                return;
            }
            // Si ya estaba levantado
            if (wssv != null && wssv.IsListening)
            {
                return;
            }
            wssv = new WebSocketSharp.Server.WebSocketServer(puerto);
            wssv.Start();
            // The result of Start is checked through IsListening so that either outcome is logged.
            if (wssv.IsListening)
            {
                LogSrv(ServidorArrancadoCorrectamente);
            }
            else
            {
                LogSrv(ErrorIniciandoElServidor);
            }
        }
        #endregion

        protected void InitCliente()
        {
            ws = new WebSocketSharp.WebSocket(string.Concat("ws://", MiConfiguracion.IpCliente, ":", MiConfiguracion.ClientePuerto, tipoServicio.servicio))
            {
                Compression = WebSocketSharp.CompressionMethod.Deflate
            };
            ws.OnMessage += (sender, e) => OnMessageCliente(e);
            ws.OnError += (sender, e) => LogSrv("Error: " + e.Message, "Cliente", null);
            ws.OnOpen += (sender, e) => LogClient("Abierta conexión con servidor remoto");
            ws.OnClose += (sender, e) => LogClient("Cerrada conexión con servidor remoto");
            // The cookies identify this connection to the peer by type, IP, user and password.
            ws.SetCookie(new WebSocketSharp.Net.Cookie("TIPO", "CLIENT"));
            ws.SetCookie(new WebSocketSharp.Net.Cookie("IP", MiConfiguracion.IpCliente));
            ws.SetCookie(new WebSocketSharp.Net.Cookie("ID", MiConfiguracion.Usuario));
            ws.SetCookie(new WebSocketSharp.Net.Cookie("PASS", MiConfiguracion.ClientePass));
            // The call returns at once, and the outcome arrives through the OnOpen, OnError and
            // OnClose handlers above.
            ws.ConnectAsync();
            _FechaSiguienteMigracion = DateTime.Now.AddSeconds(5);
        }

        protected void OnMessageCliente(WebSocketSharp.MessageEventArgs e)
        {
            if (e.IsText)
            {
                string msg = e.Data;
                // Buscar si es un texto con el stamp del registro a borrar
                if (long.TryParse(msg, out long stamp))
                {
                    string sql = $"delete from lav_cambioscliente where stamp<={stamp}";
                    using (BDDataContext bd = new BDDataContext())
                    {
                        try
                        {
                            bd.EjecutarConsultaSQL(sql);
                            LogClient("Limpieza finalizada");
                            return;
                        }
                        catch
                        {
                            LogClient("Error borrando datos de creación desde cliente");
                            return;
                        }
                    }
                }
                // Any other text is only logged, with the remote IP as the sender.
                LogSrv(msg, MiConfiguracion.IpCliente, "Cliente");
            }
            if (e.IsBinary)
            {
                try
                {
                    // This runs only for binary frames. Any exception skips the config save and
                    // the reply, and the full exception text is logged.
                    UtilsDB.CUD resref = UtilsDB.LeeDatosIni(LogClient, e.RawData, tipoServicio, tieneLicencia);
                    LogSrv($"Registros creados: {resref.create}, actualizados: {resref.update}, borrados: {resref.delete}");
                    // rowcolumn only moves forward: a stored 120 and a received 90 keep 120.
                    if (MiConfiguracion.rowcolumn < resref.rowcolumn)
                    {
                        MiConfiguracion.rowcolumn = resref.rowcolumn;
                    }
                    MiConfiguracion.IDEmpresa = UtilsDB._IdEmpresa;
                    // The updated configuration is persisted before local data is sent back to the
                    // peer.
                    EscribirConfiguracionBD();
                    EnviarDatosCliente(UtilsDB._IdEmpresa);
                }
                catch (Exception ex)
                {
                    LogSrv("Error cargando datos: " + ex, MiConfiguracion.IpCliente, "Cliente");
                }
            }
        }

        private void EnviarDatosCliente(int idempresa)
        {
            // The payload is char code 3 followed by the table text, encoded as UTF-8 and sent
            // synchronously.
            StringBuilder sb = new StringBuilder(char.ConvertFromUtf32(3));
            sb.Append(GetIniDataCliente(idempresa));
            byte[] ba = Encoding.UTF8.GetBytes(sb.ToString());
            ws.Send(ba);
        }

        private StringBuilder GetIniDataCliente(int idEmpresa)
        {
            // The deletion log is placed before the client data table, both filtered by the
            // company and tagged CLIENT.
            StringBuilder sb = UtilsDB.TextoTablas(new string[] { tipoServicio._TablaLogBorrar }, idEmpresa, "CLIENT", true, true);
            sb.Append(UtilsDB.TextoTablas(new string[] { tipoServicio._TablaDatosCliente }, idEmpresa, "CLIENT", true, false));
            return sb;
        }

        protected bool HayCliente()
        {
            // This is true only when the server exists, the password, IP and user are non-empty,
            // and the port is set and above 0; a null or 0 port gives false.
            return wssv != null && !string.IsNullOrEmpty(MiConfiguracion.ClientePass) && !string.IsNullOrEmpty(MiConfiguracion.IpCliente)
                && !string.IsNullOrEmpty(MiConfiguracion.Usuario) && MiConfiguracion.ClientePuerto.HasValue && MiConfiguracion.ClientePuerto > 0;
        }

    }
}
