using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Eventos;
using PAComun.ServicioTelefonia;
using PGNucleo;
using VoIP;
using PAServidor.Tests.Part012;
using Xunit;
using Servicio = Servicio_Telefonia.Servicio_Telefonia;

namespace PAServidor.Tests.Part055
{
    /// <summary>Stops the service after the collection: its lines leave the SIP engine that part 012's tests share.</summary>
    public class Parada : IDisposable
    {
        public void Dispose() => Programa.Servidor.FinalizarServicio(Programa.Servicio<Servicio>());
    }

    [CollectionDefinition("Part055")]
    public class Coleccion : ICollectionFixture<Parada> { }

    [Collection("Part055")]
    public class ServicioTelefoniaTests
    {
        internal const int PuertoBase = 17550;

        /// <summary>
        /// (Re)starts the service just behind the licence check with a configuration stored in the database: the local
        /// proxy and the lines bound to 127.0.0.1, lines from PuertoBase on (none stored: the 16 defaults).
        /// </summary>
        internal static Servicio Iniciar(Action<ConfiguracionServicioTelefonia> ajustar = null)
        {
            Servicio servicio = Programa.Servicio<Servicio>();
            Programa.Servidor.FinalizarServicio(servicio);
            // Other parts' tests leave live notices with no origin (the program never writes one); the start reads each origin.
            using (global::BD.BDDataContext dc = new global::BD.BDDataContext())
                dc.ExecuteCommand("UPDATE SBA_Avisos SET Vivo = 0 WHERE Vivo = 1 AND (IDOrigen IS NULL OR IDTipoOrigen IS NULL)");
            ConfiguracionServicioTelefonia cfg = new ConfiguracionServicioTelefonia { IPForzada = "127.0.0.1", IPCentral = "127.0.0.1", PuertoBase = PuertoBase };
            ajustar?.Invoke(cfg);
            cfg.EscribirEnBD(PGConfiguracion.TipoConfiguracion.Servicio, servicio.IDServicio);
            servicio.Configuracion = PGConfiguracion.LeerDeBD(typeof(ConfiguracionServicioTelefonia), PGConfiguracion.TipoConfiguracion.Servicio, servicio.IDServicio);
            Programa.Servidor.IniciarServicio(servicio);
            Assert.True(servicio.Iniciado);
            return servicio;
        }

        private const BindingFlags Privado = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

        internal static object Campo(object o, string nombre) => (o.GetType().GetField(nombre, Privado) ?? o.GetType().BaseType.GetField(nombre, Privado)).GetValue(o);

        /// <summary>The service's live lines (ControlLineas.Lineas).</summary>
        internal static List<Servicio_Telefonia.ATLinea> Lineas(Servicio servicio)
        {
            object control = typeof(Servicio).GetProperty("ControlLineas", Privado).GetValue(servicio);
            return (List<Servicio_Telefonia.ATLinea>)control.GetType().GetProperty("Lineas", Privado).GetValue(control);
        }

        private static ConfiguracionServicioTelefonia.ConfigLinea Linea(string tipo, string extension) =>
            new ConfiguracionServicioTelefonia.ConfigLinea { GUID = Guid.NewGuid(), Extension = extension, TipoLinea = "Servicio_Telefonia.Drivers_Lineas." + tipo };

        internal static T Control<T>(Servicio servicio, string nombre) where T : Control => (T)servicio.Ventana.Controls.Find(nombre, true).Single();

        // Job 1: a first start builds the 16 default lines, each registered on its own port from PuertoBase; the grid
        // lists them.
        [Fact]
        public void Inicio_CreaLasLineasPorDefectoRegistradasYLasMuestra()
        {
            Servicio servicio = Iniciar();

            Assert.Equal(16, servicio.MiConfiguracion.Lineas.Count);
            Assert.True(Programa.Esperar(() => Proxy.ListaRegistros().Count(x => x.EndsWith("@127.0.0.1:" + x.Split(':')[1]) && int.Parse(x.Split(':')[1]) >= PuertoBase && int.Parse(x.Split(':')[1]) < PuertoBase + 16) == 16));
            Assert.Contains("1111@127.0.0.1:" + PuertoBase, Proxy.ListaRegistros());
            Assert.Contains("1991@127.0.0.1:" + (PuertoBase + 15), Proxy.ListaRegistros());
            DataGridView tabla = Control<DataGridView>(servicio, "_DGListaLineas");
            Assert.True(Programa.Esperar(() => Programa.EnVentana(() => tabla.Rows.Count == 16
                && tabla.Rows.Cast<DataGridViewRow>().Select(f => (string)f.Cells[0].Value).Contains("1333"))));
        }
    
        // Job 2: with the local proxy, stray SIPDB files go, the proxy starts on IPForzada and the SIP tab lists its
        // registrations.
        [Fact]
        public void ProxyLocal_LimpiaSIPDBArrancaYListaLosRegistros()
        {
            Directory.CreateDirectory("SIPDB");
            foreach (string f in new[] { "__copia", "a.db", "b.db", "c.db" })
                File.WriteAllText(Path.Combine("SIPDB", f), "");

            Servicio servicio = Iniciar();

            Assert.Empty(Directory.GetFiles("SIPDB"));
            Assert.True(Proxy.IsInited());
            DataGridView registros = Control<DataGridView>(servicio, "_DGRegistrosSIP");
            MethodInfo tick = servicio.Ventana.GetType().GetMethod("_TActualizaSIP_Tick", Privado);
            Assert.True(Programa.Esperar(() => Programa.EnVentana(() =>
            {
                tick.Invoke(servicio.Ventana, new object[] { null, EventArgs.Empty });
                return registros.Rows.Cast<DataGridViewRow>().Any(f => (string)f.Cells[0].Value == "1111@127.0.0.1:" + PuertoBase);
            })));
        }

        // Job 3: with SaltoEnSIP, a call to 1333xxxx reaches the DECT500 line 1333 with xxxx as the dialled number, and a
        // call to a busy line goes to a free line of its type.
        [Fact]
        public void SaltoEnSIP_LlevaLaLlamadaAlDECTYALaLineaLibre()
        {
            Servicio servicio = Iniciar(c =>
            {
                c.SaltoEnSIP = true;
                c.Lineas.Add(Linea("LineaDECT500", "1333"));
                c.Lineas.Add(Linea("LineaLlamar", "1111"));
                c.Lineas.Add(Linea("LineaLlamar", "1112"));
            });
            List<Servicio_Telefonia.ATLinea> lineas = Lineas(servicio);
            Assert.True(Programa.Esperar(() => lineas.All(l => l.Registrada)));
            LineaPrueba a = new LineaPrueba(PuertoBase + 40, "2955"), b = new LineaPrueba(PuertoBase + 41, "2956");
            try
            {
                Assert.True(a.Llamar("sip:13334567@127.0.0.1", "Alarma"));
                Assert.True(a.Tiene("Descolgar"));
                Assert.Equal("4567", Campo(lineas[0], "_NumeroMarcado"));
                a.Colgar();

                Assert.True(a.Llamar("sip:1111@127.0.0.1", "uno"));
                Assert.True(a.Tiene("Descolgar"));
                int visto = Remoto.Enviado(PuertoBase + 2).Length;
                Assert.True(b.Llamar("sip:1111@127.0.0.1", "dos"));
                Assert.True(b.Tiene("Descolgar"));
                Assert.Contains("200 OK", Remoto.Enviado(PuertoBase + 2).Substring(visto));
            }
            finally
            {
                a.Finalizar();
                b.Finalizar();
            }
        }

        // Job 4 (10 s): online alarms older than 48 h are dropped; job 5: the stop saves the held alarms and the
        // resources' state, ends the lines and the proxy.
        [Fact]
        public void Temporizador10s_QuitaAlarmasDeMasDe48hYElFinLoGuarda()
        {
            Programa.Servidor.FinalizarServicio(Programa.Servicio<Servicio>());
            PGObjetoSerializableXML.SerializarAFichero(new Servicio.Pendientes
            {
                AlarmasEnviadasOnline = new List<Servicio.AlarmaEnviadaOnline>
                {
                    new Servicio.AlarmaEnviadaOnline { IDZona = 551, IDAviso = 1, FechaAlarma = DateTime.Now.AddHours(-49) },
                    new Servicio.AlarmaEnviadaOnline { IDZona = 552, IDAviso = 2, FechaAlarma = DateTime.Now.AddHours(-47) },
                }
            }, "SAT_AccionesPendientes.xml");
            File.Delete("SAT_EstadoRecursos.xml");
            Servicio servicio = Iniciar();
            Thread.Sleep(11000);

            Programa.Servidor.FinalizarServicio(servicio);

            Servicio.Pendientes guardadas = (Servicio.Pendientes)PGObjetoSerializableXML.DeserializarFichero(typeof(Servicio.Pendientes), "SAT_AccionesPendientes.xml");
            Assert.Equal(552, Assert.Single(guardadas.AlarmasEnviadasOnline).IDZona);
            Assert.True(File.Exists("SAT_EstadoRecursos.xml"));
            Assert.False(Proxy.IsInited());
            Assert.Empty(Lineas(servicio));
        }

        // Job 4 (5 min): the lines register again when some is registered; with none, the service asks to be restarted.
        [Fact]
        public void Temporizador5min_ReRegistraOPideReiniciar()
        {
            Servicio servicio = Iniciar();
            Assert.True(Programa.Esperar(() => Lineas(servicio).All(l => l.Registrada)));
            Remoto.Enviado(PuertoBase);
            object control = typeof(Servicio).GetProperty("ControlLineas", Privado).GetValue(servicio);
            ((System.Timers.Timer)Campo(control, "_Timer")).Interval = 200;
            Assert.True(Programa.Esperar(() => Remoto.Enviado(PuertoBase).Contains("REGISTER 1111@127.0.0.1")));

            Sonda sonda = Sonda.Escuchar(typeof(PGEvento_ReiniciarServicio));
            servicio = Iniciar(c => c.UsarProxyLocal = false);
            control = typeof(Servicio).GetProperty("ControlLineas", Privado).GetValue(servicio);
            Assert.DoesNotContain(Lineas(servicio), l => l.Registrada);
            ((System.Timers.Timer)Campo(control, "_Timer")).Interval = 200;
            Assert.NotNull(sonda.Esperar<PGEvento_ReiniciarServicio>(e => e.IDServicio == 3));
        }

        // Job 6: a line's change of state (ATEvento_ActualizarEstadoLineas) refreshes its row in the grid.
        [Fact]
        public void CambioDeEstado_RefrescaLaFilaDeLaLinea()
        {
            Servicio servicio = Iniciar(c => c.Lineas.Add(Linea("LineaLlamar", "1111")));
            DataGridView tabla = Control<DataGridView>(servicio, "_DGListaLineas");
            Assert.True(Programa.Esperar(() => Programa.EnVentana(() => tabla.Rows.Count == 1)));
            string reposo = Programa.EnVentana(() => (string)tabla.Rows[0].Cells[3].Value);
            LineaPrueba a = new LineaPrueba(PuertoBase + 42, "2957");
            try
            {
                Assert.True(a.Llamar("sip:1111@127.0.0.1", "uno"));
                Assert.True(a.Tiene("Descolgar"));
                Assert.True(Programa.Esperar(() => Programa.EnVentana(() => (string)tabla.Rows[0].Cells[3].Value != reposo)));
            }
            finally
            {
                a.Finalizar();
            }
        }

        // Job 6: Guardar writes the window's settings and the lines, and, answered yes, restarts the lines.
        [Fact]
        public void Guardar_GrabaLaConfiguracionYReiniciaLasLineas()
        {
            Servicio servicio = Iniciar(c => c.Lineas.Add(Linea("LineaLlamar", "1111")));
            Servicio_Telefonia.ATLinea antes = Lineas(servicio).Single();
            Programa.EnVentana(() => ((Control)Campo(servicio.Ventana, "_EPrefijoSaliente")).Text = "55");
            MethodInfo guardar = servicio.Ventana.GetType().GetMethod("_BGuardar_Click", Privado);
            Programa.Ventana.BeginInvoke(new Action(() => guardar.Invoke(servicio.Ventana, new object[] { null, EventArgs.Empty })));

            // The question is answered yes, as a user would.
            Assert.True(Programa.Esperar(() => Programa.EnVentana(() =>
            {
                Button si = Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.OfType<Button>()).FirstOrDefault(b => b.DialogResult == DialogResult.Yes || b.Text.Replace("&", "") == "Yes");
                si?.PerformClick();
                return si != null;
            })));

            ConfiguracionServicioTelefonia guardada = (ConfiguracionServicioTelefonia)PGConfiguracion.LeerDeBD(typeof(ConfiguracionServicioTelefonia), PGConfiguracion.TipoConfiguracion.Servicio, 3);
            Assert.Equal("55", guardada.PrefijoSaliente);
            Assert.Equal(antes.GUID, Assert.Single(guardada.Lineas).GUID);
            Assert.True(Programa.Esperar(() => Lineas(servicio).Count == 1 && Lineas(servicio)[0] != antes && Lineas(servicio)[0].Registrada));
        }

        // Job 7: a change of workers' groups clears the cached supervisors of alarms and tasks.
        [Fact]
        public void NotificacionCambio_OlvidaLosSupervisores()
        {
            Servicio servicio = Iniciar();
            foreach (string campo in new[] { "_SupervisoresAlarmas", "_SupervisoresTareas" })
                typeof(Servicio).GetField(campo, Privado).SetValue(servicio, new List<int> { 55 });

            Programa.Servidor.EnviarEvento(null, new PAComun.Clases.PAEvento_NotificacionCambio { Tipo = PAComun.Clases.PAEvento_NotificacionCambio.TipoNotificacion.TrabajadoresGruposTareasAlarmasCambiados });

            Assert.True(Programa.Esperar(() => Campo(servicio, "_SupervisoresAlarmas") == null && Campo(servicio, "_SupervisoresTareas") == null));
        }
    }
}
