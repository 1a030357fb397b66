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
    /// <summary>
    /// Stops the service after the collection: its lines leave the SIP engine that part 012's tests share. While the
    /// collection runs, other parts' IP resources (-44, -500, -516) are set aside: the pass that builds the boards' lines
    /// stops at a zoned -44 with no MAC (a plain terminal), and their lines would take the boards' ports played here.
    /// At the end the collection's own IP resources go, with their zones' live notices, and the others come back.
    /// </summary>
    public class Parada : IDisposable
    {
        public Parada()
        {
            _ = Programa.Servidor; // its start makes a new database: before any test writes a row
            Sql("UPDATE REC_Recursos SET IDTipoRecurso = IDTipoRecurso - 55000 WHERE IDTipoRecurso IN (-44, -500, -516)");
        }

        private static void Sql(string sql)
        {
            using (global::BD.BDDataContext dc = new global::BD.BDDataContext())
                dc.ExecuteCommand(sql);
        }

        public void Dispose()
        {
            Programa.Servidor.FinalizarServicio(Programa.Servicio<Servicio>());
            Sql("UPDATE SBA_DisparoAvisos SET Vivo = 0 WHERE Vivo = 1 AND IDAviso IN (SELECT ID FROM SBA_Avisos WHERE IDZona IN (SELECT IDZona FROM REC_Recursos WHERE IDTipoRecurso IN (-44, -500, -516)))");
            Sql("UPDATE SBA_Avisos SET Vivo = 0 WHERE Vivo = 1 AND IDZona IN (SELECT IDZona FROM REC_Recursos WHERE IDTipoRecurso IN (-44, -500, -516))");
            Sql("DELETE FROM REC_Recursos WHERE IDTipoRecurso IN (-44, -500, -516)");
            Sql("UPDATE REC_Recursos SET IDTipoRecurso = IDTipoRecurso + 55000 WHERE IDTipoRecurso IN (-55044, -55500, -55516)");
        }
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

        /// <summary>Whether the line comes back to rest.</summary>
        internal static bool EnReposo(Servicio_Telefonia.ATLinea linea) => Programa.Esperar(() => linea.Estado == LineaVoIP.EstadoLinea.SIP_REPOSO);

        /// <summary>The service's live lines (ControlLineas.Lineas).</summary>
        internal static List<Servicio_Telefonia.ATLinea> Lineas(Servicio servicio)
        {
            object control = typeof(Servicio).GetProperty("ControlLineas", Privado).GetValue(servicio);
            return (List<Servicio_Telefonia.ATLinea>)control.GetType().GetProperty("Lineas", Privado).GetValue(control);
        }

        internal static ConfiguracionServicioTelefonia.ConfigLinea Linea(string tipo, string extension) =>
            new ConfiguracionServicioTelefonia.ConfigLinea { GUID = Guid.NewGuid(), Extension = extension, TipoLinea = "Servicio_Telefonia.Drivers_Lineas." + tipo };

        internal static T Control<T>(Servicio servicio, string nombre) where T : Control => (T)servicio.Ventana.Controls.Find(nombre, true).Single();

        // A first start builds the 16 default lines, each registered on its own port from PuertoBase; the grid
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
    
        /// <summary>A live notice from the terminal with its live firing and, when given, the action done on it; gives the firing's ID.</summary>
        private static int Disparo(global::BD.SBA_Aviso aviso, int? accion)
        {
            TerminalesIPTests.Crear(aviso);
            int disparo = TerminalesIPTests.Crear(new global::BD.SBA_DisparoAviso { IDAviso = aviso.ID, Fecha = DateTime.Now, Vivo = true });
            if (accion != null)
                using (global::BD.BDDataContext dc = new global::BD.BDDataContext())
                    dc.ExecuteCommand("INSERT INTO SBA_AccionRealizadas (IDDisparoAviso, Fecha, IDTipoAccion, IDRealizador, IDTipoRealizador) VALUES ({0}, {1}, {2}, 1, 2)", disparo, DateTime.Now, accion);
            return disparo;
        }

        // The start takes back the live alarms (action 5 done) of a -500 terminal and the live tasks (action 2
        // done) of its zone, not an alarm without the action, and the resources' last state from SAT_EstadoRecursos.xml.
        [Fact]
        public void Inicio_RecuperaAlarmasTareasYEstadoDeRecursos()
        {
            Programa.Servidor.FinalizarServicio(Programa.Servicio<Servicio>());
            int zona = TerminalesIPTests.Crear(new global::BD.PLA_Zona { Nombre = "Habitación 551", IDTipoZona = 1, IDPadre = 1 });
            int terminal = TerminalesIPTests.Crear(new global::BD.REC_Recurso { Nombre = "Terminal 551", IDTipoRecurso = -500, IDZona = zona });
            global::BD.SBA_Aviso Aviso(int tipo, string texto) => new global::BD.SBA_Aviso { Vivo = true, FechaCreacion = DateTime.Now, IDTipoAviso = tipo, IDTipoOrigen = 3, IDOrigen = terminal, IDZona = zona, Prioridad = -1, Texto = texto };
            int[] disparos = { Disparo(Aviso(3, "Alarma 551"), 5), Disparo(Aviso(2, "Tarea 551"), 2), Disparo(Aviso(3, "Sin ratificar"), null) };
            PGObjetoSerializableXML.SerializarAFichero(new List<global::BD.VREC_RecursoPlaza> { new global::BD.VREC_RecursoPlaza { IDRecurso = terminal, IDZona = zona, IDPlaza = 551 } }, "SAT_EstadoRecursos.xml");
            Servicio servicio;
            try
            {
                servicio = Iniciar();
            }
            finally
            {
                using (global::BD.BDDataContext dc = new global::BD.BDDataContext())
                {
                    dc.ExecuteCommand("UPDATE SBA_DisparoAvisos SET Vivo = 0 WHERE ID IN ({0}, {1}, {2})", disparos[0], disparos[1], disparos[2]);
                    dc.ExecuteCommand("UPDATE SBA_Avisos SET Vivo = 0 WHERE ID IN (SELECT IDAviso FROM SBA_DisparoAvisos WHERE ID IN ({0}, {1}, {2}))", disparos[0], disparos[1], disparos[2]);
                    dc.ExecuteCommand("DELETE FROM REC_Recursos WHERE ID = {0}", terminal);
                    dc.ExecuteCommand("DELETE FROM PLA_Zonas WHERE ID = {0}", zona);
                }
            }

            Servicio_Telefonia.AlarmaCodificar alarma = Assert.Single(servicio.GetAlarmasByIdTerminal(terminal));
            Assert.Equal(disparos[0], alarma.Identificador);
            Assert.Equal("Alarma 551", alarma.Texto);
            Servicio_Telefonia.TareaCodificar tarea = Assert.Single(servicio.GetTareasByIdTerminal(terminal));
            Assert.Equal(disparos[1], tarea.Identificador);
            Assert.Equal(1, tarea.IdTipo);
            Assert.Equal(551, Assert.Single((List<global::BD.VREC_RecursoPlaza>)Campo(servicio, "_EstadoRecursos")).IDPlaza);
        }

        // With the local proxy, stray SIPDB files go, the proxy starts on IPForzada and the SIP tab lists its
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

        // With SaltoEnSIP, a call to 1333xxxx reaches the DECT500 line 1333 with xxxx as the dialled number, and a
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

        // 10 s: online alarms older than 48 h are dropped; the stop saves the held alarms and the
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

        // 5 min: the lines register again when some is registered; with none, the service asks to be restarted.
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
            Assert.NotNull(sonda.Esperar<PGEvento_ReiniciarServicio>(e => e.IDServicio == 3, 60000));
            // The restarts asked while the short timer ran go by on the event thread before the next test starts the service.
            Sonda fin = Sonda.Escuchar(typeof(PGEvento_FinalizarServicio));
            Programa.Servidor.EnviarEvento(null, new PGEvento_FinalizarServicio { IDServicio = 3 });
            Assert.NotNull(fin.Esperar<PGEvento_FinalizarServicio>(e => e.IDServicio == 3, 60000));
        }

        // A line's change of state (ATEvento_ActualizarEstadoLineas) refreshes its row in the grid. The line calls out
        // and nobody answers, so it stays out of rest until the call is hung up (a call to it is hung up at once).
        [Fact]
        public void CambioDeEstado_RefrescaLaFilaDeLaLinea()
        {
            Servicio servicio = Iniciar(c => c.Lineas.Add(Linea("LineaLlamar", "1111")));
            Servicio_Telefonia.ATLinea linea = Lineas(servicio).Single();
            Assert.True(Programa.Esperar(() => linea.Registrada));
            DataGridView tabla = Control<DataGridView>(servicio, "_DGListaLineas");
            Assert.True(Programa.Esperar(() => Programa.EnVentana(() => tabla.Rows.Count == 1 && tabla.Rows[0].Tag == linea)));
            string reposo = Programa.EnVentana(() => (string)tabla.Rows[0].Cells[3].Value);
            Guid llamada = Guid.NewGuid();
            Programa.Servidor.EnviarEvento(null, new EfectuarLlamada { Extensiones = { new EfectuarLlamada.ExtensionLlamada("2957", false) }, IDLlamada = llamada, TextoLlamada = "uno" });
            try
            {
                Assert.True(Programa.Esperar(() => Programa.EnVentana(() => (string)tabla.Rows[0].Cells[3].Value != reposo)));
            }
            finally
            {
                Programa.Servidor.EnviarEvento(null, new ColgarLlamada { IDLlamada = llamada });
            }
            Assert.True(EnReposo(linea));
        }

        // Guardar writes the window's settings and the lines, and, answered yes, restarts the lines.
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

        // New and Edit fill FNuevaLinea as a user would and make or rebuild the line, Delete ends the selected one;
        // "..." (the last column) opens the line's log window.
        [Fact]
        public void VentanaLineas_NuevaEditaEliminaYAbreElLog()
        {
            Servicio servicio = Iniciar(c => c.Lineas.Add(Linea("LineaLlamar", "1111")));
            DataGridView tabla = Control<DataGridView>(servicio, "_DGListaLineas");
            void Pulsar(string boton) => servicio.Ventana.GetType().GetMethod("_PGLineas_Boton" + boton + "Pulsado", Privado).Invoke(servicio.Ventana, new object[] { null });
            void Seleccionar(int fila) => Programa.EnVentana(() => { tabla.ClearSelection(); tabla.Rows[fila].Selected = true; return true; });
            // The dialog is modal: it is clicked from the test while its loop runs on the window's thread.
            void Dialogo(string boton, string extension)
            {
                Programa.Ventana.BeginInvoke(new Action(() => Pulsar(boton)));
                Assert.True(Programa.Esperar(() => Programa.EnVentana(() =>
                {
                    Form f = Application.OpenForms.OfType<Servicio_Telefonia.FNuevaLinea>().FirstOrDefault(x => x.Visible);
                    if (f == null)
                        return false;
                    ComboBox tipo = (ComboBox)Campo(f, "_CBTipoLinea");
                    tipo.SelectedItem = tipo.Items.Cast<ParCombo>().Single(p => p.Valor.GetType().Name == "LineaLlamar");
                    ((Control)Campo(f, "_EExtension")).Text = extension;
                    ((Button)Campo(f, "_BCrearLinea")).PerformClick();
                    return true;
                })));
            }

            Dialogo("Nuevo", "1112");
            Assert.True(Programa.Esperar(() => Lineas(servicio).Count == 2 && Lineas(servicio)[1].Extension == "1112" && Lineas(servicio)[1].Registrada));
            Assert.True(Programa.Esperar(() => Programa.EnVentana(() => tabla.Rows.Count == 2)));
            Guid guid = Lineas(servicio)[1].GUID;
            Seleccionar(1);
            Dialogo("Editar", "1113");
            Assert.True(Programa.Esperar(() => Lineas(servicio).Count == 2 && Lineas(servicio)[1].Extension == "1113" && Lineas(servicio)[1].GUID == guid));
            Seleccionar(1);
            Programa.EnVentana(() => { Pulsar("Eliminar"); return true; });
            Assert.Equal("1111", Lineas(servicio).Single().Extension);
            Assert.Equal(1, Programa.EnVentana(() => tabla.Rows.Count));

            MethodInfo clic = servicio.Ventana.GetType().GetMethod("_DGListaLineas_CellContentClick", Privado);
            Form log = Programa.EnVentana(() =>
            {
                clic.Invoke(servicio.Ventana, new object[] { tabla, new DataGridViewCellEventArgs(tabla.Columns.Count - 1, 0) });
                return Application.OpenForms.OfType<Servicio_Telefonia.Drivers_Lineas.FVentanaLog>().Single(f => f.Extension == "1111" && f.Visible);
            });
            Programa.EnVentana(() => { log.Close(); return true; });
        }

        // Edit refuses the extension of another line as New does: the error is shown, the dialog stays open and,
        // cancelled, the line keeps its extension.
        [Fact]
        public void VentanaLineas_EditarConLaExtensionDeOtraLineaSeRechaza()
        {
            Servicio servicio = Iniciar(c => { c.Lineas.Add(Linea("LineaLlamar", "1111")); c.Lineas.Add(Linea("LineaLlamar", "1112")); });
            DataGridView tabla = Control<DataGridView>(servicio, "_DGListaLineas");
            Assert.True(Programa.Esperar(() => Programa.EnVentana(() => tabla.Rows.Count == 2)));
            Guid guid = Lineas(servicio)[1].GUID;
            Programa.EnVentana(() => { tabla.ClearSelection(); tabla.Rows.Cast<DataGridViewRow>().Single(f => ((Servicio_Telefonia.ATLinea)f.Tag).GUID == guid).Selected = true; return true; });
            MethodInfo editar = servicio.Ventana.GetType().GetMethod("_PGLineas_BotonEditarPulsado", Privado);
            Programa.Ventana.BeginInvoke(new Action(() => editar.Invoke(servicio.Ventana, new object[] { null })));
            Form dialogo = null;
            Assert.True(Programa.Esperar(() => (dialogo = Programa.EnVentana(() => Application.OpenForms.OfType<Servicio_Telefonia.FNuevaLinea>().FirstOrDefault(x => x.Visible))) != null));
            Programa.EnVentana(() =>
            {
                ComboBox tipo = (ComboBox)Campo(dialogo, "_CBTipoLinea");
                tipo.SelectedItem = tipo.Items.Cast<ParCombo>().Single(p => p.Valor.GetType().Name == "LineaLlamar");
                ((Control)Campo(dialogo, "_EExtension")).Text = "1111";
                // The click's error box is modal: it is closed from the test.
                return Programa.Ventana.BeginInvoke(new Action(() => ((Button)Campo(dialogo, "_BCrearLinea")).PerformClick()));
            });

            Form error = null;
            Assert.True(Programa.Esperar(() => (error = Programa.EnVentana(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name.Contains("MessageBox")))) != null));
            Programa.EnVentana(() => { error.Close(); return true; });
            Assert.True(Programa.Esperar(() => Programa.EnVentana(() => Application.OpenForms.Cast<Form>().All(f => !f.GetType().Name.Contains("MessageBox")))));
            Assert.True(Programa.EnVentana(() => dialogo.Visible));
            Programa.EnVentana(() => { ((Button)Campo(dialogo, "_BCancelar")).PerformClick(); return true; });
            Assert.True(Programa.Esperar(() => Programa.EnVentana(() => !dialogo.Visible)));
            Assert.Equal(new[] { "1111", "1112" }, Lineas(servicio).Select(l => l.Extension));
            Assert.Equal(guid, Lineas(servicio)[1].GUID);
        }

        // A change of workers' groups clears the cached supervisors of alarms and tasks.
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
