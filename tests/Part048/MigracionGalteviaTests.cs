/*
 * Integration tests for the Galtevia migration service, using a local HttpListener that serves
 * seeded JSON tables under /rest/ and records the forms the service posts back. The first test to
 * touch _Inicio seeds the tables and runs one full migration. Tests then check database rows,
 * MIG_Migracion mappings resolved through ID, and aviso events caught by the shared Sonda. Peer,
 * Eventos and the database are shared by all tests, so rows added to or removed from Peer.Tablas,
 * and later runs of Iniciar, persist for the tests that follow. Outgoing sends are triggered by
 * raising server events and read back with Peer.Esperar.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using BD;
using Eventos;
using Newtonsoft.Json.Linq;
using PAComun.Clases.Areas.SistemaAvisos.Eventos;
using PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion;
using PAComun.GestionPlazas;
using PAComun.SistemaAvisos;
using PAComun.SistemaAvisos.Eventos;
using Servicio_Migracion;
using Servicio_MigracionGaltevia.Model.Webservice;
using Servicio_MigracionGaltevia.Service;
using Servicio_MigracionGaltevia.Service.Configuracion;
using Xunit;

namespace PAServidor.Tests.Part048
{
    /// <summary>
    /// The Galtevia REST API on 127.0.0.1: GET {tabla}/{clave}[/{filtro JSON}] answers the rows of tabla that match
    /// the filter (eventos: those after the id), POST {tabla}/{clave} keeps the form's fields.
    /// </summary>
    public sealed class Galtevia
    {
        /// <summary>
        /// Iniciar builds the service's URL from this same constant, so the listener and the
        /// service always agree on the port.
        /// </summary>
        public const int Puerto = 18048;
        private readonly HttpListener _Escucha = new HttpListener();
        /// <summary>
        /// Keyed by table name. Poner replaces a whole table, while tests Add or Remove rows on the
        /// stored JArray in place so that later GETs see the change.
        /// </summary>
        public readonly ConcurrentDictionary<string, JArray> Tablas = new ConcurrentDictionary<string, JArray>();
        /// <summary>
        /// Table name of every GET in arrival order, including tables that were never seeded.
        /// </summary>
        public readonly ConcurrentQueue<string> Gets = new ConcurrentQueue<string>();
        /// <summary>
        /// Each POST's table and its multipart form fields, drained in order by Esperar.
        /// </summary>
        public readonly ConcurrentQueue<(string tabla, Dictionary<string, string> campos)> Posts = new ConcurrentQueue<(string, Dictionary<string, string>)>();

        public Galtevia()
        {
            // Only paths under /rest/ on loopback are registered, so Responder can assume RawUrl
            // starts with that prefix.
            _Escucha.Prefixes.Add("http://127.0.0.1:" + Puerto + "/rest/");
            _Escucha.Start();
            // One background thread serves requests strictly one at a time and does not keep the
            // test process alive. Any exception from Responder becomes a 500, and Close always
            // ends the response.
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext c = _Escucha.GetContext();
                    try { Responder(c); } catch { c.Response.StatusCode = 500; }
                    c.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The JSON here uses the relaxed syntax JArray.Parse accepts, with unquoted property names
        /// and single-quoted strings.
        /// </summary>
        public void Poner(string tabla, string json) => Tablas[tabla] = JArray.Parse(json);

        private void Responder(HttpListenerContext c)
        {
            // Empty segments are dropped so doubled or trailing slashes don't shift positions;
            // "/rest/usuario/clave/%7B...%7D" gives ["usuario", "clave", "%7B...%7D"].
            string[] partes = c.Request.RawUrl.Substring("/rest/".Length).Split('/').Where(p => p != "").ToArray();
            // The second segment is the API key. Anything but "clave", which Iniciar and the
            // Validar test configure, gets a 403 with no body.
            if (partes.Length < 2 || partes[1] != "clave")
            {
                c.Response.StatusCode = 403;
                return;
            }
            string tabla = partes[0];
            if (c.Request.HttpMethod == "POST")
            {
                string cuerpo = new System.IO.StreamReader(c.Request.InputStream).ReadToEnd();
                // Each match is one multipart part: the name from its header, then any further
                // header lines up to the blank line, then the value lazily up to the CRLF before
                // the next "--" boundary. A part name="IdResidente", a blank line, then 30 yields
                // IdResidente → "30". A repeated field name makes ToDictionary throw, which the
                // listener loop turns into a 500.
                Posts.Enqueue((tabla, Regex.Matches(cuerpo, "name=\"?([^\";\\r]+)\"?\\r\\n(?:[^\\r]+\\r\\n)*\\r\\n(.*?)\\r\\n--", RegexOptions.Singleline)
                    .Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value)));
                return;
            }
            Gets.Enqueue(tabla);
            // An unseeded table answers an empty array rather than an error.
            IEnumerable<JToken> filas = Tablas.TryGetValue(tabla, out JArray t) ? t : new JArray();
            // The optional third segment is a URL-encoded JSON object whose properties narrow the
            // rows one after another. For eventos, every property, whatever its name, is a lower
            // bound on id, so {"id":1} returns only events 2 and up. For other tables, a row
            // matches when its field of the same name has the same text, or when the property is
            // named after the table and the row's id matches; {"usuario":"30"} on usuario picks id
            // 30. Each Where captures its own f, and nothing is evaluated until the JArray below
            // enumerates filas.
            if (partes.Length > 2)
                foreach (var f in JObject.Parse(WebUtility.UrlDecode(partes[2])).Properties())
                    filas = tabla == "eventos" ? filas.Where(x => (int)x["id"] > (int)f.Value)
                        : filas.Where(x => x[f.Name]?.ToString() == f.Value.ToString() || (f.Name == tabla && x["id"]?.ToString() == f.Value.ToString()));
            byte[] datos = Encoding.UTF8.GetBytes(new JArray(filas).ToString());
            c.Response.ContentType = "application/json";
            c.Response.OutputStream.Write(datos, 0, datos.Length);
        }

        /// <summary>
        /// Polls until a POST for tabla is queued, then dequeues from the head of Posts. The
        /// assertion fails when Programa.Esperar gives up after its 10000 limit.
        /// </summary>
        public (string tabla, Dictionary<string, string> campos) Esperar(string tabla)
        {
            (string, Dictionary<string, string>) r = default;
            Assert.True(Programa.Esperar(() => Posts.Any(p => p.tabla == tabla) && Posts.TryDequeue(out r) , 10000));
            return r;
        }
    }

    [Collection("MigracionGaltevia")]
    public class MigracionGalteviaTests
    {
        /// <summary>
        /// Static so that a single listener holds the fixed port for every test in the process.
        /// </summary>
        private static readonly Galtevia Peer = new Galtevia();
        /// <summary>
        /// Iniciar assigns this only while it is null, so reruns keep the same Sonda and Recibidos
        /// accumulates events from all tests.
        /// </summary>
        private static Sonda Eventos;
        /// <summary>
        /// Already carries JSON quotes so it can be spliced unquoted into the table literals below.
        /// </summary>
        private const string Hoy = "\"2020-01-01 00:00:00\"";

        /// <summary>
        /// Builds a zone tree (plantas 1 → secciones 2 → habitaciones 3 → camas 4, linked by the
        /// planta, seccion and habitacion fields), two accounts, one resident placed in room 3 and
        /// bed 4, a treatment, a task with one list field and one time slot, an assignment of that
        /// task, and one event.
        /// </summary>
        private static void Datos()
        {
            Peer.Poner("plantas", "[{id:1, planta:'1', orden:1}]");
            Peer.Poner("secciones", "[{id:2, planta:1, seccion:'A', orden:1}]");
            Peer.Poner("habitaciones", "[{id:3, planta:1, seccion:2, habitacion:'101'}]");
            Peer.Poner("camas", "[{id:4, habitacion:3, cama:'101-A'}]");
            Peer.Poner("cuenta", "[{id:'20', nombre:'Carla', apellidos:'Ruiz Gil', nif:'', rfidkey:'AB12'}, {id:'21', nombre:'Dario', apellidos:'Paz', nif:''}]");
            Peer.Poner("usuario", "[{id:30, nombre:'Ana', apellidos:'Sanz Mora', nif:'', habitacion:'3', cama:'4'}]");
            Peer.Poner("usuario_foto", "[]");
            // Only pos8 and pos20 are non-zero, which is why the treatment test expects exactly
            // two plans, at hours 8 and 20.
            Peer.Poner("tratamientos", "[{id:40, usuario:30, generico:'Paracetamol', nom_comercial:'Gelocatil', emblistable:'1', tipo:1, fecha_inicio:" + Hoy
                + ", fecha_fin:null, cad_num:1, cad_tipo:'Diaria', cad_mensual:0, cad_dias:'1111111', pos4:0, pos8:1, pos12:0, pos16:0, pos20:2, pos24:0}]");
            Peer.Poner("tareas", "[{id:50, nombre:'Aseo'}]");
            // opciones is a JSON array inside a string; its two entries become the list values
            // Ducha and Cama.
            Peer.Poner("tareas_campos", "[{id:'7', tarea:'50', nombre:'tipo', orden:1, literal:'Tipo de aseo', tipo:1, opciones:'[\"Ducha\",\"Cama\"]', requerido:'1'}]");
            Peer.Poner("tareas_franjas", "[{id:60, tarea:50, orden:1, nombre:'manana', literal:'Mañana', inicio:'2020-01-01 09:00:00', fin:'2020-01-01 11:00:00'}]");
            Peer.Poner("usuarios_tareas", "[{id:70, usuario:30, tarea:50, tipo:1, fecha_inicio:" + Hoy + ", fecha_fin:null, cad_num:1, cad_tipo:'Diaria', cad_dias:'1111111', franjas:'1', notas:'con ayuda'}]");
            // Event id 1 becomes the last one known after the full run, so an incremental run asks
            // only for ids after it.
            Peer.Poner("eventos", "[{id:1, fecha:" + Hoy + ", tabla:'usuarios', id_afectado:30}]");
        }

        /// <summary>
        /// Takes the text in the second column of the service's ListaMensajes grid. It reads it
        /// through Programa.EnVentana because the grid belongs to the window's thread, and Single
        /// throws unless exactly one control has that name.
        /// </summary>
        private static string[] Lineas(Servicio_MigracionGaltevia.Service.Servicio_MigracionGaltevia servicio)
        {
            DataGridView lista = (DataGridView)servicio.Ventana.Controls.Find("ListaMensajes", true).Single();
            return Programa.EnVentana(() => lista.Rows.Cast<DataGridViewRow>().Select(f => (string)f.Cells[1].Value).ToArray());
        }

        /// <summary>Starts the service as the program would behind the licence check; gives the lines of its first (full) run.</summary>
        private static string[] Iniciar()
        {
            // The order matters. The service is stopped first, so the line count taken next
            // excludes old output. The new configuration is set before IniciarServicio, so the run
            // uses ApiKey "clave", which the listener requires. URLGaltevia is a static field, so
            // it is pointed at the local listener for every later call too.
            var servicio = Programa.Servicio<Servicio_MigracionGaltevia.Service.Servicio_MigracionGaltevia>();
            Eventos = Eventos ?? Sonda.Escuchar(typeof(SAEvento_CrearNuevoAviso), typeof(SAEvento_FinalizarAviso), typeof(PGEvento_CambioPlaza));
            GalteviaApiManager.URLGaltevia = "http://127.0.0.1:" + Galtevia.Puerto + "/rest/";
            Programa.Servidor.FinalizarServicio(servicio);
            int antes = Lineas(servicio).Length;
            servicio.Configuracion = new Cfg_Servicio_MigracionGaltevia { ApiKey = "clave" };
            Programa.Servidor.IniciarServicio(servicio);
            // Waits up to 30000 for either the success line or a line starting "!!!", which these
            // tests treat as the failure marker. Only the lines added by this run are returned.
            Assert.True(Programa.Esperar(() => Lineas(servicio).Skip(antes).Any(l => l.Contains("FINALIZADO CORRECTAMENTE") || l.StartsWith("!!!")), 30000));
            return Lineas(servicio).Skip(antes).ToArray();
        }

        /// <summary>
        /// Runs Datos and the first full migration once. Every test reads Value before its checks,
        /// so whichever test comes first pays for the migration. Later calls to Iniciar do not
        /// reseed the tables.
        /// </summary>
        private static readonly Lazy<string[]> _Inicio = new Lazy<string[]>(() => { Datos(); return Iniciar(); });

        /// <summary>
        /// Looks up, through MigradorBase, the mapping for an origin id given as text and a table
        /// name. The tests treat null as "not migrated".
        /// </summary>
        private static int? ID(object objeto, string tabla) => MigradorBase.BuscarIDQualetoDesdeIDOrigen(objeto.ToString(), tabla);

        [Fact]
        public void Inicio_MigracionCompleta_TerminaBienYAvisaDelCambioDePlazas()
        {
            Assert.Contains("*** PROCESO DE MIGRACIÓN FINALIZADO CORRECTAMENTE ***", _Inicio.Value);
            // The full run must also raise PGEvento_CambioPlaza, because bed 4 gets a plaza.
            Assert.True(Programa.Esperar(() => Eventos.Recibidos.OfType<PGEvento_CambioPlaza>().Any()));
            Assert.DoesNotContain(_Inicio.Value, l => l.StartsWith("!!!"));
        }

        [Fact]
        public void Zonas_ArbolConIDsMas10000YPlazaEnLaCama()
        {
            Assert.NotNull(_Inicio.Value);
            using (BDDataContext dc = new BDDataContext())
            {
                // Zone ids are Galtevia ids plus 10000: planta 1 → 10001, seccion 2 → 10002,
                // habitacion 3 → 10003, cama 4 → 10004. Each parent follows the row's link field.
                Assert.Equal(10001, dc.PLA_Zonas.Single(z => z.ID == 10002).IDPadre);
                Assert.Equal(10002, dc.PLA_Zonas.Single(z => z.ID == 10003).IDPadre);
                PLA_Zona cama = dc.PLA_Zonas.Single(z => z.ID == 10004);
                Assert.Equal(10003, cama.IDPadre);
                Assert.Equal("101-A", cama.Nombre);
                Assert.NotNull(cama.IDPlaza);
                // The Cama mapping is keyed by the shifted id, and it maps to itself.
                Assert.Equal(10004, ID(10004, "Cama"));
            }
        }

        [Fact]
        public void Trabajadores_DeLasCuentas()
        {
            Assert.NotNull(_Inicio.Value);
            using (BDDataContext dc = new BDDataContext())
            {
                int carla = ID("20", "Trabajador").Value;
                // NombreCompleto joins nombre and apellidos, and rfidkey AB12 becomes the serial
                // number of a resource belonging to that person.
                Assert.Equal("Carla Ruiz Gil", dc.TRA_Trabajadors.Single(t => t.IDPersona == carla).NombreCompleto);
                Assert.True(dc.REC_Recursos.Any(r => r.NSerie == "AB12" && r.IDPersona == carla));
            }
        }

        [Fact]
        public void Residentes_EnLaCamaMas10000()
        {
            Assert.NotNull(_Inicio.Value);
            using (BDDataContext dc = new BDDataContext())
            {
                int ana = ID(30, "Cliente").Value;
                Assert.Equal("Ana Sanz Mora", dc.PAC_Personas.Single(p => p.ID == ana).NombreCompleto);
                int? plaza = dc.PLA_Zonas.Single(z => z.ID == 10004).IDPlaza;
                // Ana's habitacion 3 and cama 4 must place her in the plaza created for zone
                // 10004.
                Assert.Equal(plaza, dc.CLI_Clientes.Single(c => c.IDPersona == ana).PlazaActual().IDPlaza);
            }
        }

        [Fact]
        public void Tratamientos_UnPlanPorToma_ConElMotivoDeMedicacion()
        {
            Assert.NotNull(_Inicio.Value);
            var planes = Eventos.Recibidos.OfType<SAEvento_CrearNuevoAviso>().Where(e => e.Aviso.Texto.StartsWith("Gelocatil")).ToList();
            // The lambda overwrites planes on each poll until two Gelocatil avisos have arrived.
            // Hours are then sorted because arrival order is not fixed.
            Assert.True(Programa.Esperar(() => (planes = Eventos.Recibidos.OfType<SAEvento_CrearNuevoAviso>().Where(e => e.Aviso.Texto.StartsWith("Gelocatil")).Take(2).ToList()).Count == 2));
            int? motivo = ID("Motivo_Tratamientos_Galtevia", "TipoMotivoAccion");
            Assert.All(planes, p => Assert.Equal(motivo, p.Aviso.Motivo.ID));
            Assert.Equal(ID(30, "Cliente"), planes[0].Aviso.Referencia.ID);
            Assert.Equal(new[] { 8, 20 }, planes.Select(p => ((PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso.SAProgramacionAviso_Periodico)p.Aviso.Programacion).FechaInicio.Hour).OrderBy(h => h));
        }

        [Fact]
        public void TiposDeTarea_MotivoConParametrosValoresYPlanPorFranja()
        {
            Assert.NotNull(_Inicio.Value);
            using (BDDataContext dc = new BDDataContext())
            {
                // The task's motive is keyed "tarea--" + id + "--" + name. Its parameters, in
                // creation (ID) order, are one per tareas_campos row plus a final "Franja".
                int motivo = ID("tarea--50--Aseo", "TipoMotivoAccion").Value;
                Assert.Equal("Aseo", dc.SBA_TipoMotivoAccions.Single(m => m.ID == motivo).Nombre);
                var parametros = dc.SBA_TipoMotivoAccionParams.Where(p => p.IDTipoMotivoAccion == motivo).OrderBy(p => p.ID).ToList();
                Assert.Equal(new[] { "Tipo de aseo", "Franja" }, parametros.Select(p => p.Nombre));
                Assert.Equal(new[] { "Ducha", "Cama" }, dc.SBA_TipoMotivoAccionParam_ListaValores.Where(v => v.IDParametro == parametros[0].ID).OrderBy(v => v.Prioridad).Select(v => v.Texto));
            }
            // The plan for assignment 70 takes the task name as its text and the assignment's
            // notas as its extra text.
            Assert.True(Programa.Esperar(() => Eventos.Recibidos.OfType<SAEvento_CrearNuevoAviso>().Any(e => e.Aviso.Texto == "Aseo" && e.Aviso.TextoExtra == "con ayuda")));
        }

        [Fact]
        public void PlanCreado_Por016_QuedaEnMIG_MigracionConSuGuid()
        {
            Assert.NotNull(_Inicio.Value);
            SAEvento_CrearNuevoAviso plan = null;
            Assert.True(Programa.Esperar(() => (plan = Eventos.Recibidos.OfType<SAEvento_CrearNuevoAviso>().FirstOrDefault(e => e.Aviso.Texto == "Aseo")) != null));
            // Answers the Aseo plan with the same Guid and IDAviso 9001. The service must then
            // store a Plan mapping from the key built from task 50, slot index 0 and assignment 70
            // to 9001, within 15000.
            Programa.Servidor.EnviarEvento(null, new SAEvento_NuevoAvisoCreado { Aviso = new SAAviso { GuidAviso = plan.Aviso.GuidAviso, IDAviso = 9001 } });
            Assert.True(Programa.Esperar(() => { using (BDDataContext dc = new BDDataContext()) return dc.MIG_Migracions.Any(m => m.Tabla == "Plan" && m.IDQualeto == 9001 && m.Objeto == "plan--tarea--50--Aseo--franja--0--usuariotarea--70"); }, 15000));
        }

        [Fact]
        public void Cambios_SoloLosEventosTrasElUltimo()
        {
            Assert.NotNull(_Inicio.Value);
            var servicio = Programa.Servicio<Servicio_MigracionGaltevia.Service.Servicio_MigracionGaltevia>();
            // Both Blas (31) and Eva (22) are added, but only an event for usuario 31 is, so an
            // incremental run must import 31 and skip 22. These rows remain for later tests.
            Peer.Tablas["usuario"].Add(JObject.Parse("{id:31, nombre:'Blas', apellidos:'Gil', nif:'', habitacion:'', cama:''}"));
            Peer.Tablas["cuenta"].Add(JObject.Parse("{id:'22', nombre:'Eva', apellidos:'Sol', nif:''}"));
            Peer.Tablas["eventos"].Add(JObject.Parse("{id:2, fecha:" + Hoy + ", tabla:'usuarios', id_afectado:31}"));
            int antes = Lineas(servicio).Length;
            Programa.Servidor.EnviarEvento(null, new PGEvento_LanzarMigracion { IDServicioMigracion = 52 });
            Assert.True(Programa.Esperar(() => Lineas(servicio).Skip(antes).Any(l => l.Contains("FINALIZADO CORRECTAMENTE")), 20000));
            Assert.NotNull(ID(31, "Cliente"));
            Assert.Null(ID("22", "Trabajador"));
        }

        [Fact]
        public void NuevaMigracionCompleta_BorraLoQueYaNoEstaEnGaltevia()
        {
            Assert.NotNull(_Inicio.Value);
            int dario = ID("21", "Trabajador").Value;
            // The removal is permanent for later tests. The full rerun must then delete Dario's
            // person and mapping, while keeping account 20.
            Peer.Tablas["cuenta"].Remove(Peer.Tablas["cuenta"].Single(c => (string)c["id"] == "21"));
            Assert.Contains("*** PROCESO DE MIGRACIÓN FINALIZADO CORRECTAMENTE ***", Iniciar());
            using (BDDataContext dc = new BDDataContext())
                Assert.False(dc.PAC_Personas.Any(p => p.ID == dario));
            Assert.Null(ID("21", "Trabajador"));
            Assert.NotNull(ID("20", "Trabajador"));
        }

        [Fact]
        public void AlarmaFinalizada_SeEnviaConTrabajadorResidenteYCodificacion()
        {
            Assert.NotNull(_Inicio.Value);
            int disparo;
            using (BDDataContext dc = new BDDataContext())
            {
                // Prepares, directly in the database, a motive mapped to Galtevia coding "7"
                // through a MIG_Migracion row, an aviso of type 3 with one firing, and three
                // actions of types 3, 4 and 5 by Carla on Ana, carrying the motive and a note. The
                // event carries only the firing id, so the service reads the rest from these rows.
                var motivo = new SBA_TipoMotivoAccion { Nombre = "Caída" };
                dc.SBA_TipoMotivoAccions.InsertOnSubmit(motivo);
                var aviso = new SBA_Aviso { FechaCreacion = DateTime.Now, IDTipoAviso = 3, Texto = "Baño" };
                dc.SBA_Avisos.InsertOnSubmit(aviso);
                dc.SubmitChanges();
                dc.MIG_Migracions.InsertOnSubmit(new MIG_Migracion { Tabla = "TipoMotivoAccion", Objeto = "7", IDQualeto = motivo.ID, Migrado = true });
                var d = new SBA_DisparoAviso { IDAviso = aviso.ID, Fecha = DateTime.Now };
                dc.SBA_DisparoAvisos.InsertOnSubmit(d);
                dc.SubmitChanges();
                disparo = d.ID;
                int carla = ID("20", "Trabajador").Value;
                foreach (int tipo in new[] { 3, 4, 5 })
                    dc.SBA_AccionRealizadas.InsertOnSubmit(new SBA_AccionRealizada { IDDisparoAviso = d.ID, Fecha = DateTime.Now, IDTipoAccion = tipo, IDRealizador = carla, IDTipoRealizador = 1,
                        IDTipoReferencia = 1, IDReferencia = ID(30, "Cliente"), IDMotivoAccion = motivo.ID, Observaciones = "resbaló" });
                dc.SubmitChanges();
            }
            Programa.Servidor.EnviarEvento(null, new SAEvento_DisparoAvisoFinalizado { Aviso = new SAAviso { IDTipoAviso = 3, Texto = "Baño" }, DisparoAviso = new SADisparoAviso { IDDisparoAviso = disparo, Fecha = DateTime.Now } });
            var post = Peer.Esperar("alarma").campos;
            // Each Qualeto id must be translated back to its Galtevia id: Carla → 20, Ana → 30,
            // motive → 7. After the send, an Alarma mapping keyed and valued by the firing id is
            // expected.
            Assert.Equal(disparo.ToString(), post["IdAlarma"]);
            Assert.Equal("30", post["IdResidente"]);
            Assert.Equal("20", post["IdTrabajador"]);
            Assert.Equal("7", post["IdTipoCodificacion"]);
            Assert.Equal("resbaló", post["TextoCodificacion"]);
            Assert.True(Programa.Esperar(() => ID(disparo, "Alarma") == disparo));
        }

        [Fact]
        public void AlarmaSinAceptacion_AbreIncidenciaYNoSeEnvia()
        {
            Assert.NotNull(_Inicio.Value);
            int antes;
            using (BDDataContext dc = new BDDataContext())
                antes = dc.REC_Incidencias.Count(i => i.Descripcion == "Tarea no Migrada");
            // Firing 987654 has no rows in the database. The service must therefore open a "Tarea
            // no Migrada" incidence of type -100 and record no Alarma mapping.
            Programa.Servidor.EnviarEvento(null, new SAEvento_DisparoAvisoFinalizado { Aviso = new SAAviso { IDTipoAviso = 3 }, DisparoAviso = new SADisparoAviso { IDDisparoAviso = 987654 } });
            Assert.True(Programa.Esperar(() => { using (BDDataContext dc = new BDDataContext()) return dc.REC_Incidencias.Count(i => i.Descripcion == "Tarea no Migrada" && i.IDTipoIncidencia == -100) > antes; }));
            Assert.Null(ID(987654, "Alarma"));
        }

        [Fact]
        public void TomaDeTratamientoFinalizada_SeEnviaComoTratamiento()
        {
            Assert.NotNull(_Inicio.Value);
            int disparo, idAviso;
            using (BDDataContext dc = new BDDataContext())
            {
                var aviso = new SBA_Aviso { FechaCreacion = DateTime.Now, IDTipoAviso = 2, Texto = "Gelocatil" };
                dc.SBA_Avisos.InsertOnSubmit(aviso);
                dc.SubmitChanges();
                idAviso = aviso.ID;
                // The Plan key carries the Galtevia ids that the send needs: treatment 40,
                // posology 8 and user 30.
                dc.MIG_Migracions.InsertOnSubmit(new MIG_Migracion { Tabla = "Plan", Objeto = "tratamiento--40--pos--8--user--30", IDQualeto = aviso.ID, Migrado = true });
                var d = new SBA_DisparoAviso { IDAviso = aviso.ID, Fecha = new DateTime(2024, 3, 5, 8, 0, 0) };
                dc.SBA_DisparoAvisos.InsertOnSubmit(d);
                dc.SubmitChanges();
                disparo = d.ID;
                dc.SBA_AccionRealizadas.InsertOnSubmit(new SBA_AccionRealizada { IDDisparoAviso = d.ID, Fecha = DateTime.Now, IDTipoAccion = 2, IDRealizador = ID("20", "Trabajador").Value, IDTipoRealizador = 1 });
                dc.SubmitChanges();
            }
            // Giving the medication motive is what makes the service treat this firing as a
            // treatment rather than a task.
            var motivo = new SAMotivoCodificacion { ID = ID("Motivo_Tratamientos_Galtevia", "TipoMotivoAccion").Value };
            Programa.Servidor.EnviarEvento(null, new SAEvento_DisparoAvisoFinalizado
            {
                Aviso = new SAAviso { IDAviso = idAviso, IDTipoAviso = 2, Referencia = new SAActorAviso_Cliente { ID = ID(30, "Cliente").Value }, Motivo = motivo },
                DisparoAviso = new SADisparoAviso { IDDisparoAviso = disparo, Fecha = new DateTime(2024, 3, 5, 8, 0, 0) }
            });
            var post = Peer.Esperar("tratamiento").campos;
            Assert.Equal("40", post["tratamiento"]);
            Assert.Equal("8", post["posologia"]);
            // fecha_franja is the date part of the firing time, in year-month-day form. cuenta and
            // usuario are Carla and Ana mapped back to 20 and 30.
            Assert.Equal("2024-03-05", post["fecha_franja"]);
            Assert.Equal("20", post["cuenta"]);
            Assert.Equal("30", post["usuario"]);
            // A sent treatment is recorded under the Tarea table, keyed by the firing id.
            Assert.True(Programa.Esperar(() => ID(disparo, "Tarea") == disparo));
        }

        [Fact]
        public void TareaProgramadaFinalizada_SeEnviaPorUsuarioTareaYFranja()
        {
            Assert.NotNull(_Inicio.Value);
            int disparo, idAviso;
            using (BDDataContext dc = new BDDataContext())
            {
                var aviso = new SBA_Aviso { FechaCreacion = DateTime.Now, IDTipoAviso = 2, Texto = "Aseo" };
                dc.SBA_Avisos.InsertOnSubmit(aviso);
                dc.SubmitChanges();
                idAviso = aviso.ID;
                dc.MIG_Migracions.InsertOnSubmit(new MIG_Migracion { Tabla = "Plan", Objeto = "plan--tarea--50--Aseo--franja--0--usuariotarea--70", IDQualeto = aviso.ID, Migrado = true });
                var d = new SBA_DisparoAviso { IDAviso = aviso.ID, Fecha = new DateTime(2024, 3, 5, 9, 0, 0) };
                dc.SBA_DisparoAvisos.InsertOnSubmit(d);
                dc.SubmitChanges();
                disparo = d.ID;
                dc.SBA_AccionRealizadas.InsertOnSubmit(new SBA_AccionRealizada { IDDisparoAviso = d.ID, Fecha = DateTime.Now, IDTipoAccion = 2, IDRealizador = ID("20", "Trabajador").Value, IDTipoRealizador = 1 });
                dc.SubmitChanges();
            }
            var motivo = new SAMotivoCodificacion { ID = ID("tarea--50--Aseo", "TipoMotivoAccion").Value };
            // The two list parameters carry the answers. Field 7 "tipo" is answered Ducha, and the
            // franjas parameter is answered with the manana slot of id 60. Both are resolved
            // through their mapping keys.
            motivo.ListaParametros.Add(new SAParametroCodificacion { ID = ID("50--7--tipo", "TipoMotivoAccionParametro").Value, TipoParametro = "Lista", Valor = new List<int> { ID("50--Aseo--tipo--Ducha", "ValorLista").Value } });
            motivo.ListaParametros.Add(new SAParametroCodificacion { ID = ID("50--franjas", "TipoMotivoAccionParametro").Value, TipoParametro = "Lista", Valor = new List<int> { ID("50--Aseo--manana--60", "ValorLista").Value } });
            Programa.Servidor.EnviarEvento(null, new SAEvento_DisparoAvisoFinalizado
            {
                Aviso = new SAAviso { IDAviso = idAviso, IDTipoAviso = 2, Referencia = new SAActorAviso_Cliente { ID = ID(30, "Cliente").Value }, Motivo = motivo },
                DisparoAviso = new SADisparoAviso { IDDisparoAviso = disparo, Fecha = new DateTime(2024, 3, 5, 9, 0, 0) }
            });
            var post = Peer.Esperar("tarea").campos;
            // The form identifies the work by assignment 70 and slot id 60. It sends the list
            // answer's text under the field's name and has no tarea_id field.
            Assert.Equal("70", post["usuarios_tareas_id"]);
            Assert.Equal("60", post["franja"]);
            Assert.Equal("Ducha", post["tipo"]);
            Assert.False(post.ContainsKey("tarea_id"));
        }

        [Fact]
        public void Configuracion_ValidarPruebaLaConexionConPlantas()
        {
            // Drains earlier requests so that only Validar's own GET can satisfy the check. This
            // test never touches _Inicio.
            while (Peer.Gets.TryDequeue(out _)) { }
            new Cfg_Servicio_MigracionGaltevia { ApiKey = "clave", TiempoMigracion = 1, UnidadesMigracion = PAComun.Clases.ServicioMigracion.TipoUnidadTiempoMigracion.Horas }.Validar();
            Assert.True(Programa.Esperar(() => Peer.Gets.Contains("plantas")));
        }

        [Fact]
        public void Residentes_ConNIFValidoSonDNI_YLosDemasPasaporte()
        {
            Assert.NotNull(_Inicio.Value);
            // 12345678Z has the right check letter, since 12345678 mod 23 is 14, which selects Z,
            // so Ciro must get document type 1. AB1234567 is not a valid NIF, so Lia must get the
            // Pasaporte type.
            Peer.Tablas["usuario"].Add(JObject.Parse("{id:32, nombre:'Ciro', apellidos:'Lago', nif:'12345678Z', habitacion:'', cama:''}"));
            Peer.Tablas["usuario"].Add(JObject.Parse("{id:33, nombre:'Lia', apellidos:'Mar', nif:'AB1234567', habitacion:'', cama:''}"));
            Assert.Contains("*** PROCESO DE MIGRACIÓN FINALIZADO CORRECTAMENTE ***", Iniciar());
            using (BDDataContext dc = new BDDataContext())
            {
                int ciro = ID(32, "Cliente").Value, lia = ID(33, "Cliente").Value;
                Assert.Equal(1, dc.PAC_Personas.Single(p => p.ID == ciro).IDTipoDocumento);
                Assert.Equal(dc.PAC_TipoDocumentos.Single(t => t.Texto == "Pasaporte").ID, dc.PAC_Personas.Single(p => p.ID == lia).IDTipoDocumento);
            }
        }
    }
}
