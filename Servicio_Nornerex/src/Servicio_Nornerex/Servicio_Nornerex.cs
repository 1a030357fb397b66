/*
 * Hosts a rounds-control WebSocket endpoint on one static WebSocketServer and closes rounds when a
 * close-round event arrives. The constructor puts its notifiers into static fields of WSBehaviour
 * and ProcesamientoRonda, so connection handlers log through the notifiers of the most recently
 * built service. OnIniciar reads the port, starts or restarts the shared server and registers
 * ControlRondas at "/Snx" once. OnFinalizar only removes that path. OnProcesarEvento counts a
 * round's marks, adds a manual end mark when just one exists, then processes the round and
 * broadcasts an update.
 */
using BD;
using PAComun;
using PAComun.Clases;
using PGNucleo;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Eventos;
using WebSocketSharp;
using WebSocketSharp.Server;
using Servicio_Safenex;

namespace Servicio_Nornerex
{
    public class TipoServicioControlRondas
    {
        public string TablaRonda { get { return _TablaRonda; } }
        public string TablaUsuario { get { return _TablaUsuario; } }

        /// <summary>
        /// A new eight-name array is built on every read of this property.
        /// </summary>
        public string[] _TablasIni { get { return new string[] { "RON_Descarga", "RON_Incidencia", "RON_MarcaPlantilla", "RON_Paso", "RON_Plantilla", "RON_Ronda", "RON_TipoPaso", "RON_RegistroNFC" }; } }
        public string TablaRegistroNFC { get { return _TablaRegistroNFC; } }

        private readonly string _TablaRonda = "RON_Ronda";
        private readonly string _TablaUsuario = "VSNX_Permisos";
        private readonly string _TablaRegistroNFC = "RON_RegistroNFC";
    }

    public class Servicio_Nornerex : PGServicio
    {
        /// <summary>
        /// These statics are shared by every instance, and each constructor call replaces them.
        /// </summary>
        protected static NotificadorInterfaz _Notificador;
        protected static NotificadorServicio _NotificadorServicio;
        /// <summary>
        /// The server outlives OnFinalizar and is reused by the next OnIniciar.
        /// </summary>
        protected static WebSocketServer wssv;
        protected static WebSocket ws;

        public string RutaWebSocket => $"/Snx";

        protected DateTime _FechaSiguienteMigracion = DateTime.Now;
        protected bool tieneLicencia = true;
        private readonly PGLicencia licencia = PGFContenedorServidor.IContenedorServidor.Licencia;

        public Servicio_Nornerex()
            : base()
        {
            _Notificador = new NotificadorInterfaz();
            // The `as` cast leaves Ventana null on the notifier when the window is not an
            // FServicio_Safenex.
            _Notificador.Ventana = Ventana as FServicio_Safenex;
            _NotificadorServicio = new NotificadorServicio();
            _NotificadorServicio.Servicio = this;
            WSBehaviour.notif = _Notificador;
            WSBehaviour.notifServicio = _NotificadorServicio;

            ProcesamientoRonda.notif = _Notificador;
        }

        public override List<Type> ClasesEventoRecepcion => new List<Type> {
            typeof(PGEvento_Timer10s),
            typeof(PGEvento_Timer1m),
            typeof(PGEvento_CerrarRonda)
        };

        public override Image Imagen => PAComun.Properties.Resources.Apartado_Rondas;
        public override string Descripcion => Properties.Resources.ServicioGestionControlRondas;
        public override string Nombre => Properties.Resources.ServicioDeControlRondas;
        public override int IDServicio => 43;
        public override bool RequiereLicencia => true;

        /// <summary>
        /// Yields null when Configuracion is not a ConfiguracionWebsockets.
        /// </summary>
        protected virtual ConfiguracionWebsockets MiConfiguracion => Configuracion as ConfiguracionWebsockets;
        protected override Type ClaseConfiguracion => typeof(ConfiguracionRondas);
        protected override Type ClaseVentana => typeof(FServicio_Safenex);

        protected override void OnIniciar()
        {
            _Notificador.Config = MiConfiguracion;
            int puerto = MiConfiguracion.Puerto;

            // A port of 0 counts as unconfigured; returning here means no server is created and no
            // path is registered.
            if (puerto == 0)
            {
                LogSrv(PAComun.Properties.Resources.NoSeHaConfiguradoElPuerto);
                return;
            }

            // The server is built only when the static field is empty, so a later port change does
            // not rebuild an existing server.
            if (wssv == null)
            {
                wssv = new WebSocketServer(puerto);
                wssv.Start();
            }

            // A server that exists but is not listening is stopped and started again.
            if (!wssv.IsListening)
            {
                wssv.Stop();
                wssv.Start();
            }

            if (wssv.IsListening)
                LogSrv(PAComun.Properties.Resources.ServidorArrancadoCorrectamente);
            else
            {
                LogSrv(PAComun.Properties.Resources.ErrorIniciandoElServidor);
                return;
            }

            // The check keeps repeated starts from registering the same path twice.
            if (!ExisteServicio(RutaWebSocket))
            {
                wssv.AddWebSocketService<ControlRondas>(RutaWebSocket);
            }
        }

        protected override void OnFinalizar()
        {
            // Only the path is removed; the shared server keeps listening.
            if (ExisteServicio(RutaWebSocket))
            {
                wssv.RemoveWebSocketService(RutaWebSocket);
            }
        }

        protected override void OnProcesarEvento(PGEvento evento)
        {
            // The timer events listed in ClasesEventoRecepcion reach this method but are not acted
            // on.
            if (evento is PGEvento_CerrarRonda)
            {
                var ev = (PGEvento_CerrarRonda)evento;
                using (var dbc = new BDDataContext())
                {
                    int marcaciones_inicio_fin = ProcesamientoRonda.GetMarcasInicioFinRonda(dbc, ev.Guid).Count();
                    // With 2 marks the round is processed as is; with 1 an end mark is inserted
                    // first; any other count does nothing.
                    switch (marcaciones_inicio_fin)
                    {
                        case 2:
                            int? idtrab_1 = ProcesamientoRonda.ProcesarRondaFinalizada(dbc, ev.Guid);
                            _NotificadorServicio.EnviarEvento(new PGEvento_InformacionRondaActualizada { IDTrabajador = idtrab_1, RepintarPlano = true });
                            break;
                        case 1:
                            {
                                // The first download row with the same GUID supplies IDPersona for
                                // the inserted mark; if none exists, IDPersona stays null.
                                var marca_fin_activa = dbc.RON_DescargaNFCs.Where(x => x.GUID == ev.Guid).FirstOrDefault();

                                dbc.RON_DescargaNFCs.InsertOnSubmit(new RON_DescargaNFC
                                {
                                    Fecha = ev.Fecha,
                                    GUID = ev.Guid,
                                    Observaciones = "Fin de ronda insertado manualmente",
                                    IDPersona = marca_fin_activa?.IDPersona
                                });
                                // Submitting before ProcesarRondaFinalizada makes the inserted end
                                // mark visible to the same context's queries.
                                dbc.SubmitChanges();

                                int? idtrab_2 = ProcesamientoRonda.ProcesarRondaFinalizada(dbc, ev.Guid);
                                _NotificadorServicio.EnviarEvento(new PGEvento_InformacionRondaActualizada { IDTrabajador = idtrab_2, RepintarPlano = true });
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false while the server has not been created.
        /// </summary>
        protected static bool ExisteServicio(string servicio) => (wssv != null && wssv.WebSocketServices.Paths.Contains(servicio));

        public static void LogSrv(string msg) => LogSrv(msg, null, null);

        /// <summary>
        /// Messages are dropped without error until a notifier has been created.
        /// </summary>
        public static void LogSrv(string msg, string de, string a)
        {
            if (_Notificador != null)
            {
                _Notificador.InsertarMensajeLog(msg, de, a);
            }
        }
    }

    public class ControlRondas : WSNornerex
    {
    }

    public abstract class WSBehaviour : WebSocketBehavior
    {
        public static NotificadorInterfaz notif;
        public static NotificadorServicio notifServicio;

        /// <summary>
        /// TIPO labels this connection as the sender or receiver in log entries.
        /// </summary>
        protected string TIPO;

        protected string _tipo;
        protected string _pass;
        protected string _ip;
        protected string _id;

        public void LogIncoming(string msg)
        {
            LogSrv(msg, TIPO, "Servidor");
        }
        /// <summary>
        /// The message is logged before it is sent to the client.
        /// </summary>
        public void LogOutgoing(string msg)
        {
            LogSrv(msg, "Servidor", TIPO);
            Send(msg);
        }

        protected static void LogSrv(string msg, string de, string a)
        {
            notif?.InsertarMensajeLog(msg, de, a);
        }

        protected void SendDeleteStamp(long stamp)
        {
            Send(stamp.ToString());
        }

        /// <summary>
        /// Keeps the larger value: with stamp 100, "90" leaves 100 and "120" gives 120; text that
        /// is not a long throws ArgumentException.
        /// </summary>
        protected static void UpdateStamp(ref long stamp, string v)
        {
            if (!long.TryParse(v, out long valorLeido))
                throw new ArgumentException();
            stamp = Math.Max(stamp, valorLeido);
        }

        /// <summary>
        /// Reads exactly j lines; empty lines and reads past the end of the stream come back as
        /// null entries.
        /// </summary>
        protected static string[] ReadData(StreamReader reader, int j)
        {
            var ret = new string[j];
            for (int i = 0; i < j; ++i)
                ret[i] = ReadLine(reader);

            return ret;
        }

        protected static DateTime? DateParse(StreamReader reader)
        {
            return DateParse(reader.ReadLine());
        }

        protected static DateTime? DateParse(string line)
        {
            // Unparseable text, year 1 dates and any time on 1970-01-01 all give null, so those
            // dates are treated as missing.
            if (!DateTime.TryParse(line, out DateTime fecha) || fecha.Year < 2 || (fecha.Year == 1970 && fecha.Month == 1 && fecha.Day == 1))
                return null;

            return fecha;
        }

        protected static string ReadLine(StreamReader reader)
        {
            // Null at end of stream and empty lines both map to null.
            var line = reader.ReadLine();
            if (!String.IsNullOrEmpty(line))
                return line;
            return null;
        }

        protected static int? IntParse(StreamReader reader)
        {
            return IntParse(reader.ReadLine());
        }
        protected static int? IntParse(string line)
        {
            if (!int.TryParse(line, out int v))
                return null;
            return v;
        }

        /// <summary>
        /// The string is sent as UTF-8 bytes through the byte[] overload of Send rather than as
        /// text.
        /// </summary>
        protected void SendBuffer(string data)
        {
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(data);
            Send(buffer);
        }

        /// <summary>
        /// The closing side is logged with TIPO as sender and no receiver.
        /// </summary>
        protected override void OnClose(CloseEventArgs e)
        {
            base.OnClose(e);
            LogSrv("Cerrada conexión externa", TIPO, null);
        }

        /// <summary>
        /// Errors are logged as coming from the server.
        /// </summary>
        protected override void OnError(WebSocketSharp.ErrorEventArgs e)
        {
            base.OnError(e);
            LogSrv("ERROR: " + e.Message, "Servidor", null);
        }
    }
}
