/*
 * Tests the FEIG UHF antenna integration service. The fixture stores two zones, a person with a
 * tag and a forbidden zone, two concentrators and two antennas, then starts the service with a
 * fast cache reload. LectorFEIG plays a reader: it connects to the notification port and writes a
 * "BRM" block of reads or a "DIAG" report, each ended by an empty line. Tests check the results
 * through TagUHFEnCampoEventArgs caught by a Sonda, through REC_Incidencias rows counted by type
 * and text, and through the rows of the window's grids. Because the fixture is shared across the
 * class, incidence counts are taken before a step and compared afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using BD;
using PAComun.Clases;
using PAComun.ConfiguracionRecursosXML;
using PAComun.ServicioIntegracionAntenasFEIG;
using PGNucleo;
using Xunit;

namespace PAServidor.Tests.Part024
{
    /// <summary>A FEIG reader pushing its notifications to the service's notification port on 127.0.0.1 (stubs/FEDM).</summary>
    public class LectorFEIG : IDisposable
    {
        private readonly TcpClient _Cliente;
        private readonly StreamWriter _Escritor;

        public LectorFEIG(int puerto, string ipLocal = "127.0.0.1")
        {
            _Cliente = new TcpClient(new IPEndPoint(IPAddress.Parse(ipLocal), 0));
            _Cliente.Connect(IPAddress.Loopback, puerto);
            // AutoFlush pushes each block onto the socket as soon as Write returns.
            _Escritor = new StreamWriter(_Cliente.GetStream()) { AutoFlush = true, NewLine = "\n" };
        }

        /// <summary>A buffered-read notification: each read as "antenna mask;IDD".</summary>
        public void Leer(params string[] lecturas) => _Escritor.Write("BRM\n" + string.Join("", lecturas.Select(l => l + "\n")) + "\n");

        /// <summary>
        /// The report text follows the "DIAG" line, and the extra "\n" leaves the empty line that
        /// ends the block.
        /// </summary>
        public void Diagnostico(string informe) => _Escritor.Write("DIAG\n" + informe + "\n\n");

        /// <summary>
        /// Binds port 0, reads the port the OS assigned and releases it, so the service can be told
        /// to listen there.
        /// </summary>
        public static int PuertoLibre()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        /// <summary>
        /// Returns true when a connection to the port succeeds, closing the client at once; a
        /// SocketException, as when nothing listens, gives false.
        /// </summary>
        public static bool Escucha(int puerto)
        {
            try
            {
                using (new TcpClient("127.0.0.1", puerto))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public static int Crear(REC_Recurso r)
        {
            using (BDDataContext dc = new BDDataContext())
            {
                dc.REC_Recursos.InsertOnSubmit(r);
                dc.SubmitChanges();
                return r.ID;
            }
        }

        public static int CrearZona(string nombre)
        {
            using (BDDataContext dc = new BDDataContext())
            {
                PLA_Zona zona = new PLA_Zona { Nombre = nombre, IDTipoZona = 1, IDPadre = 1 };
                dc.PLA_Zonas.InsertOnSubmit(zona);
                dc.SubmitChanges();
                return zona.ID;
            }
        }

        /// <summary>Removes the concentrators and antennas (types -86, -87) that a test made.</summary>
        public static void BorrarRecursosUHF()
        {
            // Plain SQL removes every row of these types, not only the fixture's; persons, tags
            // and zones stay.
            using (BDDataContext dc = new BDDataContext())
                dc.ExecuteCommand("DELETE FROM REC_Recursos WHERE IDTipoRecurso IN ({0}, {1})", -86, -87);
        }

        public static int Incidencias(int? idRecurso, int tipo, string texto)
        {
            // The type filter runs in the database, while the resource and text checks run in
            // memory. There, a null idRecurso matches only incidences with no resource; for
            // example, (null, -5, "concentrador no instalado") counts those raised by an unknown
            // reader.
            using (BDDataContext dc = new BDDataContext())
                return dc.REC_Incidencias.Where(i => i.IDTipoIncidencia == tipo).AsEnumerable().Count(i => i.IDRecurso == idRecurso && i.Descripcion.Contains(texto));
        }

        public void Dispose() => _Cliente.Close();
    }

    public class AntenasFEIGFixture : IDisposable
    {
        public Servicio_IntegracionAntenasFEIG.Servicio_IntegracionAntenasFEIG Servicio;
        /// <summary>
        /// The free port is picked at construction, before the concentrator row that stores it is
        /// created.
        /// </summary>
        public int Puerto = LectorFEIG.PuertoLibre();
        /// <summary>
        /// Holds a port on every address so the service cannot open it for the second concentrator;
        /// the start test expects exactly one "ya utilizado" incidence for that row.
        /// </summary>
        public TcpListener Ocupado = new TcpListener(IPAddress.Any, 0);
        public int IDConcentrador, IDOcupado, IDAntena1, IDAntena2, IDZonaProhibida, IDZonaLibre, IDPersona;

        /// <summary>
        /// Creates the person, then a type -88 resource holding the tag text in NSerie and linked
        /// to the person, then a LOC_ZonaProhibidas row by plain SQL. SubmitChanges runs first so
        /// that p.ID is set before it is used.
        /// </summary>
        public static int CrearPersona(string nombre, string tag, int idZonaProhibida)
        {
            using (BDDataContext dc = new BDDataContext())
            {
                PAC_Persona p = new PAC_Persona { NombreCompleto = nombre };
                dc.PAC_Personas.InsertOnSubmit(p);
                dc.SubmitChanges();
                dc.REC_Recursos.InsertOnSubmit(new REC_Recurso { Nombre = "TAG " + nombre, IDTipoRecurso = -88, IDPersona = p.ID, NSerie = tag });
                dc.SubmitChanges();
                dc.ExecuteCommand("INSERT INTO LOC_ZonaProhibidas (IDPersona, IDZona) VALUES ({0}, {1})", p.ID, idZonaProhibida);
                return p.ID;
            }
        }

        public AntenasFEIGFixture()
        {
            Assert.NotNull(Programa.Servidor); // the program starts on a new database: start it before making rows
            Ocupado.Start();
            IDZonaProhibida = LectorFEIG.CrearZona("Salida jardín");
            IDZonaLibre = LectorFEIG.CrearZona("Comedor");
            IDPersona = CrearPersona("Ana Errante", "A1B2C3D4TT", IDZonaProhibida);
            IDConcentrador = LectorFEIG.Crear(new REC_Recurso { Nombre = "LRU 1", IDTipoRecurso = -86,
                Configuracion = new Concentrador_ID_ISC_LRU1002_EU { IPConcentrador = "127.0.0.1", PuertoNotificacion = Puerto, SerialNumber = "SN-1" }.Serializar() });
            IDOcupado = LectorFEIG.Crear(new REC_Recurso { Nombre = "LRU 3", IDTipoRecurso = -86,
                Configuracion = new Concentrador_ID_ISC_LRU1002_EU { IPConcentrador = "192.0.2.8", PuertoNotificacion = ((IPEndPoint)Ocupado.LocalEndpoint).Port }.Serializar() });
            // Antenna 1 is on connection 1 in the forbidden zone, and antenna 2 is on connection 2
            // in the free zone. A read's mask picks the connection: 1 for antenna 1, 2 for antenna
            // 2.
            IDAntena1 = LectorFEIG.Crear(new REC_Recurso { Nombre = "Antena jardín", IDTipoRecurso = -87, IDRecursoPadre = IDConcentrador, IDZona = IDZonaProhibida, NSerie = "ANT-1",
                Configuracion = new Antena_RenneRix { ConexionConcentrador = 1 }.Serializar() });
            IDAntena2 = LectorFEIG.Crear(new REC_Recurso { Nombre = "Antena comedor", IDTipoRecurso = -87, IDRecursoPadre = IDConcentrador, IDZona = IDZonaLibre,
                Configuracion = new Antena_RenneRix { ConexionConcentrador = 2 }.Serializar() });
            Servicio = Programa.Servicio<Servicio_IntegracionAntenasFEIG.Servicio_IntegracionAntenasFEIG>();
            // Both settings are made before IniciarServicio, so the service starts with them.
            Servicio.MiConfiguracion.TiempoEntreActualizacionesCacheBD = 0.02; // reload every 1.2 s
            // The notice period; the repeated read in the forbidden-zone test must fall inside it
            // so that it gives no notice.
            Servicio.MiConfiguracion.TiempoEntreNotificaciones = 60;
            Programa.Servidor.IniciarServicio(Servicio);
        }

        public void Dispose()
        {
            // The service ends before its rows are deleted, and the listener holding the port is
            // released in between.
            Programa.Servidor.FinalizarServicio(Servicio);
            Ocupado.Stop();
            LectorFEIG.BorrarRecursosUHF();
        }
    }

    [Collection("AntenasFEIG")]
    public class AntenasFEIGTests : IClassFixture<AntenasFEIGFixture>
    {
        private readonly AntenasFEIGFixture _F;

        public AntenasFEIGTests(AntenasFEIGFixture f)
        {
            _F = f;
        }

        /// <summary>
        /// Finds the grid by name anywhere in the window and, on the window thread, returns the raw
        /// cell values of the row whose Tag is id, or null if there is none.
        /// </summary>
        private object[] Fila(string rejilla, int id)
        {
            DataGridView dgv = (DataGridView)_F.Servicio.Ventana.Controls.Find(rejilla, true).Single();
            return Programa.EnVentana(() => dgv.Rows.Cast<DataGridViewRow>().Where(f => (int)f.Tag == id)
                .Select(f => f.Cells.Cast<DataGridViewCell>().Select(c => c.Value).ToArray()).FirstOrDefault());
        }

        [Fact]
        public void Inicio_EscuchaEnElPuertoDeCadaConcentrador_YAvisaDelPuertoOcupado()
        {
            Assert.True(_F.Servicio.Iniciado);
            Assert.True(LectorFEIG.Escucha(_F.Puerto));
            // Exactly one type -6 incidence saying the port is already used is expected for the
            // Ocupado concentrator.
            Assert.Equal(1, LectorFEIG.Incidencias(_F.IDOcupado, -6, "ya utilizado"));
        }

        [Fact]
        public void Lectura_EnZonaProhibida_AvisaUnaVezPorPeriodo_YNoEnZonaPermitida()
        {
            Sonda sonda = Sonda.Escuchar(typeof(TagUHFEnCampoEventArgs));
            using (LectorFEIG lector = new LectorFEIG(_F.Puerto))
            {
                // Mask 2 is antenna 2 in the free zone, so no notice comes within 1 s.
                lector.Leer("2;E2003412A1B2C3D4");
                Assert.Null(sonda.Esperar<TagUHFEnCampoEventArgs>(null, 1000));
                // Mask 1 is antenna 1 in the forbidden zone. The first read is Ana's tag and the
                // second is a tag no stored person holds, so one notice is expected, carrying the
                // stored tag text, the person, the antenna and the zone.
                lector.Leer("1;E2003412A1B2C3D4", "1;E200341200000000");
                TagUHFEnCampoEventArgs e = sonda.Esperar<TagUHFEnCampoEventArgs>();
                Assert.NotNull(e);
                Assert.Equal("A1B2C3D4TT", e.Tag);
                Assert.Equal(_F.IDPersona, e.Persona);
                Assert.Equal(_F.IDAntena1, e.Antena);
                Assert.Equal(_F.IDZonaProhibida, e.Zona);
                // The same read again, inside TiempoEntreNotificaciones, gives no second notice.
                lector.Leer("1;E2003412A1B2C3D4");
                Assert.Null(sonda.Esperar<TagUHFEnCampoEventArgs>(null, 1000));
            }
        }

        [Fact]
        public void Lectura_DeAntenaODeConcentradorNoInstalados_EscribeIncidencia()
        {
            int antes = LectorFEIG.Incidencias(_F.IDConcentrador, -5, "antena 4");
            using (LectorFEIG lector = new LectorFEIG(_F.Puerto))
                lector.Leer("8;E2003412A1B2C3D4");
            Assert.True(Programa.Esperar(() => LectorFEIG.Incidencias(_F.IDConcentrador, -5, "antena 4") == antes + 1));
            using (LectorFEIG lector = new LectorFEIG(_F.Puerto, "127.0.0.2"))
                lector.Leer("1;E2003412A1B2C3D4");
            Assert.True(Programa.Esperar(() => LectorFEIG.Incidencias(null, -5, "concentrador no instalado") == 1));
        }

        [Fact]
        public void Diagnostico_FijaElEstadoDelConcentradorYDeSusAntenas()
        {
            using (LectorFEIG lector = new LectorFEIG(_F.Puerto))
            {
                lector.Diagnostico("Sin lineas de antenas"); // changes nothing, and the next report on the connection is still read
                lector.Diagnostico("Antenas\n\t0: fallo No\n\t1: fallo Sí\n\t2: fallo No\n\t3: fallo No");
            }
            Assert.True(Programa.Esperar(() => "Antenas: 1 OK, 2 ERROR, 3 OK, 4 OK".Equals(Fila("_DGVConcentradores", _F.IDConcentrador)[5])));
            Assert.Equal("ERROR", Fila("_DGVConcentradores", _F.IDConcentrador)[3].ToString());
            // Column 5 of the antennas grid then shows antenna 1 connected and antenna 2, the
            // failed line, disconnected.
            Assert.True(Programa.Esperar(() => "Conectado".Equals(Fila("_DGVAntenas", _F.IDAntena1)[5].ToString())));
            Assert.True(Programa.Esperar(() => "Desconectado".Equals(Fila("_DGVAntenas", _F.IDAntena2)[5].ToString())));
        }

        [Fact]
        public void Recarga_LeeLosTagsYZonasNuevos()
        {
            Sonda sonda = Sonda.Escuchar(typeof(TagUHFEnCampoEventArgs));
            // Luis's tag is stored after the service started, so the read finds him only after a
            // cache reload.
            int idPersona = AntenasFEIGFixture.CrearPersona("Luis Errante", "0BADCAFETT", _F.IDZonaProhibida);
            // Waiting 2.5 s leaves room for more than one 1.2 s reload before the read is sent.
            System.Threading.Thread.Sleep(2500);
            using (LectorFEIG lector = new LectorFEIG(_F.Puerto))
                lector.Leer("1;E20034120BADCAFE");
            Assert.NotNull(sonda.Esperar<TagUHFEnCampoEventArgs>(e => e.Persona == idPersona));
        }

        [Fact]
        public void RecursoModificado_AltaEIniciaSuLector_BajaLoDetiene()
        {
            int puerto = LectorFEIG.PuertoLibre();
            // The new concentrator gets a free port; the test checks only whether something
            // listens there.
            int id = LectorFEIG.Crear(new REC_Recurso { Nombre = "LRU 4", IDTipoRecurso = -86,
                Configuracion = new Concentrador_ID_ISC_LRU1002_EU { IPConcentrador = "192.0.2.9", PuertoNotificacion = puerto }.Serializar() });
            // Añadida makes the service open the port, and Eliminada then closes it, which shows
            // as Escucha turning false; the row itself stays.
            Programa.Servidor.EnviarEvento(null, new PAEvento_RecursoModificado { IDRecurso = id, IDTipoRecurso = -86, AccionRealizada = PAEvento_RecursoModificado.TipoAccion.Añadida });
            Assert.True(Programa.Esperar(() => LectorFEIG.Escucha(puerto)));
            Programa.Servidor.EnviarEvento(null, new PAEvento_RecursoModificado { IDRecurso = id, IDTipoRecurso = -86, AccionRealizada = PAEvento_RecursoModificado.TipoAccion.Eliminada });
            Assert.True(Programa.Esperar(() => !LectorFEIG.Escucha(puerto)));
        }

        /// <summary>Sends the event and waits until the server has handed it to every service.</summary>
        private static void Procesar(PGEvento evento)
        {
            Programa.Servidor.EnviarEvento(null, evento);
            // EsperarEventos must return true before the test goes on.
            Assert.True(Programa.EsperarEventos());
        }

        [Fact]
        public void RecursoModificado_AntenaAñadida_ConfiguracionRecargada_YEliminada()
        {
            Func<int, string> config = conexion => new Antena_RenneRix { ConexionConcentrador = conexion }.Serializar();
            // The new antenna is on connection 3 of the fixture's concentrator, in the free zone.
            int id = LectorFEIG.Crear(new REC_Recurso { Nombre = "Antena pasillo", IDTipoRecurso = -87, IDRecursoPadre = _F.IDConcentrador, IDZona = _F.IDZonaLibre, Configuracion = config(3) });
            Func<int, int> incidencias = n => LectorFEIG.Incidencias(_F.IDConcentrador, -5, "antena " + n);
            // Counts start from the current values, since the shared fixture may already hold
            // "antena 3" and "antena 4" incidences.
            int antes3 = incidencias(3), antes4 = incidencias(4);
            // the service handles each event on its own thread: the case reads once its cache holds the change
            Func<Antena_RenneRix> enCache = () => (((System.Collections.Generic.List<Servicio_IntegracionAntenasFEIG.Models.RecursoHardware>)_F.Servicio.GetType()
                .GetField("ListaRecursosHardware", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(_F.Servicio))
                .Find(r => r.IDRecurso == id)?.ConfigRecurso) as Antena_RenneRix;
            // After the event, the test polls the service's private cache by reflection until the
            // antenna's connection reads 3.
            Procesar(new PAEvento_RecursoModificado { IDRecurso = id, IDTipoRecurso = -87, AccionRealizada = PAEvento_RecursoModificado.TipoAccion.Añadida });
            Assert.True(Programa.Esperar(() => enCache()?.ConexionConcentrador == 3));
            using (LectorFEIG lector = new LectorFEIG(_F.Puerto))
            {
                // Mask 4 is connection 3, now installed, and mask 8 is connection 4, which is not:
                // only the "antena 4" count rises, by one.
                lector.Leer("4;E2003412FFFFFFFF", "8;E2003412FFFFFFFF");
                Assert.True(Programa.Esperar(() => incidencias(4) == antes4 + 1));
                using (BDDataContext dc = new BDDataContext())
                {
                    dc.REC_Recursos.Single(r => r.ID == id).Configuracion = config(4);
                    dc.SubmitChanges();
                }
                // The row is changed first and the event then makes the service reload it; the
                // cache must read 4 before the next reads are sent.
                Procesar(new PAEvento_RecursoModificado { IDRecurso = id, IDTipoRecurso = -87, ConfiguracionModificada = true });
                Assert.True(Programa.Esperar(() => enCache()?.ConexionConcentrador == 4));
                // Now mask 8 reaches the antenna on connection 4 and mask 4 reaches the empty
                // connection 3, so only "antena 3" rises.
                lector.Leer("8;E2003412FFFFFFFF", "4;E2003412FFFFFFFF");
                Assert.True(Programa.Esperar(() => incidencias(3) == antes3 + 1));
                // The row goes before the event, as when it is deleted: the fixture's 1.2 s reload would bring it back.
                using (BDDataContext dc = new BDDataContext())
                {
                    dc.REC_Recursos.DeleteOnSubmit(dc.REC_Recursos.Single(r => r.ID == id));
                    dc.SubmitChanges();
                }
                Procesar(new PAEvento_RecursoModificado { IDRecurso = id, IDTipoRecurso = -87, AccionRealizada = PAEvento_RecursoModificado.TipoAccion.Eliminada });
                // Once the cache no longer holds the antenna, mask 8 again has no antenna behind
                // it, so "antena 4" ends two above its starting count.
                Assert.True(Programa.Esperar(() => enCache() == null));
                lector.Leer("8;E2003412FFFFFFFF");
                Assert.True(Programa.Esperar(() => incidencias(4) == antes4 + 2));
            }
        }

        [Fact]
        public void Ventana_MuestraElLogLosConcentradoresYLasAntenas()
        {
            // Columns 0 to 2 of a concentrator row hold its ID, serial number and IP; columns 0 to
            // 3 of an antenna row hold its ID, concentrator ID, connection and serial number.
            Assert.Equal(new object[] { _F.IDConcentrador, "SN-1", "127.0.0.1" }, Fila("_DGVConcentradores", _F.IDConcentrador).Take(3));
            Assert.Equal(new object[] { _F.IDAntena1, _F.IDConcentrador, 1, "ANT-1" }, Fila("_DGVAntenas", _F.IDAntena1).Take(4));
            DataGridView log = (DataGridView)_F.Servicio.Ventana.Controls.Find("_DGVLog", true).Single();
            // The log grid keeps the message text in column 1, and the start message must be among
            // its rows.
            Assert.Contains("Servicio iniciado", Programa.EnVentana(() => log.Rows.Cast<DataGridViewRow>().Select(f => (string)f.Cells[1].Value).ToList()));
        }
    }
}
