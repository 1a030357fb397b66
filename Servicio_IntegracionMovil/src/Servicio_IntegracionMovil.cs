/*
 * Runs a hosted service that keeps a list of active alarms, serves a REST interface on a local
 * port and pushes alarm JSON messages to Android devices over HTTP. Server events drive it: new
 * and finished alarm actions create or update records in listaAlarmas through createAlarm, and a
 * device-notification event turns resource IDs into device tokens, records them against the alarm
 * and posts one message per token. A timer event counts ticks and, after 30, sends a restart
 * request for this service. OnIniciar must create the notifier before starting the web host, which
 * receives it, and then asks for pending alarms; OnFinalizar aborts the host. Messages are built
 * as nested ClaveValor lists and turned into JSON text by jsonFormatter and jsonFormatterArray,
 * with the whole stored alarm list embedded in each message.
 */
using BD;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography.X509Certificates;
using System.Security.Policy;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Text;
using System.Web;
using System.Web.Util;
using Eventos;
using PAComun;
using PAComun.SistemaAvisos;
using PAComun.ServicioAlarmas;
using PAComun.ServicioIntegracionMovil;
using PAComun.Clases;
using PAComun.ConfiguracionRecursosXML;
using PGNucleo;

namespace Servicio_IntegracionMovil
{
        /// <summary>
        /// Service object that the server starts, feeds events to and stops; alarm records and
        /// device tokens live in listaAlarmas, which is emptied on every start.
        /// </summary>
        public class Servicio_IntegracionMovil : PGServicio
        {
                #region Variables & Constantes
                
                /// <summary>
                /// Host URL prefix; ConectarWebService appends the configured port and a trailing
                /// slash, so port 8080 gives this prefix followed by "8080/".
                /// </summary>
                private string _UrlServidorPRE = "http://localhost:";
                /// <summary>
                /// Stays null until a start succeeds; FinalizarWebService aborts it when the
                /// service stops.
                /// </summary>
                private WebServiceHost _WebServiceHost;
                
                /// <summary>
                /// Sent by notify as the Sender header of every push request.
                /// </summary>
                private const string _SenderID = "YOUR_GCM_SENDER_ID";
                /// <summary>
                /// Sent by notify as the Authorization key of every push request.
                /// </summary>
                private static string _AuthInfo = "YOUR_GCM_SERVER_KEY";

                /// <summary>
                /// Created in OnIniciar around the service window; every progress line written by
                /// this class goes through SetEvento.
                /// </summary>
                public NotificadorInterfaz _Notificador;

                /// <summary>
                /// Counts timer events since the last restart request; goes back to 0 each time it
                /// reaches TIEMPO_RESET_WEBSERVICE.
                /// </summary>
                private int _ContadorTimerResetWebService = 0;
                private const int TIEMPO_RESET_WEBSERVICE = 30;

                /// <summary>
                /// Stored alarm records and the device tokens of each alarm, both keyed by the
                /// alarm ID as a string.
                /// </summary>
                ListaAlarmas listaAlarmas = new ListaAlarmas();

                #endregion

                #region Atributos PGResursos

                /// <summary>
                /// Fixed identifier of this service, also copied into the restart request sent from
                /// the timer branch.
                /// </summary>
                public override int IDServicio { get { return 37; } }

                public override string Nombre { get { return Properties.Resources.ServicioDeRecepcionDeAlarmasAndroid; } }

                public override string Descripcion { get { return Properties.Resources.ServicioQuePermiteRecibirAlarmasEnLosDispositivosAndroidQueTenganInstaladaLaAplicacionDeRecepcionDeAlarmas; } }

                public override System.Drawing.Image Imagen { get { return PAComun.Properties.Resources.Servicio_AlarmasAndroid; } }

                /// <summary>
                /// A new list is built on every read; OnProcesarEvento has one branch for each of
                /// these five types.
                /// </summary>
                public override List<Type> ClasesEventoRecepcion
                {
                        get
                        {
                                return new List<Type>() 
                                { 
                                        typeof(SAEvento_NuevaAccionPendiente),
                                        typeof(SAEvento_AccionRealizada),
                                        typeof(NotificarAlarmaEnDispositivoAndroid),
                                        typeof(PAEvento_RecursoModificado),
                                        typeof(PGEvento_Timer1m)
                                };
                        }
                }

                public override bool RequiereLicencia { get { return false; } }

                protected override Type ClaseVentana { get { return typeof(FServicioIntegracionMovil); } }

                protected override Type ClaseConfiguracion { get { return typeof(ConfiguracionServicioIntegracionMovil); } }

                /// <summary>
                /// The as-cast yields null if the configuration is of another type; reading Puerto
                /// then throws inside ConectarWebService's try, so the host is not started.
                /// </summary>
                ConfiguracionServicioIntegracionMovil MiConfiguracion
                {
                        get
                        {
                                return (this.Configuracion as ConfiguracionServicioIntegracionMovil);
                        }
                }

                #endregion

                /// <summary>
                /// Order matters: the notifier must exist before the host starts, and the
                /// pending-alarm request goes out only after the lists have been emptied.
                /// </summary>
                protected override void OnIniciar()
                {
                        // startHttpServer hands _Notificador to the REST service object, so
                        // creating it after ConectarWebService would leave that object holding
                        // null.
                        this._Notificador = new NotificadorInterfaz(this.Ventana as FServicioIntegracionMovil);
                        // Clearing both lists means a restart begins with no alarms or tokens
                        // until new events arrive.
                        this.listaAlarmas.clearAlarmsList();
                        this.listaAlarmas.clearTokensList();
                        this._Notificador.SetEvento("Iniciando el servicio de notificación Android");
                        this.ConectarWebService();
                        this.pedirAlarmas();
                }

                protected override void OnFinalizar()
                {
                        this.FinalizarWebService();
                }

                /// <summary>
                /// Dispatches on event type; events of any other type fall through with no effect.
                /// </summary>
                protected override void OnProcesarEvento(PGEvento evento)
                {
                        // EVENTO: NUEVA ACCION DE ALARMA
                        if (evento is SAEvento_NuevaAccionPendiente)
                        {
                                SAEvento_NuevaAccionPendiente e = (SAEvento_NuevaAccionPendiente)evento;

                                // ignoramos si la alarma no esta asociada a una zona
                                if (!e.Aviso.IDZona.HasValue)
                                        return;

                                // Tipo: Alarma
                                if (e.Aviso.IDTipoAviso == (int)SATipoAviso.Alarm)
                                {
                                        List<ClaveValor> json = new List<ClaveValor>();

                                        // nueva alarma
                                        if (e.AccionPendiente.IDTipoAccion == (int)SATipoAccion.NuevaAccionPendiente)
                                        {
                                                // State 0 marks an open alarm; it is only stored
                                                // here, and devices get it when a
                                                // NotificarAlarmaEnDispositivoAndroid event names
                                                // them.
                                                json = this.createAlarm(e.AccionPendiente.DisparoAviso, e.Aviso, 0);
                                                this.listaAlarmas.insertOrUpdateAlarm(json);
                                                this._Notificador.SetEvento("Evento SAEvento_NuevaAccionPendiente: Creando nueva alarma con ID " + e.Aviso.IDAviso);

                                        }
                                        // cualquier otra accion finaliza el aviso
                                        else
                                        {
                                                // Any action type other than a new pending action
                                                // closes the alarm, sending state 1 to its recorded
                                                // devices.
                                                this.GestionarAvisoFinalizado(e.AccionPendiente.DisparoAviso, e.Aviso);
                                        }
                                }
                        }
                        // EVENTO: ACCION DE ALARMA REALIZADA
                        else if (evento is SAEvento_AccionRealizada)
                        {
                                SAEvento_AccionRealizada e = (SAEvento_AccionRealizada)evento;

                                // Tipo: Alarma
                                if (e.Aviso.IDTipoAviso == (int)SATipoAviso.Alarm)
                                {
                                        // A performed action on an alarm closes it the same way as
                                        // in the branch above.
                                        this.GestionarAvisoFinalizado(e.AccionRealizada.DisparoAviso, e.Aviso);
                                }


                        }
                        // EVENTO: NOTIFICAR ALARMA ANDROID
                        else if (evento is NotificarAlarmaEnDispositivoAndroid)
                        {
                                NotificarAlarmaEnDispositivoAndroid e = (NotificarAlarmaEnDispositivoAndroid)evento;

                                List<int> dispositivos = e.IDDispositivos;
                                int idAviso = e.IDAviso;
                                // Looks up the record stored earlier under the warning ID; this
                                // record becomes the "alarm" object of each message.
                                List<ClaveValor> alarmData = listaAlarmas.getAlarm(idAviso.ToString());

                                // Device resource IDs are mapped to their non-empty tokens; IDs
                                // without a readable configuration are dropped.
                                List<string> tokens = getDispositivos(dispositivos);

                                this._Notificador.SetEvento("Evento NotificarAlarmaEnDispositivoAndroid: Notificando alarma " + e.IDAviso.ToString());

                                // Tokens are recorded against the alarm so that closing it later
                                // can reach the same devices.
                                listaAlarmas.instertTokens(tokens, idAviso.ToString());

                                foreach (string token in tokens)
                                {
                                        if (!token.Equals(""))
                                        {

                                                this._Notificador.SetEvento(string.Format("Notificar aviso {0} al dispositivo {1}", idAviso, this.GetDispositivoByToken(token)));

                                                // Returns null for an empty token, and the null
                                                // check below then skips sending.
                                                string msg = this.writeAlarmMessage(alarmData, token);

                                                if (msg != null)
                                                {
                                                        // The returned status text is not used; a failed
                                                        // send only shows up on the console through notify.
                                                        Servicio_IntegracionMovil.notify(msg);
                                                        this._Notificador.SetEvento(string.Format("Notificación ok"));
                                                }
                                        }
                                }
                        }
                        // EVENTO: RECURSO MODIFICADO
                        else if (evento is PAEvento_RecursoModificado)
                        {
                                PAEvento_RecursoModificado e = evento as PAEvento_RecursoModificado;

                                // Tipo recurso: Dispositivo Android
                                if (e.IDTipoRecurso == (int)BD.Enumerados.EnumTiposRecurso.Dispositivo_Android)
                                {
                                        _ = e.AccionRealizada;
                                }
                        }
                        else if (evento is PGEvento_Timer1m)
                        {
                                // With one event per tick, the 30th tick moves the counter from 29
                                // to 30, sends the restart request and starts counting again from
                                // 0.
                                _ContadorTimerResetWebService += 1;
                                if (_ContadorTimerResetWebService >= TIEMPO_RESET_WEBSERVICE)
                                {
                                        _ContadorTimerResetWebService = 0;
                                        var evt = new PGEvento_ReiniciarServicio();
                                        evt.IDServicio = this.IDServicio;
                                        // The restart request carries this service's own
                                        // IDServicio so the server knows which service to restart.
                                        this.Servidor.EnviarEvento(this, evt);
                                }
                        }
                }

                /// <summary>
                /// Scans every Android device resource and returns the name of the first whose
                /// configured token matches; with no match the token itself is returned, so the log
                /// line always has some text.
                /// </summary>
                private String GetDispositivoByToken(string token)
                {
                        using (BDDataContext bd = new BDDataContext())
                        {
                                foreach (var recurso in bd.REC_Recursos.Where(x => x.IDTipoRecurso == (int)BD.Enumerados.EnumTiposRecurso.Dispositivo_Android))
                                {
                                        // Resources whose configuration reads as null are skipped
                                        // rather than failing the scan.
                                        DispositivoAndroid configuracion = (DispositivoAndroid)recurso.LeerConfiguracion();
                                        if (configuracion != null && configuracion.Android_Token == token)
                                                return recurso.Nombre;
                                }


                                return token;
                        }


                }

                /// <summary>
                /// Builds the local URL from the configured port and starts the REST host; any
                /// exception, including a missing configuration, is only written to the console and
                /// the service keeps running without a host.
                /// </summary>
                private void ConectarWebService()
                {
                        try
                        {
                                string urlkeystore = _UrlServidorPRE + MiConfiguracion.Puerto + "/";
                                _WebServiceHost = Servicio_IntegracionMovil.startHttpServer(urlkeystore, this, _Notificador);

                                if (_WebServiceHost != null)
                                        Console.WriteLine("HttpServer launched");
                                else
                                        Console.WriteLine("HttpServer launching Error");


                                // Publishes this instance through the static Routing class once
                                // the host start has returned without throwing.
                                Routing.servicio = this;

                        }
                        catch (Exception ex)
                        {
                                Console.WriteLine("Exception in server launching: " + ex.Message);
                        }
                }

                private void FinalizarWebService()
                {
                        // The host is null if starting it failed or was never attempted.
                        // Abort, not Close: under Mono a Close that comes just after the host opened (a restart
                        // right after a start) is lost by its listener thread and waits out the one-minute CloseTimeout
                        // on the server's event thread.
                        if (_WebServiceHost != null)
                                _WebServiceHost.Abort();
                }

                /// <summary>
                /// Lets other code in this assembly send events to the server with this service as
                /// sender; pedirAlarmas uses it.
                /// </summary>
                internal void EnviarEvento(PGEvento evento)
                {
                        this.Servidor.EnviarEvento(this, evento);
                }

                /// <summary>
                /// Closes an alarm: stores its state-1 record and pushes it to every token recorded
                /// for the shot's ID.
                /// </summary>
                private void GestionarAvisoFinalizado(SADisparoAviso disparo, SAAviso aviso)
                {
                        // State 1 marks the alarm as finished for the devices.
                        List<ClaveValor> json = this.createAlarm(disparo, aviso, 1);

                        // insertOrUpdateAlarm replaces the open record, so later messages list the
                        // alarm as finished.
                        listaAlarmas.insertOrUpdateAlarm(json);

                        // obtenemos los dispositivos a los que etiene que llegar la alarma
                        List<string> tokens = listaAlarmas.getTokens(disparo.IDDisparoAviso.ToString());
                        foreach (string token in tokens)
                        {
                                notify(writeAlarmMessage(json, token));
                                this._Notificador.SetEvento(string.Format("Notificando aviso finalizado ({0}) al dispositivo {1}", disparo.IDDisparoAviso, this.GetDispositivoByToken(token)));




                        }

                        if (json.Count <= 0)
                                listaAlarmas.delete(disparo.IDDisparoAviso.ToString(), true);
                }

                /// <summary>
                /// A single RestAlarmsServices instance is given the service and notifier and then
                /// serves every request to the URL over a WebHttpBinding endpoint.
                /// </summary>
                private static WebServiceHost startHttpServer(string url, PGServicio Servicio, NotificadorInterfaz notificador)
                {

                        //wcf rest service 2 param = baseurlservice, local Uri adress

                        RestAlarmsServices myServices = new RestAlarmsServices();

                        myServices.Servicio = Servicio;
                        myServices.Notificador = notificador;

                        // instant of the WebHttpBinding. Defines transport, encoding, protocol to use for client server communication  
                        WebHttpBinding webHttpBinding = new WebHttpBinding();

                        //creare a webservice host instance
                        WebServiceHost webServiceHost = new WebServiceHost(myServices);

                        //register Our endpoint with our webservicehost.
                        webServiceHost.AddServiceEndpoint(typeof(IRestAlarmsServices), webHttpBinding, url);
                        // Open binds the URL; if it fails the exception leaves this method and is
                        // caught in ConectarWebService.
                        webServiceHost.Open();

                        return webServiceHost;
                }


                /// <summary>
                /// Posts one JSON body to the push endpoint and returns the response status name,
                /// such as "OK", or "ERROR" when writing or reading fails.
                /// </summary>
                public static string notify(string jsonContent)
                {

                        WebRequest tRequest;
                        tRequest = WebRequest.Create("http://gcm-http.googleapis.com/gcm/send");

                        // The body is encoded once so that ContentLength matches exactly the bytes
                        // written below.
                        byte[] byteArray = Encoding.UTF8.GetBytes(jsonContent);

                        tRequest.Method = "post";
                        tRequest.ContentType = " application/json";
                        tRequest.ContentLength = byteArray.Length;
                        tRequest.Headers.Add("Authorization: key=" + _AuthInfo);
                        tRequest.Headers.Add(string.Format("Sender: id={0}", _SenderID));

                        try
                        {
                                using (Stream dataStream = tRequest.GetRequestStream())
                                {
                                        dataStream.Write(byteArray, 0, byteArray.Length);
                                }
                                // GetResponse throws WebException for error statuses, so those end
                                // in the catch and return "ERROR" rather than a status name.
                                using (System.Net.HttpWebResponse tResponse = (System.Net.HttpWebResponse)tRequest.GetResponse())
                                {
                                        var httpStatusCode = tResponse.StatusCode;
                                        return httpStatusCode.ToString();
                                }
                        }
                        catch (Exception ex)
                        {
                                Console.WriteLine("GCM message has failed!! " + ex.Message);
                                return "ERROR";
                        }


                }



                /// <summary>
                /// Key and value pair used to build messages; jsonFormatter writes a string value
                /// as text and a nested List of ClaveValor as an object.
                /// </summary>
                public class ClaveValor
                {
                        private string clave;
                        private object valor;

                        public ClaveValor(string clave, object valor)
                        {
                                this.clave = clave;
                                this.valor = valor;

                        }

                        public string getClave()
                        {
                                return this.clave;
                        }

                        public object getValor()
                        {
                                return this.valor;
                        }
                }


                /// <summary>
                /// Builds the seven-field record of one alarm, reading actor names and an image ID
                /// from the database; estado is 0 for open and 1 for finished in this class's
                /// calls.
                /// </summary>
                public List<ClaveValor> createAlarm(SADisparoAviso _Disparo, SAAviso _Aviso, int estado)
                {
                        string fecha = string.Format("{0:yyyy-MM-dd HH:mm}", _Aviso.FechaCreacion);    //  2014-10-11 20:41

                        List<ClaveValor> json = new List<ClaveValor>();

                        string origen = "";
                        string relativo = "";

                        using (BDDataContext bd = new BDDataContext())
                        {

                                // Stays -1 when neither the referenced person nor the origin
                                // resource type has an image.
                                int idImage = -1;

                                //  origen relativo
                                if (_Aviso.Referencia != null)
                                {
                                        // The relative name comes from the actor matching the
                                        // warning's reference type and ID; with no match it stays
                                        // empty.
                                        VSBA_Actor actor = bd.VSBA_Actors.FirstOrDefault(x => x.IDTipoActor == _Aviso.Referencia.IDTipoActor && x.IDActor == _Aviso.Referencia.ID);
                                        if (actor != null)
                                                relativo = actor.Nombre;



                                        //  imagen
                                        PAC_Imagen img = bd.PAC_Personas.FirstOrDefault(x => x.ID == _Aviso.Referencia.ID)?.PAC_Imagen;

                                        //  tiene foto? si no tiene cogemos la del tipoRecurso
                                        if (img != null)
                                        {
                                                idImage = img.ID;
                                        }
                                }

                                if (_Aviso.Origen != null)
                                {
                                        VSBA_Actor datosOrigen = bd.VSBA_Actors.FirstOrDefault(x => x.IDTipoActor == _Aviso.Origen.IDTipoActor && x.IDActor == _Aviso.Origen.ID);
                                        if (datosOrigen != null)
                                                origen = datosOrigen.Nombre;


                                        //  imagen
                                        if (idImage < 0 && datosOrigen != null && datosOrigen.IDTipoActor == (int)BD.Enumerados.EnumTiposActor.Recurso)
                                        {
                                                PAC_Imagen img = bd.REC_Recursos.FirstOrDefault(x => x.ID == datosOrigen.IDActor).REC_TipoRecurso.PAC_Imagen;
                                                if (img != null)
                                                {
                                                        idImage = img.ID;
                                                }
                                        }
                                }

                                // Fields are inserted by index, which keeps their order in the
                                // output JSON.
                                json.Insert(0, new ClaveValor("id", _Disparo.IDDisparoAviso.ToString()));
                                json.Insert(1, new ClaveValor("texto", _Aviso.Texto.ToString()));
                                json.Insert(2, new ClaveValor("origen", origen));
                                json.Insert(3, new ClaveValor("relativo", relativo));
                                json.Insert(4, new ClaveValor("estado", estado.ToString()));
                                json.Insert(5, new ClaveValor("fecha", fecha));
                                // Inserting at index 5 again pushes "fecha" to index 6, so the
                                // final order is id, texto, origen, relativo, estado, imagen,
                                // fecha.
                                json.Insert(5, new ClaveValor("imagen", idImage.ToString()));
                        }
                        return json;
                }


                /// <summary>
                /// Builds the push body {"data": {"tipo": "alarma", "alarm": {...}, "list":
                /// [...]},"to": token}; an empty token is logged and gives null.
                /// </summary>
                public string writeAlarmMessage(List<ClaveValor> alarmData, string token)
                {
                        if (token.Equals(""))
                        {
                                PGLog.LogError("No hay token de dispositivo");
                                return null;
                        }

                        List<ClaveValor> cabecera = new List<ClaveValor>();
                        List<ClaveValor> data = new List<ClaveValor>();

                        // clave "alarmList":[] debe recoger todos los avisos activos
                        List<ClaveValor> alarmList = listaAlarmas.getAlarmsList();
                        // Every stored alarm goes into the array, so each push carries the
                        // complete list next to the single alarm it reports.
                        string json = "[" + jsonFormatterArray(alarmList) + "]";

                        data.Insert(0, new ClaveValor("tipo", "alarma"));
                        data.Insert(1, new ClaveValor("alarm", alarmData));
                        // Passed as a string; jsonFormatter writes it unquoted because the key is
                        // "list" and the text starts with "[" and ends with "]".
                        data.Insert(2, new ClaveValor("list", json));


                        cabecera.Insert(0, new ClaveValor("data", data));
                        cabecera.Insert(1, new ClaveValor("to", token));


                        return "{" + jsonFormatter(cabecera) + "}";
                }

                /// <summary>
                /// Builds a body telling one device it is no longer registered: {"data": {"tipo":
                /// "unregistered"},"to": token}; an empty token is logged and gives null.
                /// </summary>
                public static string writeUnregisteredJson(string token)
                {
                        if (token.Equals(""))
                        {
                                PGLog.LogError("No hay token de dispositivo");
                                return null;
                        }

                        List<ClaveValor> cabecera = new List<ClaveValor>();
                        List<ClaveValor> data = new List<ClaveValor>();

                        data.Insert(0, new ClaveValor("tipo", "unregistered"));

                        cabecera.Insert(0, new ClaveValor("data", data));
                        cabecera.Insert(1, new ClaveValor("to", token));

                        return "{" + jsonFormatter(cabecera) + "}";
                }

                /// <summary>
                /// Writes the pairs as comma-separated "key": value members without the outer
                /// braces, which the caller adds; nested lists recurse into objects.
                /// </summary>
                private static string jsonFormatter(List<ClaveValor> data)
                {
                        string output = "";
                        bool primero = true;
                        foreach (ClaveValor cv in data)
                        {
                                if (!primero)
                                        output += ",";
                                else
                                        primero = false;

                                // Keys are written as they stand, without escaping.
                                output += "\"" + cv.getClave() + "\": ";
                                // si es un String
                                if (cv.getValor() is string)
                                {
                                        string valor = (string)cv.getValor();

                                        //si es un valor JSON no se entrecomilla
                                        if (cv.getClave() == "list" && valor.StartsWith("[") && valor.EndsWith("]"))
                                        {
                                                output += valor;
                                        }
                                        else
                                        {
                                                // JavaScriptStringEncode escapes quotes, backslashes
                                                // and control characters, so ("tipo", "alarma")
                                                // becomes "tipo": "alarma".
                                                output += "\"" + HttpUtility.JavaScriptStringEncode(valor) + "\"";
                                        }
                                }
                                // si es otro JSON
                                else if (cv.getValor() is List<ClaveValor>)
                                {
                                        output += "{" + jsonFormatter((List<ClaveValor>)cv.getValor()) + "}";
                                }
                        }

                        return output;
                }

                /// <summary>
                /// Writes each element as an object, separated by commas, without the outer
                /// brackets; every value must be a List of ClaveValor or the cast throws
                /// InvalidCastException.
                /// </summary>
                private static string jsonFormatterArray(List<ClaveValor> data)
                {
                        string output = "";
                        bool primero = true;
                        foreach (ClaveValor cv in data)
                        {
                                if (!primero)
                                        output += ",";
                                else
                                        primero = false;

                                output += "{" + jsonFormatter((List<ClaveValor>)cv.getValor()) + "}";
                        }
                        return output;
                }

                /// <summary>
                /// Returns the tokens of the resources whose IDs are in the list, in query order;
                /// unknown IDs, null configurations and empty tokens add nothing, and an empty
                /// input gives an empty list.
                /// </summary>
                public List<string> getDispositivos(List<int> dispositivos)
                {
                        using (BDDataContext bd = new BDDataContext())
                        {
                                List<string> res = new List<string>();

                                // getToken de todos los dispositivos que tenga en la lista
                                foreach (REC_Recurso d in bd.REC_Recursos.Where(x => dispositivos.Contains(x.ID)))
                                {
                                        // Get Configuracion de recursos
                                        DispositivoAndroid configuracion = (DispositivoAndroid)d.LeerConfiguracion();
                                        if (configuracion != null && !string.IsNullOrEmpty(configuracion.Android_Token))
                                                res.Add(configuracion.Android_Token);
                                }

                                return res;
                        }
                }

                /// <summary>
                /// Sends a request for pending actions of the Alarm type to the server; OnIniciar
                /// calls it after clearing the lists and starting the host.
                /// </summary>
                public void pedirAlarmas()
                {
                        SAEvento_SolicitarAccionesPendientes evt = new SAEvento_SolicitarAccionesPendientes();
                        evt.TipoAviso = SATipoAviso.Alarm;

                        // notificar solicitar evento alarmas
                        EnviarEvento(evt);
                }
        }

        #region Routing

        /// <summary>
        /// Path templates of the REST interface, plus the running service published by
        /// ConectarWebService.
        /// </summary>
        public static class Routing
        {

                public const string registerDevice = "/register";

                public const string deRegisterDevice = "/deregister";

                public const string loginUser = "/login";

                public const string acceptAlarm = "/accept";

                /// <summary>
                /// {imageID} is a UriTemplate variable; the path segment in that position is passed
                /// to the matching operation parameter.
                /// </summary>
                public const string getImage = "/image/{imageID}";

                public const string getAlarms = "/alarms";

                /// <summary>
                /// Static, so it holds one instance at a time and each successful start overwrites
                /// it.
                /// </summary>
                public static Servicio_IntegracionMovil servicio;
        }

        #endregion
}
