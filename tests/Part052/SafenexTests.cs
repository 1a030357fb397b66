/*
 * Tests the service that takes NFC round readings from a websocket client at the /Snx path, stores
 * them, and closes rounds into saved steps. All tests share one port chosen at class load, and
 * Arrancar stops and restarts the service with a given port before each test. Round closing is
 * driven either by a FIN message from the client or by sending PGEvento_CerrarRonda directly.
 * Results are checked in the database and in the message grid of the service's window.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using BD;
using Eventos;
using PAComun.Clases;
using PAServidor.Tests;
using WebSocketSharp;
using Xunit;

namespace PAServidor.Tests.Part052
{
    [Collection("Safenex")]
    public class SafenexTests
    {
        // The service's websocket server is static and keeps the port it was first made with.
        private static readonly int Puerto = PuertoLibre();

        /// <summary>
        /// Binding to port 0 lets the system pick a free loopback port, which is read and released
        /// so the service can bind it.
        /// </summary>
        private static int PuertoLibre()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        /// <summary>
        /// Stopping first means each call applies the new configuration even when the service is
        /// already running.
        /// </summary>
        private static Servicio_Nornerex.Servicio_Nornerex Arrancar(int puerto)
        {
            var servicio = Programa.Servicio<Servicio_Nornerex.Servicio_Nornerex>();
            Programa.Servidor.FinalizarServicio(servicio);
            servicio.Configuracion = new ConfiguracionRondas { Puerto = puerto };
            Programa.Servidor.IniciarServicio(servicio);
            // The service reports itself started even with port 0, as the first test shows; it
            // only logs that no port is set.
            Assert.True(servicio.Iniciado);
            return servicio;
        }

        private static string[][] Filas(Servicio_Nornerex.Servicio_Nornerex servicio)
        {
            DataGridView rejilla = (DataGridView)servicio.Ventana.Controls.Find("ListaMensajes", true).Single();
            // Grid cells are read on the window's thread through Programa.EnVentana, as WinForms
            // controls require. In each row, column 1 is the sender, column 2 the receiver and
            // column 3 the text, as the LogSrv call in the last test shows.
            return Programa.EnVentana(() => rejilla.Rows.Cast<DataGridViewRow>()
                .Select(f => f.Cells.Cast<DataGridViewCell>().Select(c => (string)c.Value).ToArray()).ToArray());
        }

        private static WebSocket Conectar(BlockingCollection<string> respuestas)
        {
            WebSocket ws = new WebSocket($"ws://127.0.0.1:{Puerto}/Snx");
            // Replies are queued in the blocking collection so the test can wait for each one with
            // a timeout.
            ws.OnMessage += (s, e) => respuestas.Add(e.Data);
            ws.Connect();
            return ws;
        }

        [Fact]
        public void Arranque_SirveSnxSoloConPuertoYLaParadaQuitaLaRuta()
        {
            var servicio = Arrancar(0);
            // With port 0 the service logs that no port is configured instead of serving.
            Assert.Contains(Filas(servicio), f => f[3] == PAComun.Properties.Resources.NoSeHaConfiguradoElPuerto);

            Arrancar(Puerto);
            Assert.Contains(Filas(servicio), f => f[3] == PAComun.Properties.Resources.ServidorArrancadoCorrectamente);
            using (WebSocket ws = Conectar(new BlockingCollection<string>()))
                Assert.Equal(WebSocketState.Open, ws.ReadyState);

            Programa.Servidor.FinalizarServicio(servicio);
            using (WebSocket ws = Conectar(new BlockingCollection<string>()))
                Assert.NotEqual(WebSocketState.Open, ws.ReadyState);
        }

        [Fact]
        public void App_GuardaLecturasYAlFinCierraLaRonda()
        {
            var servicio = Arrancar(Puerto);
            string guid = Guid.NewGuid().ToString();
            // The probe is opened before any message is sent, so the close event cannot be missed.
            Sonda sonda = Sonda.Escuchar(typeof(PGEvento_CerrarRonda));
            var respuestas = new BlockingCollection<string>();
            using (WebSocket ws = Conectar(respuestas))
            {
                // A reading with the guid and a timestamp, its other fields empty; it is stored as
                // a download row with no tag.
                ws.Send($"NFC\n{guid}\n2026-05-01 10:00:00\n\n\n\n");
                Assert.True(respuestas.TryTake(out string r1, 3000));
                Assert.Equal("OK", r1);
                using (var dc = new BDDataContext())
                    Assert.Single(dc.RON_DescargaNFCs.Where(x => x.GUID == guid && x.IdRecursoTag == null));

                // FIN with the same guid ends the round; the timestamp sent becomes the date of
                // the close event.
                ws.Send($"FIN\n{guid}\n2026-05-01 10:30:00\n");
                Assert.True(respuestas.TryTake(out string r2, 3000));
                Assert.Equal("OK", r2);
            }
            Assert.NotNull(sonda.Esperar<PGEvento_CerrarRonda>(e => e.Guid == guid && e.Fecha == new DateTime(2026, 5, 1, 10, 30, 0)));

            // Polls until the connection's closing is logged, so that the rows checked below are
            // already in the grid.
            Assert.True(Programa.Esperar(() => Filas(servicio).Any(f => f[3] == "Cerrada conexión externa")));
            string[][] filas = Filas(servicio);
            // The client's FIN is logged with the server as receiver; the reply "OK" is logged
            // with the server as sender.
            Assert.Contains(filas, f => f[2] == "Servidor" && f[3] == $"FIN\n{guid}\n2026-05-01 10:30:00\n");
            Assert.Contains(filas, f => f[1] == "Servidor" && f[3] == "OK");
        }

        [Fact]
        public void CerrarRonda_ConSoloElInicio_GuardaPasosYRondaConLaMejorPlantilla()
        {
            var servicio = Arrancar(Puerto);
            string guid = Guid.NewGuid().ToString();
            DateTime t0 = new DateTime(2026, 5, 2, 8, 0, 0);
            int persona, tagA, tagB, plantillaBuena;
            using (var dc = new BDDataContext())
            {
                var p = new PAC_Persona { NombreCompleto = "Vigilante" };
                var a = new REC_Recurso { Nombre = "Tag A", IDTipoRecurso = -5, NSerie = "A-" + guid };
                var b = new REC_Recurso { Nombre = "Tag B", IDTipoRecurso = -5, NSerie = "B-" + guid };
                dc.PAC_Personas.InsertOnSubmit(p);
                dc.REC_Recursos.InsertOnSubmit(a);
                dc.REC_Recursos.InsertOnSubmit(b);
                dc.SubmitChanges();
                persona = p.ID; tagA = a.ID; tagB = b.ID;

                // Two templates: one holds only tag B, the other holds both tags read, so the full
                // one covers every reading.
                var mala = new RON_Plantilla();
                mala.RON_MarcaPlantillas.Add(new RON_MarcaPlantilla { IDRecurso = tagB });
                var buena = new RON_Plantilla();
                buena.RON_MarcaPlantillas.Add(new RON_MarcaPlantilla { IDRecurso = tagA });
                buena.RON_MarcaPlantillas.Add(new RON_MarcaPlantilla { IDRecurso = tagB });
                dc.RON_Plantillas.InsertOnSubmit(mala);
                dc.RON_Plantillas.InsertOnSubmit(buena);

                // One round of four readings: an opening one with no tag, tag A at +10 min, tag B
                // at +20 min and one with an incidence and observations at +25 min.
                dc.RON_DescargaNFCs.InsertAllOnSubmit(new[] {
                    new RON_DescargaNFC { GUID = guid, Fecha = t0, IDPersona = persona },
                    new RON_DescargaNFC { GUID = guid, Fecha = t0.AddMinutes(10), IDPersona = persona, IdRecursoTag = tagA },
                    new RON_DescargaNFC { GUID = guid, Fecha = t0.AddMinutes(20), IDPersona = persona, IdRecursoTag = tagB },
                    new RON_DescargaNFC { GUID = guid, Fecha = t0.AddMinutes(25), IDPersona = persona, IdIncidencia = 7, Observaciones = "Puerta abierta" },
                });
                dc.SubmitChanges();
                plantillaBuena = buena.ID;
            }

            Sonda sonda = Sonda.Escuchar(typeof(PGEvento_InformacionRondaActualizada));
            Programa.Servidor.EnviarEvento(null, new PGEvento_CerrarRonda { Guid = guid, Fecha = t0.AddMinutes(45) });
            var ev = sonda.Esperar<PGEvento_InformacionRondaActualizada>(e => e.IDTrabajador == persona);
            Assert.NotNull(ev);
            Assert.True(ev.RepintarPlano);
            // Any error row in the log is passed as the assertion message, so a failure shows the
            // service's own text.
            string error = Filas(servicio).FirstOrDefault(f => f[3].StartsWith("Se ha producido un error"))?[3];
            Assert.True(error == null, error);

            using (var dc = new BDDataContext())
            {
                // Closing the round removes its downloaded readings.
                Assert.Empty(dc.RON_DescargaNFCs.Where(x => x.GUID == guid));
                RON_Ronda ronda = dc.RON_Rondas.Single(r => r.IDPersona == persona);
                var pasos = dc.RON_Pasos.Where(x => x.IDDescarga == ronda.IDDescarga).OrderBy(x => x.Orden).ToList();
                // Four readings plus the close give five steps, in order of Orden; the second
                // carries tag A's serial and the fourth the observations.
                Assert.Equal(new byte[] { 5, 2, 2, 3, 6 }, pasos.Select(x => x.Tipo).ToArray());
                Assert.Equal("A-" + guid, pasos[1].CodigoRFID);
                Assert.Equal("Puerta abierta", pasos[3].Observaciones);
                // The template covering both tags read is chosen, with 100 as the percentage.
                Assert.Equal(plantillaBuena, ronda.IDPlantilla);
                Assert.Equal((byte)100, ronda.Porcentaje);
                // Minutes run from the first reading at t0 to the close at t0 + 45.
                Assert.Equal(45, ronda.Minutos);
                Assert.Equal(1, ronda.Incidencias);
                // Here and in the next test PasoFinal equals the number of steps minus one.
                Assert.Equal(4, ronda.PasoFinal);
            }
        }

        [Fact]
        public void CerrarRonda_ConUnaLecturaDeUnTagSinCodigo_GuardaLaRondaHastaElPasoFin()
        {
            var servicio = Arrancar(Puerto);
            string guid = Guid.NewGuid().ToString();
            DateTime t0 = new DateTime(2026, 5, 3, 8, 0, 0);
            int persona;
            using (var dc = new BDDataContext())
            {
                var p = new PAC_Persona { NombreCompleto = "Vigilante sin código" };
                dc.PAC_Personas.InsertOnSubmit(p);
                dc.SubmitChanges();
                persona = p.ID;
                // The tag read was removed since, so it has no code row.
                dc.RON_DescargaNFCs.InsertAllOnSubmit(new[] {
                    new RON_DescargaNFC { GUID = guid, Fecha = t0, IDPersona = persona },
                    new RON_DescargaNFC { GUID = guid, Fecha = t0.AddMinutes(5), IDPersona = persona, IdRecursoTag = 987654 },
                });
                dc.SubmitChanges();
            }

            Sonda sonda = Sonda.Escuchar(typeof(PGEvento_InformacionRondaActualizada));
            Programa.Servidor.EnviarEvento(null, new PGEvento_CerrarRonda { Guid = guid, Fecha = t0.AddMinutes(15) });
            Assert.NotNull(sonda.Esperar<PGEvento_InformacionRondaActualizada>(e => e.IDTrabajador == persona));
            // Any log row naming this guid is treated as an error report.
            string error = Filas(servicio).FirstOrDefault(f => f[3].Contains(guid))?[3];
            Assert.True(error == null, error);

            using (var dc = new BDDataContext())
            {
                RON_Ronda ronda = dc.RON_Rondas.Single(r => r.IDPersona == persona);
                var pasos = dc.RON_Pasos.Where(x => x.IDDescarga == ronda.IDDescarga).OrderBy(x => x.Orden).ToList();
                // Both readings and the close still give three steps despite the missing tag row.
                Assert.Equal(new byte[] { 5, 2, 6 }, pasos.Select(x => x.Tipo).ToArray());
                Assert.Equal(2, ronda.PasoFinal);
            }
        }

        [Fact]
        public void Ventana_GuardaLosUltimos500Mensajes()
        {
            var servicio = Arrancar(Puerto);
            // LogSrv is static and called directly, with text, sender and receiver.
            for (int i = 0; i < 510; i++)
                Servicio_Nornerex.Servicio_Nornerex.LogSrv("Mensaje " + i, "De", "A");
            string[][] filas = Filas(servicio);
            // Only 500 rows are kept out of 510, and the last holds message 509, so the oldest
            // rows are dropped first.
            Assert.Equal(500, filas.Length);
            Assert.Equal(new[] { "De", "A", "Mensaje 509" }, filas.Last().Skip(1).ToArray());
        }
    }
}
