/*
 * Tests the MIRERIX migration service against Mirerix, an in-process fake of its web API. The fake
 * logs in one user, serves JSON lists put by path, records every POST body and can be set to fail
 * one path. The class keeps one static fake, fills it through Datos, and runs the full migration
 * once through the lazy _Inicio, whose log lines most tests check before they look up the rows it
 * made. Lookups go through ID, which maps an origin id and table name to the local id. Other tests
 * call single migrators directly with their own configuration and a logged-in MirerixClient, or
 * send server events. They then wait with Peer.Esperar for the POST bodies the service sends back,
 * or with the Sonda listener for events it raises.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BD;
using Eventos;
using Newtonsoft.Json.Linq;
using PAComun.Clases;
using PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso;
using PAComun.Clases.Areas.SistemaAvisos.Eventos;
using PAComun.GestionPlazas;
using PAComun.SistemaAvisos;
using PGNucleo;
using Servicio_Migracion;
using Servicio_Migracion.Ventanas;
using Servicio_MigracionMIRERIX;
using Servicio_MigracionMIRERIX.Migradores;
using SyteRen.Services;
using Xunit;

namespace PAServidor.Tests.Part045
{
    /// <summary>
    /// The MIRERIX web API on 127.0.0.1: POST account/login gives a token for mirerix/clave; the GETs (with the
    /// token) answer the lists put by path; POST careRegistration/find/caresByDate answers the cares put for it; the
    /// other POSTs are kept and answered with a new id.
    /// </summary>
    public sealed class Mirerix
    {
        /// <summary>
        /// Puerto and Url must name the same port, because HttpListener listens on Url and the
        /// service and clients are pointed at Url.
        /// </summary>
        public const int Puerto = 18045;
        public const string Url = "http://127.0.0.1:18045/api";
        private readonly HttpListener _Escucha = new HttpListener();
        private int _Id = 1000;
        /// <summary>
        /// Keyed by the path after /api, for example "/employee/active/7"; a GET answers the list,
        /// and so does a POST to a path that has one.
        /// </summary>
        public readonly ConcurrentDictionary<string, JArray> Listas = new ConcurrentDictionary<string, JArray>();
        /// <summary>
        /// Bodies are never removed, so Esperar can see POSTs from earlier tests; callers pass
        /// conditions to pick the one they mean.
        /// </summary>
        public readonly ConcurrentQueue<(string ruta, JObject cuerpo)> Posts = new ConcurrentQueue<(string, JObject)>();
        /// <summary>A GET of this path fails with 500.</summary>
        public volatile string Fallar;

        public Mirerix()
        {
            _Escucha.Prefixes.Add(Url + "/");
            _Escucha.Start();
            // A single background thread answers one request at a time and never ends;
            // IsBackground lets the test process exit with it still blocked in GetContext.
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext c = _Escucha.GetContext();
                    // Any exception in Responder, such as a body that is not JSON, becomes a 500.
                    // Close always runs so the client is never left waiting.
                    try { Responder(c); } catch { c.Response.StatusCode = 500; }
                    c.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        private void Responder(HttpListenerContext c)
        {
            // "/api/account/login" becomes "/account/login", the form used as key in Listas and
            // Posts.
            string ruta = c.Request.Url.AbsolutePath.Substring("/api".Length);
            string respuesta;
            if (ruta == "/account/login")
            {
                JObject login = JObject.Parse(new System.IO.StreamReader(c.Request.InputStream).ReadToEnd());
                if ((string)login["username"] != "mirerix" || (string)login["password"] != "clave")
                {
                    c.Response.StatusCode = 401;
                    return;
                }
                respuesta = "{\"token\":\"t1\"}";
            }
            else if (c.Request.Headers["x-mirerix-token"] != "t1")
            {
                c.Response.StatusCode = 401;
                return;
            }
            else if (ruta == Fallar)
            {
                c.Response.StatusCode = 500;
                return;
            }
            else if (c.Request.HttpMethod == "POST")
            {
                JObject cuerpo = JObject.Parse(new System.IO.StreamReader(c.Request.InputStream).ReadToEnd());
                Posts.Enqueue((ruta, cuerpo));
                if (Listas.TryGetValue(ruta, out JArray lista))
                    respuesta = lista.ToString();
                else
                {
                    // Without a list, the POST body is echoed back without "fields" and with a
                    // fresh id, for example {"careId":"40",…,"id":1001}.
                    JObject guardado = (JObject)cuerpo.DeepClone();
                    guardado.Remove("fields");
                    guardado["id"] = Interlocked.Increment(ref _Id);
                    respuesta = guardado.ToString();
                }
            }
            else
                respuesta = (Listas.TryGetValue(ruta, out JArray lista) ? lista : new JArray()).ToString();
            byte[] datos = Encoding.UTF8.GetBytes(respuesta);
            c.Response.ContentType = "application/json";
            c.Response.OutputStream.Write(datos, 0, datos.Length);
        }

        /// <summary>
        /// Replaces any earlier list for the path. JArray.Parse takes the unquoted names and single
        /// quotes used in Datos.
        /// </summary>
        public void Poner(string ruta, string json) => Listas[ruta] = JArray.Parse(json);

        public JObject Esperar(string ruta, Func<JObject, bool> condicion = null)
        {
            JObject r = null;
            // Scans all recorded POSTs to the path for the first that meets the condition, with
            // any POST counting when it is null; the search is given 10000 and must report
            // success.
            Assert.True(Programa.Esperar(() => (r = Posts.Where(p => p.ruta == ruta).Select(p => p.cuerpo).FirstOrDefault(condicion ?? (_ => true))) != null, 10000));
            return r;
        }
    }

    [Collection("MigracionMIRERIX")]
    public class MigracionMIRERIXTests
    {
        /// <summary>
        /// Static, so one listener on the fixed port serves every test of the class.
        /// </summary>
        private static readonly Mirerix Peer = new Mirerix();
        /// <summary>
        /// Created on the first Iniciar and kept, so events from the first migration and from later
        /// tests reach the same listener.
        /// </summary>
        private static Sonda Eventos;

        private static void Datos()
        {
            Peer.Poner("/employee/active/basic/7", "[{id:500, pin:'1234', tarjeta:'C500', atiendeTareas:1}, {id:501, pin:null, tarjeta:null, atiendeTareas:0}]");
            Peer.Poner("/employee/active/7", "[{id:500, name:'Lucia', firstSurname:'Mora', secondSurname:'Gil', nifNie:'12345678Z', active:1}, {id:501, name:'Pablo', firstSurname:'Ruiz', nifNie:'AB-99', active:1}]");
            Peer.Poner("/resident/roombed/7", "[{id:600, room:'201', bed:'A', start_date:'2024-01-01T00:00:00'}]");
            Peer.Poner("/resident/active/7", "[{id:600, name:'Rosa', surname:'Vega', surname2:'Luna', birthDate:'1940-05-06T00:00:00', telephone:912345678, active:1, document:'DNI', nif:'87654321X', nss:'28/1234'}]");
            Peer.Poner("/care/getinbed/7", "[{id:40, name:'Higiene', description:'Aseo diario', comment:'', active:1, startDate:'2024-01-01T00:00:00', fields:'"
                + "[{\"code\":\"LIST\",\"type\":\"Lista\",\"name\":\"Tipo\",\"mandatory\":true,\"options\":[{\"name\":\"Ducha\"},{\"name\":\"Cama\"}]},"
                + "{\"code\":\"NUMERIC\",\"type\":\"Numerico\",\"name\":\"Minutos\",\"mandatory\":false,\"min\":\"0\",\"max\":\"60\",\"measure\":\"min\"}]'},"
                + "{id:41, name:'Alarmas', comment:'ALARM_HN', active:1, startDate:'2024-01-01T00:00:00', fields:'[]'}]");
        }

        private static ConfiguracionServicio_MigracionMIRERIX Configuracion()
        {
            // Every migration and export option is on, with one-hour runs, against the fake with
            // its user, password and center 7.
            var c = new ConfiguracionServicio_MigracionMIRERIX { URLMirerixService = Mirerix.Url, MirerixUser = "mirerix", MirerixPassword = "clave", MirerixIdCentroResidencial = 7,
                MigrarTrabajadores = true, EliminarTrabajador = true, MigrarZonas = true, MigrarClientes = true, ImportarTareas = true, ExportarTareas = true, ExportarAlarmas = true,
                ExportarFichajes = true, UnidadesMigracion = PAComun.Clases.ServicioMigracion.TipoUnidadTiempoMigracion.Horas, TiempoMigracion = 1 };
            ((Servicio_Migracion.Clases.ServicioMigracion.ConfiguracionServicioMigracion)c).IDZonaHabitacion = 1;
            ((Servicio_Migracion.Clases.ServicioMigracion.ConfiguracionServicioMigracion)c).IDZonaCama = 2;
            return c;
        }

        private static string[] Lineas(Servicio_MigracionMIRERIX.Servicio_MigracionMIRERIX servicio, bool limpiar = false)
        {
            DataGridView lista = (DataGridView)servicio.Ventana.Controls.Find("ListaMensajes", true).Single();
            return Programa.EnVentana(() =>
            {
                // Column 1 of the message grid holds the text. Reading and clearing in one call on
                // the window thread loses no line between the two.
                string[] lineas = lista.Rows.Cast<DataGridViewRow>().Select(f => (string)f.Cells[1].Value).ToArray();
                if (limpiar)
                    lista.Rows.Clear();
                return lineas;
            });
        }

        /// <summary>Starts the service as the program would behind the licence check; gives the lines of its run.</summary>
        private static string[] Iniciar()
        {
            var servicio = Programa.Servicio<Servicio_MigracionMIRERIX.Servicio_MigracionMIRERIX>();
            // Listens for notice creation and finalisation, place changes and change notifications
            // before the service starts, so events of the first run are caught.
            Eventos = Eventos ?? Sonda.Escuchar(typeof(SAEvento_CrearNuevoAviso), typeof(SAEvento_FinalizarAviso), typeof(PGEvento_CambioPlaza), typeof(PAEvento_NotificacionCambio));
            Programa.Servidor.FinalizarServicio(servicio);
            // Clears old lines so the wait below cannot match the end line of an earlier run.
            Lineas(servicio, true);
            servicio.Configuracion = Configuracion();
            Programa.Servidor.IniciarServicio(servicio);
            // A run ends either with the success line or with a line starting "!!!", and the wait
            // allows up to 30000 for either.
            Assert.True(Programa.Esperar(() => Lineas(servicio).Any(l => l.Contains("FINALIZADO CORRECTAMENTE") || l.StartsWith("!!!")), 30000));
            return Lineas(servicio).ToArray();
        }

        /// <summary>
        /// Lazy runs Datos and the first migration on first use by any test; every later test
        /// reuses the same lines.
        /// </summary>
        private static readonly Lazy<string[]> _Inicio = new Lazy<string[]>(() => { Datos(); return Iniciar(); });

        /// <summary>
        /// The origin id goes through ToString, so 500 and "500" give the same key; a null result
        /// means the object is not mapped.
        /// </summary>
        private static int? ID(object objeto, string tabla) => MigradorBase.BuscarIDQualetoDesdeIDOrigen(objeto.ToString(), tabla);

        private static MirerixClient Cliente()
        {
            // Migrators called directly need a client that is already logged in, as the fake
            // refuses other requests without the token.
            var cliente = new MirerixClient(Mirerix.Url, "mirerix", "clave");
            cliente.Login();
            return cliente;
        }

        [Fact]
        public void Inicio_MigracionCompleta_TerminaBienYAvisaDeLosCambios()
        {
            Assert.Contains("*** PROCESO DE MIGRACIÓN FINALIZADO CORRECTAMENTE ***", _Inicio.Value);
            // No line may start with ERROR or "!!!", so a migration that logs errors but still
            // finishes fails this test.
            Assert.DoesNotContain(_Inicio.Value, l => l.StartsWith("ERROR") || l.StartsWith("!!!"));
            Assert.True(Programa.Esperar(() => Eventos.Recibidos.OfType<PGEvento_CambioPlaza>().Any()));
            // The run must raise a general change notification as well as a place change.
            Assert.True(Programa.Esperar(() => Eventos.Recibidos.OfType<PAEvento_NotificacionCambio>().Any(e => e.Tipo == PAEvento_NotificacionCambio.TipoNotificacion.General)));
        }

        [Fact]
        public void Trabajadores_ConPINTarjetaYGrupo()
        {
            Assert.NotNull(_Inicio.Value);
            using (BDDataContext dc = new BDDataContext())
            {
                int lucia = ID(500, "Trabajador").Value;
                PAC_Persona p = dc.PAC_Personas.Single(x => x.ID == lucia);
                // The full name joins name and both surnames; the PIN comes from the basic list,
                // and the NIF gives document type 1.
                Assert.Equal("Lucia Mora Gil", p.NombreCompleto);
                Assert.Equal("1234", p.PIN);
                Assert.Equal(1, p.IDTipoDocumento);
                Assert.True(dc.TRA_Trabajadors.Any(t => t.IDPersona == lucia));
                // Card C500 becomes a resource with that serial number, owned by Lucia.
                Assert.True(dc.REC_Recursos.Any(r => r.NSerie == "C500" && r.IDPersona == lucia));
                // Employee 501, with no PIN or card and NIF "AB-99", is still migrated.
                Assert.NotNull(ID(501, "Trabajador"));
            }
        }

        [Fact]
        public void Trabajadores_SiMirerixFallaAlListarlos_SeQuedan()
        {
            Assert.NotNull(_Inicio.Value);
            int? lucia = ID(500, "Trabajador");
            Assert.NotNull(lucia);
            // With the employee list failing, a rerun with EliminarTrabajador on must keep Lucia's
            // mapping. The finally block clears Fallar even when Iniciar's assertion fails, so
            // other tests see a working fake.
            Peer.Fallar = "/employee/active/7";
            try
            {
                Iniciar();
            }
            finally
            {
                Peer.Fallar = null;
            }
            Assert.Equal(lucia, ID(500, "Trabajador"));
        }

        [Fact]
        public void Zonas_HabitacionYCamaConPlaza()
        {
            Assert.NotNull(_Inicio.Value);
            using (BDDataContext dc = new BDDataContext())
            {
                // Rooms are keyed by room name and beds by "room - bed", as in "201 - A".
                int habitacion = ID("201", "Habitacion").Value;
                PLA_Zona cama = dc.PLA_Zonas.Single(z => z.ID == ID("201 - A", "Cama").Value);
                Assert.Equal(habitacion, cama.IDPadre);
                Assert.Equal(2, cama.IDTipoZona);
                Assert.NotNull(cama.IDPlaza);
            }
        }

        [Fact]
        public void Residentes_EnSuCama()
        {
            Assert.NotNull(_Inicio.Value);
            using (BDDataContext dc = new BDDataContext())
            {
                int rosa = ID(600, "Cliente").Value;
                Assert.Equal("Rosa Vega Luna", dc.PAC_Personas.Single(p => p.ID == rosa).NombreCompleto);
                int? plaza = dc.PLA_Zonas.Single(z => z.ID == ID("201 - A", "Cama").Value).IDPlaza;
                // The resident's current place must be the one attached to bed "201 - A".
                Assert.Equal(plaza, dc.CLI_Clientes.Single(c => c.IDPersona == rosa).PlazaActual().IDPlaza);
            }
        }

        [Fact]
        public void Ventana_ListaLosMensajesHasta500()
        {
            var servicio = Programa.Servicio<Servicio_MigracionMIRERIX.Servicio_MigracionMIRERIX>();
            var ventana = (FServicioMigracionMIRERIX)servicio.Ventana;
            Programa.EnVentana(() => { for (int i = 0; i < 510; i++) ventana.MensajeLog("línea " + i); return 0; });
            string[] lineas = Lineas(servicio, true);
            Assert.Equal(500, lineas.Length);
            Assert.Equal("línea 509", lineas.Last());
        }

        [Fact]
        public void SegundaMigracion_DaDeBajaAlTrabajadorQueYaNoEsta()
        {
            Assert.NotNull(_Inicio.Value);
            int pablo = ID(501, "Trabajador").Value;
            // Drops 501 from the active list that the fake serves, so the next run no longer sees
            // him.
            Peer.Listas["/employee/active/7"].Remove(Peer.Listas["/employee/active/7"].Single(e => (int)e["id"] == 501));
            var servicio = Programa.Servicio<Servicio_MigracionMIRERIX.Servicio_MigracionMIRERIX>();
            Lineas(servicio, true);
            // The second run is started by the migration event, not by restarting the service.
            Programa.Servidor.EnviarEvento(null, new PGEvento_LanzarMigracion { IDServicioMigracion = 89 });
            Assert.True(Programa.Esperar(() => Lineas(servicio).Any(l => l.Contains("FINALIZADO CORRECTAMENTE")), 20000));
            using (BDDataContext dc = new BDDataContext())
                Assert.False(dc.PAC_Personas.Single(p => p.ID == pablo).Activo);
            // After the run Pablo is inactive and his origin mapping has been removed.
            Assert.Null(ID(501, "Trabajador"));
        }

        [Fact]
        public void Conectar_ConOtraClave_NoMigraNada()
        {
            var cliente = new MirerixClient(Mirerix.Url, "mirerix", "otra");
            Assert.Throws<WebException>(() => cliente.Login());
            // The migrator's connection check must also throw with the wrong password.
            Assert.ThrowsAny<Exception>(() => new MigradorMIRERIX(Configuracion()).ComprobarConexion(Mirerix.Url, "mirerix", "otra"));
        }

        [Fact]
        public void Motivos_HojasDeRegistroConSusParametrosYValores()
        {
            Assert.NotNull(_Inicio.Value);
            // Restores the lists before migrating only the care types into action reasons.
            Datos();
            // Behind the MIRERIX tasks licence, as Migrar makes it
            new MigradorMotivosAccion(Configuracion(), Cliente()).MigrarObjetos();
            using (BDDataContext dc = new BDDataContext())
            {
                int motivo = ID(40, "TipoMotivoAccion").Value;
                SBA_TipoMotivoAccion m = dc.SBA_TipoMotivoAccions.Single(x => x.ID == motivo);
                Assert.Equal("Higiene", m.Nombre);
                // Care 40 becomes a reason named after it, with action type 2.
                Assert.Equal(2, m.IDTipoAccion);
                var parametros = dc.SBA_TipoMotivoAccionParams.Where(p => p.IDTipoMotivoAccion == motivo).OrderBy(p => p.Prioridad).ToList();
                Assert.Equal(new[] { "Tipo", "Minutos" }, parametros.Select(p => p.Nombre));
                // Parameters keep the order of the fields. List maps to type -1 and Numerico to
                // -2, and each is mapped as "careId-name", for example "40-Tipo".
                Assert.Equal(new[] { -1, -2 }, parametros.Select(p => p.IDTipoParametro));
                Assert.Equal(ID("40-Tipo", "TipoMotivoAccionParametro"), parametros[0].ID);
                // List options become values in their original order.
                Assert.Equal(new[] { "Ducha", "Cama" }, dc.SBA_TipoMotivoAccionParam_ListaValores.Where(v => v.IDParametro == parametros[0].ID).OrderBy(v => v.Prioridad).Select(v => v.Texto));
            }
        }
    
        private static int Motivo()
        {
            // Restores the lists and migrates reasons again so the test has care 40's local reason
            // ID.
            Datos();
            new MigradorMotivosAccion(Configuracion(), Cliente()).MigrarObjetos();
            return ID(40, "TipoMotivoAccion").Value;
        }

        /// <summary>A fired notice of that type with its done actions (type, by whom, about whom).</summary>
        private static int Disparo(int tipoAviso, int motivo, int? residente, params int[] acciones)
        {
            // Each SubmitChanges assigns the ID needed next: notice, then firing, then one done
            // action per type given. All actions are by worker 500, refer to the resident or to
            // none, and carry the reason.
            using (BDDataContext dc = new BDDataContext())
            {
                var aviso = new SBA_Aviso { FechaCreacion = DateTime.Now, IDTipoAviso = tipoAviso, Texto = "Baño" };
                dc.SBA_Avisos.InsertOnSubmit(aviso);
                dc.SubmitChanges();
                var d = new SBA_DisparoAviso { IDAviso = aviso.ID, Fecha = DateTime.Now };
                dc.SBA_DisparoAvisos.InsertOnSubmit(d);
                dc.SubmitChanges();
                foreach (int tipo in acciones)
                    dc.SBA_AccionRealizadas.InsertOnSubmit(new SBA_AccionRealizada { IDDisparoAviso = d.ID, Fecha = DateTime.Now, IDTipoAccion = tipo, IDRealizador = ID(500, "Trabajador").Value,
                        IDTipoRealizador = 2, IDTipoReferencia = 1, IDReferencia = residente, IDMotivoAccion = motivo, Observaciones = "sin incidencias" });
                dc.SubmitChanges();
                return d.ID;
            }
        }

        [Fact]
        public void Planes_CuidadosDelDiaComoAvisos_YLosQueYaNoEstanSeFinalizan()
        {
            Assert.NotNull(_Inicio.Value);
            int motivo = Motivo();
            int viejo;
            using (BDDataContext dc = new BDDataContext())
            {
                // Creates a notice mapped as a plan whose key the fake's answer below never
                // produces, so the plan run must end it.
                var aviso = new SBA_Aviso { FechaCreacion = DateTime.Now, IDTipoAviso = 2, Texto = "Higiene" };
                dc.SBA_Avisos.InsertOnSubmit(aviso);
                dc.SubmitChanges();
                dc.SBA_DisparoAvisos.InsertOnSubmit(new SBA_DisparoAviso { IDAviso = aviso.ID, Fecha = DateTime.Now });
                dc.MIG_Migracions.InsertOnSubmit(new MIG_Migracion { Tabla = "Plan", Objeto = "plan_40_usuario_600_fecha_antiguo", IDQualeto = aviso.ID, Migrado = true });
                dc.SubmitChanges();
                viejo = aviso.ID;
            }
            // The cares-by-date list is answered to the POST, giving care 40 for resident 600 at
            // 9:30 today.
            Peer.Poner("/careRegistration/find/caresByDate", "[{careId:40, residentId:600, hour:9, minutes:30, date:'" + DateTime.Today.ToString("yyyy-MM-dd") + "T00:00:00', fields:[]}]");
            // Behind the MIRERIX tasks licence, as Migrar makes it (ImportarTareas)
            var planes = new MigradorPlanesMirerix(Configuracion(), Cliente());
            planes.MigrarObjetos();
            // MigrarObjetos turns today's cares into notices, and EliminarObjetosDeHelpex
            // finalises mapped plans no longer returned.
            planes.EliminarObjetosDeHelpex();
            JObject pedido = Peer.Esperar("/careRegistration/find/caresByDate");
            // The request must ask for care 40 and resident 600.
            Assert.Contains(40, pedido["caresId"].Values<int>());
            Assert.Contains(600, pedido["residentsId"].Values<int>());
            var nuevo = Eventos.Esperar<SAEvento_CrearNuevoAviso>(e => e.Aviso.Texto == "Higiene", 10000);
            Assert.Equal(motivo, nuevo.Aviso.Motivo.ID);
            Assert.Equal(ID(600, "Cliente"), nuevo.Aviso.Referencia.ID);
            // The new notice is scheduled on exactly one date, today at 9:30 (hour 9 plus 30
            // minutes).
            Assert.Equal(DateTime.Today.AddHours(9).AddMinutes(30), ((SAProgramacionAviso_FechasEspecificas)nuevo.Aviso.Programacion).Fechas.Single());
            Assert.NotNull(Eventos.Esperar<SAEvento_FinalizarAviso>(e => e.IDAviso == viejo, 10000));
        }

        [Fact]
        public void TareaFinalizada_SeRegistraEnSuHoja_YLaDeSinResidenteAbreIncidencia()
        {
            Assert.NotNull(_Inicio.Value);
            int motivo = Motivo();
            int parametro = ID("40-Minutos", "TipoMotivoAccionParametro").Value;
            // One done action of type 2, referring to resident 600.
            int disparo = Disparo(2, motivo, ID(600, "Cliente"), 2);
            var aviso = new SAAviso { IDTipoAviso = 2, Programacion = new SAProgramacionAviso_FechasEspecificas(), Motivo = new PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAMotivoCodificacion { ID = motivo } };
            // Reason parameter Minutos with value 15, within the numeric range of the care field.
            aviso.Motivo.ListaParametros.Add(new PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAParametroCodificacion { ID = parametro, Nombre = "Minutos", TipoParametro = "Numérico", Valor = 15.0,
                ConfiguracionParametro = new PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAConfigParametroCodificacionNumerico { Minimo = 0, Maximo = 60, Unidad = "min" } });
            Programa.Servidor.EnviarEvento(null, new SAEvento_DisparoAvisoFinalizado { Aviso = aviso, DisparoAviso = new SADisparoAviso { IDDisparoAviso = disparo, Fecha = DateTime.Now } });
            // Ending the firing posts a care record for care 40 with resident, center and the
            // worker's full name.
            JObject registro = Peer.Esperar("/careRegistration/save", r => (string)r["careId"] == "40");
            Assert.Equal("600", (string)registro["residentId"]);
            Assert.Equal("7", (string)registro["centerId"]);
            Assert.Equal("Lucia Mora Gil", (string)registro["created_by"]);
            string accion;
            using (BDDataContext dc = new BDDataContext())
                accion = dc.SBA_AccionRealizadas.Single(a => a.IDDisparoAviso == disparo).ID.ToString();
            // The done action gets mapped as Tarea to the id the fake echoed, so above 1000.
            Assert.True(Programa.Esperar(() => ID(accion, "Tarea") > 1000));

            int antes;
            using (BDDataContext dc = new BDDataContext())
                antes = dc.REC_Incidencias.Count(i => i.IDTipoIncidencia == -100);
            // The same event for a firing with no resident must add an incidence of type -100,
            // counted before and after.
            int sinResidente = Disparo(2, motivo, null, 2);
            Programa.Servidor.EnviarEvento(null, new SAEvento_DisparoAvisoFinalizado { Aviso = aviso, DisparoAviso = new SADisparoAviso { IDDisparoAviso = sinResidente, Fecha = DateTime.Now } });
            Assert.True(Programa.Esperar(() => { using (BDDataContext dc = new BDDataContext()) return dc.REC_Incidencias.Count(i => i.IDTipoIncidencia == -100) > antes; }));
        }

        [Fact]
        public void AlarmaFinalizada_SeRegistraEnLaHojaALARM_HN_ConElTiempoEnLaHabitacion()
        {
            Assert.NotNull(_Inicio.Value);
            int motivo = Motivo();
            // A type 3 notice with done actions of types 3, 4 and 5 for resident 600.
            int disparo = Disparo(3, motivo, ID(600, "Cliente"), 3, 4, 5);
            using (BDDataContext dc = new BDDataContext())
            {
                var presencia = new SBA_Presencia { IDPersonal = ID(500, "Trabajador"), IDZona = 1, IDTerminal = 1, FechaInicio = DateTime.Now.AddMinutes(-5), FechaFin = DateTime.Now };
                dc.SBA_Presencias.InsertOnSubmit(presencia);
                dc.SubmitChanges();
                dc.SBA_Presencia_Atencions.InsertOnSubmit(new SBA_Presencia_Atencion { IDPresencia = presencia.ID, IDDisparo = disparo });
                dc.SubmitChanges();
            }
            Programa.Servidor.EnviarEvento(null, new SAEvento_DisparoAvisoFinalizado { Aviso = new SAAviso { IDTipoAviso = 3, Texto = "Baño" }, DisparoAviso = new SADisparoAviso { IDDisparoAviso = disparo, Fecha = DateTime.Now } });
            // Alarms go to care 41, the one whose comment is ALARM_HN.
            JObject registro = Peer.Esperar("/careRegistration/save", r => (string)r["careId"] == "41");
            Assert.Equal("600", (string)registro["residentId"]);
            var campos = registro["fields"].ToDictionary(f => (string)f["name"], f => (string)f["value"]);
            // Fields hold the reason's name, the worker's full name and the presence time as
            // hh:mm:ss.
            Assert.Equal("Higiene", campos["Accion"]);
            Assert.Equal("Lucia Mora Gil", campos["Personal"]);
            Assert.Equal("00:05:00", campos["TiempoEnHabitacion"]);
            // The firing is mapped as Alarma to its own ID.
            Assert.True(Programa.Esperar(() => ID(disparo, "Alarma") == disparo));
        }

        [Fact]
        public void Fichajes_LosPosterioresAlUltimoMigrado()
        {
            Assert.NotNull(_Inicio.Value);
            var configuracion = Configuracion();
            int fichaje;
            using (BDDataContext dc = new BDDataContext())
            {
                // Starting from the current highest clock-in ID means only the row inserted below
                // is newer and gets exported.
                configuracion.IDUltimoFichajeMigrado = dc.PREA_Fichajes.Select(f => (long?)f.ID).Max() ?? 0;
                dc.ExecuteCommand("INSERT INTO PREA_TipoIncidencia (Descripcion, IDTipoAccion) VALUES ({0}, {1})", "Entrada", 1);
                int incidencia = dc.ExecuteQuery<int>("SELECT MAX(ID) FROM PREA_TipoIncidencia").Single();
                var f = new PREA_Fichaje { IDTrabajador = ID(500, "Trabajador").Value, Fecha = new DateTime(2024, 3, 5, 8, 15, 0), IDTipoIncidencia = incidencia, IDTipoIdentificacion = 1 };
                dc.PREA_Fichajes.InsertOnSubmit(f);
                dc.SubmitChanges();
                fichaje = f.ID;
            }
            // Behind the MIRERIX tasks licence, as Migrar makes it (ExportarFichajes)
            new MigradorFichajesMirerix(configuracion, Cliente()).MigrarObjetos();
            // The clock-in is sent with its date, time as HH:mm, employee 500 and the worker's
            // name.
            JObject enviado = Peer.Esperar("/employee/fichaje/insert", r => (string)r["date"] == "2024-03-05");
            Assert.Equal(500, (int)enviado["employeeId"]);
            Assert.Equal("08:15", (string)enviado["time"]);
            Assert.Equal(0, (int)enviado["type"]);
            Assert.Equal(0, (int)enviado["data"]);
            Assert.Equal("Lucia Mora Gil", (string)enviado["created_by"]);
            // After the send, the last migrated ID moves to this clock-in.
            Assert.Equal(fichaje, configuracion.IDUltimoFichajeMigrado);
        }

        [Fact]
        public void Fichajes_SiMirerixFallaAlRecibirlos_SeEnvianEnLaSiguiente()
        {
            Assert.NotNull(_Inicio.Value);
            var configuracion = Configuracion();
            long ultimo;
            var fichajes = new List<int>();
            using (BDDataContext dc = new BDDataContext())
            {
                ultimo = configuracion.IDUltimoFichajeMigrado = dc.PREA_Fichajes.Select(f => (long?)f.ID).Max() ?? 0;
                dc.ExecuteCommand("INSERT INTO PREA_TipoIncidencia (Descripcion, IDTipoAccion) VALUES ({0}, {1})", "Entrada", 1);
                int incidencia = dc.ExecuteQuery<int>("SELECT MAX(ID) FROM PREA_TipoIncidencia").Single();
                foreach (int hora in new[] { 8, 15 })
                {
                    var f = new PREA_Fichaje { IDTrabajador = ID(500, "Trabajador").Value, Fecha = new DateTime(2024, 3, 6, hora, 0, 0), IDTipoIncidencia = incidencia, IDTipoIdentificacion = 1 };
                    dc.PREA_Fichajes.InsertOnSubmit(f);
                    dc.SubmitChanges();
                    fichajes.Add(f.ID);
                }
            }
            Peer.Fallar = "/employee/fichaje/insert";
            try
            {
                new MigradorFichajesMirerix(configuracion, Cliente()).MigrarObjetos();
            }
            finally
            {
                Peer.Fallar = null;
            }
            // A failed run must leave the last migrated ID where it was, so nothing is skipped.
            Assert.Equal(ultimo, configuracion.IDUltimoFichajeMigrado);
            new MigradorFichajesMirerix(configuracion, Cliente()).MigrarObjetos();
            Peer.Esperar("/employee/fichaje/insert", r => (string)r["date"] == "2024-03-06" && (string)r["time"] == "08:00");
            Peer.Esperar("/employee/fichaje/insert", r => (string)r["date"] == "2024-03-06" && (string)r["time"] == "15:00");
            // The retry sends both the 8:00 and 15:00 rows and moves the last ID to the later one.
            Assert.Equal(fichajes.Last(), configuracion.IDUltimoFichajeMigrado);
        }

        [Fact]
        public void Configuracion_Validar_MinimoCincoMinutosYHoraDelDia()
        {
            var c = Configuracion();
            c.Validar();
            c.UnidadesMigracion = PAComun.Clases.ServicioMigracion.TipoUnidadTiempoMigracion.Minutos;
            // A 4-minute period must be rejected.
            c.TiempoMigracion = 4;
            Assert.ThrowsAny<Exception>(() => c.Validar());
            c.UnidadesMigracion = PAComun.Clases.ServicioMigracion.TipoUnidadTiempoMigracion.Dias;
            c.TiempoMigracion = 1;
            // With daily runs, hour 24 must be rejected.
            c.HoraMigracion = 24;
            Assert.ThrowsAny<Exception>(() => c.Validar());
        }

        [Fact]
        public void Configuracion_RelacionarTrabajadores_GuardaElParElegido()
        {
            Assert.NotNull(_Inicio.Value);
            Datos();
            // Employee 502 has no NIF, and local worker Nuria has no mapping, so they can only be
            // paired by hand.
            Peer.Listas["/employee/active/basic/7"].Add(JObject.Parse("{id:502, pin:'9', atiendeTareas:0}"));
            Peer.Listas["/employee/active/7"].Add(JObject.Parse("{id:502, name:'Nuria', firstSurname:'Sanz', nifNie:'', active:1}"));
            int local;
            using (BDDataContext dc = new BDDataContext())
            {
                var p = new PAC_Persona { Nombre = "Nuria", NombreCompleto = "Nuria Sanz", Activo = true };
                dc.PAC_Personas.InsertOnSubmit(p);
                dc.SubmitChanges();
                dc.TRA_Trabajadors.InsertOnSubmit(new TRA_Trabajador { IDPersona = p.ID });
                dc.SubmitChanges();
                local = p.ID;
            }
            var configuracion = Configuracion();
            // The configuration editor is built on the window thread.
            GestorClase gc = Programa.EnVentana(() => { var g = new GestorClase { Objeto = configuracion }; g.RegenerarConfiguracionDefecto(); return g; });
            Assert.True(configuracion.InicializarConfiguracion(gc, true));
            var boton = (GestorClase.CampoBoton)gc["RelacionarTrabajadores"];
            // Reads the button's private Click delegate so the test can raise it without a mouse.
            var click = (Delegate)typeof(GestorClase.CampoBoton).GetField("Click", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(boton);
            // BeginInvoke does not wait, because the click opens a modal dialog that would block
            // any call waiting on the window thread.
            Programa.Ventana.BeginInvoke(click, boton, boton, EventArgs.Empty);
            PGDialogoModal dialogo = null;
            Assert.True(Programa.Esperar(() => (dialogo = Programa.EnVentana(() => Application.OpenForms.OfType<PGDialogoModal>().FirstOrDefault())) != null, 10000));
            Programa.EnVentana(() =>
            {
                var uc = (UCRelacionarElementos)dialogo.Control;
                DataGridView lista = uc.Controls.OfType<DataGridView>().Single();
                // Finds 502's row by its tag and sets column 1 to the local worker, then accepts.
                DataGridViewRow fila = lista.Rows.Cast<DataGridViewRow>().Single(f => ((UCRelacionarElementos.ElementoAsociable)f.Tag).ID == 502);
                fila.Cells[1].Value = uc.ListaQualeto.Single(q => q.ID == local);
                dialogo.BotonAceptar.PerformClick();
                return 0;
            });
            // Accepting stores the chosen pair, so 502 now maps to Nuria.
            Assert.Equal(local, ID(502, "Trabajador"));
        }
    }
}
