/*
 * These tests drive the mobile-integration service inside the running program. They seed rows
 * through BDDataContext or raw SQL, call its REST host on localhost:8090 and check three things:
 * the stored device configuration, the rows in the service window's grids, and the events a Sonda
 * catches. Outgoing GCM posts are caught by PasarelaGCM, which points the process-wide default web
 * proxy at a local listener and queues each raw request. All tests use one service through
 * Programa, so most begin with EsperarREST and seed rows with their own ids in the 32xx range. The
 * xUnit collection keeps them from running in parallel with other tests that share it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BD;
using Eventos;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using PAComun.ServicioAlarmas;
using PAComun.SistemaAvisos;
using PGNucleo;
using Xunit;
using Servicio = Servicio_IntegracionMovil.Servicio_IntegracionMovil;

namespace PAServidor.Tests.Part032
{
    /// <summary>Plays GCM: an HTTP proxy on 127.0.0.1 that keeps each request's body and answers 200.</summary>
    public sealed class PasarelaGCM : IDisposable
    {
        /// <summary>
        /// The port is fixed, so only one PasarelaGCM can listen at a time. A second instance would
        /// fail in Start while the first is still open.
        /// </summary>
        private readonly TcpListener _Escucha = new TcpListener(IPAddress.Loopback, 18090);
        /// <summary>
        /// WebRequest.DefaultWebProxy is process-wide. It is saved here so Dispose can put it back.
        /// While the gateway lives, every request that uses the default proxy reaches this
        /// listener, which is why Llamar clears its own Proxy.
        /// </summary>
        private readonly IWebProxy _Anterior = WebRequest.DefaultWebProxy;
        /// <summary>
        /// Each item is the raw header text followed by the UTF-8 body, in the order the requests
        /// arrived.
        /// </summary>
        public readonly BlockingCollection<string> Recibidos = new BlockingCollection<string>();

        public PasarelaGCM()
        {
            _Escucha.Start();
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", 18090);
            // The loop runs on a background thread so it does not keep the test process alive. It
            // ends when Dispose stops the listener and AcceptTcpClient throws. The empty catch
            // swallows that exception and any other one, which quietly ends the loop.
            new Thread(() =>
            {
                try
                {
                    // Only one request is handled per connection. The reply says Connection:
                    // close, and the client is disposed after it.
                    while (true)
                        using (TcpClient cliente = _Escucha.AcceptTcpClient())
                        {
                            NetworkStream flujo = cliente.GetStream();
                            string cabecera = "";
                            // The header is read one byte at a time up to the blank line, so no
                            // byte of the body is consumed. Each byte is cast straight to char, so
                            // the header is taken as ASCII.
                            while (!cabecera.EndsWith("\r\n\r\n"))
                                cabecera += (char)flujo.ReadByte();
                            // Splitting on '\n' leaves a trailing '\r' on each line, and Trim
                            // removes it. Substring(15) skips the 15 characters of
                            // "Content-Length:". For example, "Content-Length: 120\r" becomes "
                            // 120\r", then "120".
                            int longitud = int.Parse(cabecera.Split('\n').First(l => l.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)).Substring(15).Trim());
                            byte[] cuerpo = new byte[longitud];
                            // Read may return fewer bytes than asked for, so it is called again
                            // until the whole body is in.
                            for (int n = 0; n < longitud;)
                                n += flujo.Read(cuerpo, n, longitud - n);
                            // The request is queued before the reply is written, so it is already
                            // in Recibidos when the sender sees 200.
                            Recibidos.Add(cabecera + Encoding.UTF8.GetString(cuerpo));
                            // An empty 200 is the only answer any sender gets.
                            byte[] respuesta = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                            flujo.Write(respuesta, 0, respuesta.Length);
                        }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// On timeout this returns null instead of throwing, which lets tests assert that nothing
        /// more was sent, as in Assert.Null(gcm.Esperar(500)).
        /// </summary>
        public string Esperar(int ms = 5000) => Recibidos.TryTake(out string r, ms) ? r : null;

        public void Dispose()
        {
            // Putting the proxy back sends later requests direct again. Stopping the listener also
            // ends the accept thread.
            WebRequest.DefaultWebProxy = _Anterior;
            _Escucha.Stop();
        }
    }

    [Collection("IntegracionMovil")]
    public class IntegracionMovilTests
    {
        private static Servicio Servicio => Programa.Servicio<Servicio>();

        /// <summary>Calls the app's REST service and returns the JSON answer.</summary>
        private static string Llamar(string ruta)
        {
            // Proxy = null bypasses the default proxy, so REST calls reach the service even while
            // PasarelaGCM has redirected it. DownloadString throws WebException on a refused
            // connection or an error status.
            using (WebClient cliente = new WebClient { Proxy = null, Encoding = Encoding.UTF8 })
                return cliente.DownloadString("http://localhost:8090" + ruta);
        }

        /// <summary>Starts the program (once) and waits for the service's REST host to answer.</summary>
        private static void EsperarREST()
        {
            Assert.True(Servicio.Iniciado);
            // This polls /alarms until it answers the JSON string "ok". While the host is not yet
            // listening, the WebException counts as not ready rather than as a failure.
            Assert.True(Programa.Esperar(() => { try { return Llamar("/alarms") == "\"ok\""; } catch (WebException) { return false; } }));
        }

        /// <summary>Restarts the service as the server does, and waits for its REST service.</summary>
        private static void Reiniciar()
        {
            // The stop comes before the start, as on the server. The host may not answer right
            // after IniciarServicio, so EsperarREST polls for it.
            Programa.Servidor.FinalizarServicio(Servicio);
            Programa.Servidor.IniciarServicio(Servicio);
            EsperarREST();
        }

        /// <summary>
        /// This inserts a resource of type -68 whose Configuracion is the serialized
        /// DispositivoAndroid. SubmitChanges fills in the generated ID, which is then returned.
        /// </summary>
        private static int Dispositivo(string nombre, DispositivoAndroid configuracion)
        {
            using (BDDataContext dc = new BDDataContext())
            {
                REC_Recurso r = new REC_Recurso { Nombre = nombre, IDTipoRecurso = -68, Configuracion = configuracion.Serializar() };
                dc.REC_Recursos.InsertOnSubmit(r);
                dc.SubmitChanges();
                return r.ID;
            }
        }

        /// <summary>
        /// Single throws if the id is missing. The cast assumes the stored configuration is a
        /// DispositivoAndroid.
        /// </summary>
        private static DispositivoAndroid Leer(int id)
        {
            using (BDDataContext dc = new BDDataContext())
                return (DispositivoAndroid)dc.REC_Recursos.Single(x => x.ID == id).LeerConfiguracion();
        }

        /// <summary>
        /// WinForms controls belong to the thread that made them, so the grid is read through
        /// Programa.EnVentana. Find searches nested controls, and Single requires exactly one
        /// match. Each row becomes its cells' values, and any value that is not a string reads as
        /// null.
        /// </summary>
        private static string[][] Filas(string rejilla) => Programa.EnVentana(() =>
            ((DataGridView)Servicio.Ventana.Controls.Find(rejilla, true).Single()).Rows.Cast<DataGridViewRow>()
                .Select(f => f.Cells.Cast<DataGridViewCell>().Select(c => c.Value as string).ToArray()).ToArray());

        /// <summary>
        /// ExecuteCommand turns {0}-style placeholders into SQL parameters, so values such as
        /// DateTime.Now are never pasted into the text.
        /// </summary>
        private static void Insertar(string sql, params object[] valores)
        {
            using (BDDataContext dc = new BDDataContext())
                dc.ExecuteCommand(sql, valores);
        }

        /// <summary>
        /// One number serves as the aviso id, the disparo id and the disparo's aviso id. The
        /// default action type 3 keeps an alarm open ("estado" 0). In the tests below, type 4 or a
        /// done action ends it ("estado" 1).
        /// </summary>
        private static void NuevaAlarma(int disparo, string texto, int tipoAccion = 3, SAActorAviso origen = null, SAActorAviso referencia = null)
        {
            Programa.Servidor.EnviarEvento(null, new SAEvento_NuevaAccionPendiente
            {
                Aviso = new SAAviso { IDAviso = disparo, IDTipoAviso = 3, IDZona = 1, Texto = texto, Origen = origen, Referencia = referencia },
                AccionPendiente = new SAAccion_Pendiente { IDTipoAccion = tipoAccion, DisparoAviso = new SADisparoAviso { IDDisparoAviso = disparo, IDAviso = disparo } }
            });
        }

        [Fact]
        public void Arranque_AbreElServicioYPideLasAlarmas_LaParadaLoCierra()
        {
            Assert.True(Servicio.Iniciado);
            // Restarts that other tests' Timer1m ticks queued are done first (a tick handled in the first pass may queue one).
            Assert.True(Programa.EsperarEventos() && Programa.EsperarEventos());
            // The probe is opened before the stop, so the request made when the service starts
            // again cannot be missed.
            Sonda sonda = Sonda.Escuchar(typeof(SAEvento_SolicitarAccionesPendientes));
            Programa.Servidor.FinalizarServicio(Servicio);
            try
            {
                // While the service is stopped its REST host refuses connections, so Llamar
                // throws.
                Assert.Throws<WebException>(() => Llamar("/alarms"));
            }
            finally
            {
                // The restart is in finally so that a failed assertion never leaves the shared
                // service stopped.
                Programa.Servidor.IniciarServicio(Servicio);
            }
            // On start the service asks for pending alarm actions. Filtering on origin 37 ignores
            // requests raised by other services.
            SAEvento_SolicitarAccionesPendientes pedido = sonda.Esperar<SAEvento_SolicitarAccionesPendientes>(e => e.IDServicioOrigen == 37);
            Assert.Equal(SATipoAviso.Alarma, pedido.TipoAviso);
            EsperarREST();
        }

        [Fact]
        public void Registro_GuardaTokenEId_LoMuestraYPideLasAlarmas()
        {
            EsperarREST();
            int id = Dispositivo("Tablet planta 1", new DispositivoAndroid { Identificador = "AND-1" });
            Sonda sonda = Sonda.Escuchar(typeof(SAEvento_SolicitarAccionesPendientes));
            // The code parameter is matched against each device's Identificador. Token and
            // androidID are stored on the matching device.
            Assert.Equal("\"ok\"", Llamar("/register?token=tok-1&androidID=droid-1&code=AND-1"));
            DispositivoAndroid d = Leer(id);
            Assert.Equal("tok-1", d.Android_Token);
            Assert.Equal("droid-1", d.Android_ID);
            Assert.NotNull(sonda.Esperar<SAEvento_SolicitarAccionesPendientes>(e => e.IDServicioOrigen == 37));
            // Column 0 of the consoles grid holds the resource id, column 1 the name, and the
            // columns after it the identifier and the token.
            string[] fila = Assert.Single(Filas("_GridConsolas"), f => f[0] == id.ToString());
            Assert.Equal(new[] { "AND-1", "tok-1" }, fila.Skip(2).ToArray());

            // An unknown code registers nothing.
            Assert.Equal("null", Llamar("/register?token=tok-x&androidID=droid-x&code=AND-404"));
        }

        [Fact]
        public void Registro_YBaja_UnDispositivoSinConfiguracionNoImpidenLosDeLosDemas()
        {
            EsperarREST();
            // This seeds a device of the same type with no Configuracion. Registering and
            // deregistering the other devices must still work with it present.
            Insertar("INSERT INTO REC_Recursos (Nombre, IDTipoRecurso) VALUES ('Tablet sin configurar', -68)");
            try
            {
                int id = Dispositivo("Tablet planta 2", new DispositivoAndroid { Identificador = "AND-2" });
                Assert.Equal("\"ok\"", Llamar("/register?token=tok-2&androidID=droid-2&code=AND-2"));
                Assert.Equal("tok-2", Leer(id).Android_Token);
                Assert.Equal("\"ok\"", Llamar("/deregister?token=tok-2&androidID=droid-2"));
                // Deregistering leaves an empty string, not null.
                Assert.Equal("", Leer(id).Android_Token);
            }
            finally
            {
                // The cleanup runs even when an assertion fails and removes every unconfigured row
                // of this type.
                Insertar("DELETE FROM REC_Recursos WHERE IDTipoRecurso = -68 AND Configuracion IS NULL");
            }
        }

        [Fact]
        public void BajaDelRegistro_BorraTokenEId()
        {
            EsperarREST();
            int id = Dispositivo("Tablet planta 3", new DispositivoAndroid { Identificador = "AND-3", Android_ID = "droid-3", Android_Token = "tok-3" });
            // The device is found by token and androidID. Only those two fields are cleared, and
            // Identificador stays.
            Assert.Equal("\"ok\"", Llamar("/deregister?token=tok-3&androidID=droid-3"));
            DispositivoAndroid d = Leer(id);
            Assert.Equal("", d.Android_Token);
            Assert.Equal("", d.Android_ID);
            Assert.Equal("AND-3", d.Identificador);
        }

        [Fact]
        public void Login_PorPIN_SoloDeUnTrabajadorConPermisos()
        {
            EsperarREST();
            // Ana has a worker linked to user 3201 with a profile, so her PIN logs in. Luis has a
            // worker with no user, so his PIN gives "null", and so does a PIN nobody has.
            Insertar("INSERT INTO TRA_GrupoTrabajadors (ID, Nombre, IDTipoTrabajador) VALUES (3201, 'Médicos', -2)");
            Insertar("INSERT INTO PGT_Usuarios (ID, Login) VALUES (3201, 'ana')");
            Insertar("INSERT INTO PGT_Usuario_Perfils (IDUsuario, IDPerfil) VALUES (3201, 3201)");
            Insertar("INSERT INTO PAC_Personas (ID, NombreCompleto, PIN) VALUES (3201, 'Ana Ruiz', '3201')");
            Insertar("INSERT INTO TRA_Trabajador (IDPersona, NombreCompleto, IDUsuario) VALUES (3201, 'Ana Ruiz', 3201)");
            Insertar("INSERT INTO PAC_Personas (ID, NombreCompleto, PIN) VALUES (3202, 'Luis Gil', '3202')");
            Insertar("INSERT INTO TRA_Trabajador (IDPersona, NombreCompleto) VALUES (3202, 'Luis Gil')");

            // A successful login answers a JSON array holding the worker's id as a string and the
            // full name.
            Assert.Equal("[\"3201\",\"Ana Ruiz\"]", Llamar("/login?pin=3201"));
            Assert.Equal("null", Llamar("/login?pin=3202"));
            Assert.Equal("null", Llamar("/login?pin=0000"));
        }

        [Fact]
        public void Aceptar_ConfirmaLaAccionPendiente_SiNoVuelveAPedirLasAlarmas()
        {
            EsperarREST();
            // Pending action 3251 has type 3 and 3252 has type 4, each with a disparo id equal to
            // its own id. No action exists for 3253.
            Insertar("INSERT INTO SBA_AccionPendientes (ID, IDDisparoAviso, IDTipoAccion, Fecha) VALUES (3251, 3251, 3, {0})", DateTime.Now);
            Insertar("INSERT INTO SBA_AccionPendientes (ID, IDDisparoAviso, IDTipoAccion, Fecha) VALUES (3252, 3252, 4, {0})", DateTime.Now);
            Sonda sonda = Sonda.Escuchar(typeof(SAEvento_RealizarAccion), typeof(SAEvento_SolicitarAccionesPendientes));

            // The trabajador parameter becomes the Realizador, as a Trabajador actor with id 77.
            Assert.Equal("\"ok\"", Llamar("/accept?alarm=3251&trabajador=77"));
            SAEvento_RealizarAccion accion = sonda.Esperar<SAEvento_RealizarAccion>();
            Assert.Equal(37, accion.IDServicioOrigen);
            Assert.Equal(3251, accion.AccionRealizada.DisparoAviso.IDDisparoAviso);
            Assert.Equal(3251, accion.AccionRealizada.IDAccionPendiente);
            Assert.Equal(3, accion.AccionRealizada.IDTipoAccion);
            Assert.Equal(SAActorAviso.De(SATipoActor.Trabajador, 77), accion.AccionRealizada.Realizador);

            // Another kind of pending action, or none: the alarms are asked again and nothing is done.
            foreach (string alarma in new[] { "3252", "3253" })
            {
                Assert.Equal("\"ok\"", Llamar("/accept?alarm=" + alarma + "&trabajador=77"));
                Assert.NotNull(sonda.Esperar<SAEvento_SolicitarAccionesPendientes>(e => e.IDServicioOrigen == 37));
            }
            // An alarm id that is not a number answers "failed", but the alarms are still asked
            // for again.
            Assert.Equal("\"failed\"", Llamar("/accept?alarm=tres&trabajador=77"));
            Assert.NotNull(sonda.Esperar<SAEvento_SolicitarAccionesPendientes>(e => e.IDServicioOrigen == 37));
            // No filter and a 500 ms wait: this confirms that no RealizarAccion was raised after
            // the first call.
            Assert.Null(sonda.Esperar<SAEvento_RealizarAccion>(null, 500));
        }

        [Fact]
        public void Imagen_EnBase64()
        {
            EsperarREST();
            int id;
            using (BDDataContext dc = new BDDataContext())
            {
                // Bytes 1 to 6 are three groups of three bytes in base64 ("AQID" and "BAUG"). They
                // come back as a JSON string.
                PAC_Imagen imagen = new PAC_Imagen { Imagen = new byte[] { 1, 2, 3, 4, 5, 6 } };
                dc.PAC_Imagens.InsertOnSubmit(imagen);
                dc.SubmitChanges();
                id = imagen.ID;
            }
            Assert.Equal("\"AQIDBAUG\"", Llamar("/image/" + id));
        }

        [Fact]
        public void NotificarAlarma_UnPOSTaGCMPorToken_ConLaAlarmaYLaListaActiva()
        {
            EsperarREST();
            // Tablet C has no token, so exactly two posts are expected, one per token.
            int a = Dispositivo("Tablet A", new DispositivoAndroid { Identificador = "AND-A", Android_Token = "gcm-a" });
            int b = Dispositivo("Tablet B", new DispositivoAndroid { Identificador = "AND-B", Android_Token = "gcm-b" });
            int c = Dispositivo("Tablet C", new DispositivoAndroid { Identificador = "AND-C" });
            // One number is used for the image, the client's person and the zone, so the seeded
            // rows refer to each other. The image id shows up as "imagen".
            const int foto = 3271, cliente = 3271, zona = 3271;
            Insertar("INSERT INTO PAC_Imagens (ID) VALUES (3271)");
            Insertar("INSERT INTO PAC_Personas (ID, NombreCompleto, IDImagen) VALUES (3271, 'Rosa Vega', 3271)");
            Insertar("INSERT INTO CLI_Clientes (IDPersona) VALUES (3271)");
            Insertar("INSERT INTO PLA_Zonas (ID, Nombre) VALUES (3271, 'Hab 32')");
            using (PasarelaGCM gcm = new PasarelaGCM())
            {
                // The zone origin fills "origen" with the zone's name. The client reference fills
                // "relativo" with the person's full name.
                NuevaAlarma(3271, "Caida", 3, SAActorAviso.De(SATipoActor.Zona, zona), SAActorAviso.De(SATipoActor.Cliente, cliente));
                Programa.Servidor.EnviarEvento(null, new NotificarAlarmaEnDispositivoAndroid { IDAviso = 3271, IDDispositivos = new List<int> { a, b, c } });
                // The two posts may arrive in either order, so each token is found later with
                // Assert.Single.
                string[] envios = { gcm.Esperar(), gcm.Esperar() };
                Assert.Null(gcm.Esperar(500));
                foreach (string token in new[] { "gcm-a", "gcm-b" })
                {
                    string envio = Assert.Single(envios, e => e != null && e.Contains("\"to\": \"" + token + "\""));
                    Assert.StartsWith("POST http://gcm-http.googleapis.com/gcm/send ", envio, StringComparison.OrdinalIgnoreCase);
                    Assert.Contains("Authorization: key=YOUR_GCM_SERVER_KEY", envio);
                    // The expected text stops at "fecha" because the date changes on every run.
                    string alarma = "{\"id\": \"3271\",\"texto\": \"Caida\",\"origen\": \"Hab 32\",\"relativo\": \"Rosa Vega\",\"estado\": \"0\",\"imagen\": \"" + foto + "\",\"fecha\": ";
                    Assert.Contains("{\"data\": {\"tipo\": \"alarma\",\"alarm\": " + alarma, envio);
                    // The same alarm object must also appear in the "list" array that follows it.
                    Assert.Contains(alarma, envio.Substring(envio.IndexOf("\"list\": [")));
                }
            }
        }

        [Fact]
        public void AlarmaTerminada_SeEnviaConEstado1ASusTokens()
        {
            EsperarREST();
            int d = Dispositivo("Tablet T", new DispositivoAndroid { Identificador = "AND-T", Android_Token = "gcm-t" });
            using (PasarelaGCM gcm = new PasarelaGCM())
            {
                NuevaAlarma(3281, "Llamada");
                Programa.Servidor.EnviarEvento(null, new NotificarAlarmaEnDispositivoAndroid { IDAviso = 3281, IDDispositivos = new List<int> { d } });
                Assert.Contains("\"estado\": \"0\"", gcm.Esperar());

                // Any other pending action, and a done action, end the alarm.
                NuevaAlarma(3281, "Llamada", 4);
                // A type-4 pending action for the same disparo sends estado 1. This alarm has no
                // origin or reference, so "origen" and "relativo" are empty.
                Assert.Contains("\"alarm\": {\"id\": \"3281\",\"texto\": \"Llamada\",\"origen\": \"\",\"relativo\": \"\",\"estado\": \"1\"", gcm.Esperar());
                // A done action of type 5 for that disparo sends the alarm again with estado 1 to
                // the same token.
                Programa.Servidor.EnviarEvento(null, new SAEvento_AccionRealizada
                {
                    Aviso = new SAAviso { IDAviso = 3281, IDTipoAviso = 3, Texto = "Llamada" },
                    AccionRealizada = new SAAccion_Realizada { IDTipoAccion = 5, DisparoAviso = new SADisparoAviso { IDDisparoAviso = 3281 } }
                });
                string envio = gcm.Esperar();
                Assert.Contains("\"estado\": \"1\"", envio);
                Assert.Contains("\"to\": \"gcm-t\"", envio);
            }
        }

        [Fact]
        public void NotificarAlarma_ConComillasEnElTexto_EnviaUnJSONValido()
        {
            EsperarREST();
            int d = Dispositivo("Tablet Q", new DispositivoAndroid { Identificador = "AND-Q", Android_Token = "gcm-q" });
            using (PasarelaGCM gcm = new PasarelaGCM())
            {
                NuevaAlarma(3291, "Caida \"grave\"");
                Programa.Servidor.EnviarEvento(null, new NotificarAlarmaEnDispositivoAndroid { IDAviso = 3291, IDDispositivos = new List<int> { d } });
                string envio = gcm.Esperar();
                // The quotes in the text must reach the post body escaped as \".
                Assert.Contains("\"texto\": \"Caida \\\"grave\\\"\"", envio);
            }
        }

        // The restart comes back up while another service commits (its window lists the devices meanwhile).
        [Fact]
        public void CadaTreintaMinutos_PideReiniciarElServicio()
        {
            int id = Dispositivo("Tablet R1", new DispositivoAndroid { Identificador = "AND-R1" });
            Dispositivo("Tablet R2", new DispositivoAndroid { Identificador = "AND-R2" });
            bool fin = false;
            // This thread keeps renaming R1 and committing until fin is set, so the restart
            // happens while another DataContext is writing.
            Thread otroServicio = new Thread(() =>
            {
                using (BDDataContext dc = new BDDataContext())
                {
                    REC_Recurso recurso = dc.REC_Recursos.Single(x => x.ID == id);
                    // Volatile.Read makes the loop see the flag that the test thread sets.
                    for (int n = 0; !Volatile.Read(ref fin); n++)
                    {
                        recurso.Nombre = "Tablet R1 " + n;
                        dc.SubmitChanges();
                    }
                }
            });
            otroServicio.Start();
            Sonda sonda = Sonda.Escuchar(typeof(PGEvento_ReiniciarServicio));
            try
            {
                // Thirty one-minute ticks make thirty minutes. The service must then ask for a
                // restart of service 37 within 20 seconds.
                for (int i = 0; i < 30; i++)
                    Servicio.ProcesarEvento(new PGEvento_Timer1m());
                Assert.Equal(37, sonda.Esperar<PGEvento_ReiniciarServicio>(null, 20000)?.IDServicio);
            }
            finally
            {
                // The writer is stopped and joined before the further checks, so its context is
                // disposed even when the assertion fails.
                Volatile.Write(ref fin, true);
                otroServicio.Join();
            }
            // The thirty ticks must give exactly one restart request.
            Assert.Null(sonda.Esperar<PGEvento_ReiniciarServicio>(null, 500));
            EsperarREST();
        }

        [Fact]
        public void Ventana_ListaLosDispositivosAlArrancar_YGuarda255Sucesos()
        {
            int id = Dispositivo("Tablet V", new DispositivoAndroid { Identificador = "AND-V", Android_Token = "tok-v" });
            // Restarting makes the window load the device list again, so the new tablet appears in
            // it.
            Reiniciar();
            string[] fila = Assert.Single(Filas("_GridConsolas"), f => f[0] == id.ToString());
            Assert.Equal(new[] { "Tablet V", "AND-V", "tok-v" }, fila.Skip(1).ToArray());
            // Column 1 of the event list holds the message text.
            Assert.Contains(Filas("_ListaEventos"), f => f[1] == "Iniciando el servicio de notificación Android");

            var ventana = (Servicio_IntegracionMovil.FServicioIntegracionMovil)Servicio.Ventana;
            // SetEvento touches the window, so the 300 calls run on its thread. The list keeps
            // only 255 rows, and "suceso 299" must be the last one.
            Programa.EnVentana(() => { for (int i = 0; i < 300; i++) ventana.SetEvento("suceso " + i); return 0; });
            string[][] sucesos = Filas("_ListaEventos");
            Assert.Equal(255, sucesos.Length);
            Assert.Equal("suceso 299", sucesos.Last()[1]);
        }
    }
}
