using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BD;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;
using PAComun.ConfiguracionRecursosXML;
using PAComun.ServicioAlarmas;
using PAComun.ServicioTelefonia;
using PAComun.SistemaAvisos;
using PGNucleo;
using Xunit;
using Servicio = Servicio_Telefonia.Servicio_Telefonia;
using TipoAlarma = PAComun.ServicioTelefonia.ConfiguracionServicioTelefonia.TipoAlarma;

namespace PAServidor.Tests.Part055
{
    /// <summary>
    /// The PBX (002's stand-in) at 127.0.0.1 for this class's tests, and a room with an IBERNUM terminal (-26) and a
    /// DECT handset (-1) of a person that share the extension 3055. The service is stopped afterwards.
    /// </summary>
    public class EntornoCSTA : IDisposable
    {
        /// <summary>
        /// The terminal and the DECT are both given Extension, so a call from that extension yields
        /// an alarm whose origin is the room's terminal, as the Llamando tests check; Boton is the
        /// extension Arrancar gives to TipoAlarma.BOTON.
        /// </summary>
        public const string Extension = "3055", Boton = "9000";
        public readonly CentralitaCSTA Centralita = new CentralitaCSTA("127.0.0.1");
        public readonly int IDZona, IDTerminal, IDDECT, IDPersona, IDPulsador;

        public EntornoCSTA()
        {
            Programa.Servicio<Servicio>(); // the program starts on a new database
            // The IDs are kept so the tests can compare an alarm's zone and origin, and an
            // acceptance's or attention's fields, against them.
            IDZona = TerminalesIPTests.Crear(new PLA_Zona { Nombre = "Habitación 3055", IDTipoZona = 1, IDPadre = 1 });
            IDTerminal = TerminalesIPTests.Crear(new REC_Recurso { Nombre = "Terminal 3055", IDTipoRecurso = -26, IDZona = IDZona,
                Configuracion = new Terminal { TipoTerminal = Terminal.TipoModeloTerminal.FENBENIA, Telefono = Extension }.Serializar() });
            IDPersona = TerminalesIPTests.Crear(new PAC_Persona { NombreCompleto = "Ana DECT" });
            IDDECT = TerminalesIPTests.Crear(new REC_Recurso { Nombre = "DECT 3055", IDTipoRecurso = -1, IDPersona = IDPersona,
                Configuracion = new Dispositivo_Telefonico { Telefono = Extension }.Serializar() });
            // The push button sits in the same zone at Posicion 2; the PULSADOR_2 test expects a
            // call to 9002 to resolve to this resource rather than to the terminal.
            IDPulsador = TerminalesIPTests.Crear(new REC_Recurso { Nombre = "Pulsador 2", IDTipoRecurso = -6, IDZona = IDZona,
                Configuracion = new Dispositivo_CableadoGenerico { Posicion = 2 }.Serializar() });
        }

        /// <summary>Starts the service anew (ServicioTelefoniaTests.Iniciar) with CSTA on at 127.0.0.1 and BOTON at 9000.</summary>
        public Servicio Arrancar(bool monitorizar = true, bool sinTiposAlarma = false) => ServicioTelefoniaTests.Iniciar(cfg =>
        {
            cfg.MonitorizacionCSTA = monitorizar;
            cfg.AtenderConDECT = true;
            cfg.ConfiguracionCSTA.IPCentral = "127.0.0.1";
            // With sinTiposAlarma the list stays empty, and the service then fills it with one
            // entry per TipoAlarma on start (see PrimerInicio); otherwise only BOTON and
            // PULSADOR_2 get extensions, and other types such as UCR_1 are listed with none.
            if (!sinTiposAlarma)
            {
                cfg.ConfiguracionCSTA.TiposAlarma.Add(new ConfiguracionServicioTelefonia.TerminalVirtual { Tipo = TipoAlarma.BOTON, Extension = Boton });
                cfg.ConfiguracionCSTA.TiposAlarma.Add(new ConfiguracionServicioTelefonia.TerminalVirtual { Tipo = TipoAlarma.PULSADOR_2, Extension = "9002" });
            }
        });

        /// <summary>The service monitoring with BOTON at 9000 (started anew when it isn't), the handset back at rest.</summary>
        public Servicio Preparar()
        {
            Servicio servicio = Programa.Servicio<Servicio>();
            // Restarts on any of three leftovers: a stopped service (after ReiniciarYDetener), no
            // open link to the Centralita, or a BOTON entry whose extension is not 9000, as after
            // PrimerInicio.
            if (!servicio.Iniciado || Centralita.EnlacesAbiertos == 0 || Monitor(servicio).ListaTVs.First(t => t.Tipo == TipoAlarma.BOTON).Extension != Boton)
                servicio = Arrancar();
            // Forcing rest and waiting for REPOSO clears any call an earlier test left open, so
            // the LLAMANDO and HABLANDO checks see only this test's events.
            Centralita.Reposo(Extension);
            Assert.True(Programa.Esperar(() => Estado(servicio) == "REPOSO"));
            return servicio;
        }

        /// <summary>
        /// MonitorCSTA is a non-public instance property of the service, so it is read by
        /// reflection each time; callers therefore always see the monitor of the service passed in.
        /// </summary>
        public static Servicio_Telefonia.ATMonitorCSTA Monitor(Servicio s) =>
            (Servicio_Telefonia.ATMonitorCSTA)typeof(Servicio).GetProperty("MonitorCSTA", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s);

        /// <summary>The monitor's handsets (internal class Telefono).</summary>
        public static object[] Telefonos(Servicio s) =>
            ((IEnumerable)typeof(Servicio_Telefonia.ATMonitorCSTA).GetProperty("ListaTelefonos", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Monitor(s))).Cast<object>().ToArray();

        /// <summary>
        /// Looks the property up on the runtime type with public and non-public flags, so it also
        /// works on the internal Telefono class; a misspelled name makes GetProperty return null
        /// and the GetValue call throw.
        /// </summary>
        public static object Valor(object o, string propiedad) =>
            o.GetType().GetProperty(propiedad, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        /// <summary>
        /// SingleOrDefault gives null when no handset has Extension, and null never equals a state
        /// string; two handsets with that extension would throw.
        /// </summary>
        public string Estado(Servicio s) => Telefonos(s).Where(t => (string)Valor(t, "Extension") == Extension).Select(t => Valor(t, "Estado").ToString()).SingleOrDefault();

        public void Dispose()
        {
            // Runs once after every test of the class, because the class is an IClassFixture.
            Programa.Servidor.FinalizarServicio(Programa.Servicio<Servicio>());
            Centralita.Dispose();
        }
    }

    /// <summary>
    /// Shares the Part055 collection with TerminalesFSKTests so xUnit never runs them in parallel;
    /// both restart the same telephony service.
    /// </summary>
    [Collection("Part055")]
    public class MonitorCSTATests : IClassFixture<EntornoCSTA>
    {
        private readonly EntornoCSTA _E;

        public MonitorCSTATests(EntornoCSTA entorno) => _E = entorno;

        /// <summary>Rings the handset from its terminal to the BOTON extension: the alarm that goes out.</summary>
        private CrearAlarma Llamar(Servicio servicio, Sonda sonda)
        {
            // The handset's extension calls the BOTON extension; callers create the Sonda before
            // this call, so the CrearAlarma it causes cannot be missed.
            _E.Centralita.Llamando(EntornoCSTA.Extension, EntornoCSTA.Extension, EntornoCSTA.Boton);
            // Filtering on ExtensionOrigen skips alarms from other sources that the probe may also
            // catch.
            CrearAlarma alarma = sonda.Esperar<CrearAlarma>(a => a.ExtensionOrigen == EntornoCSTA.Extension);
            Assert.NotNull(alarma);
            return alarma;
        }

        /// <summary>Part 016's pending action for that alarm, as notice 1955.</summary>
        private void Vincular(Servicio servicio, CrearAlarma alarma)
        {
            // The event carries the alarm's own zone, creation date and origin, and the wait below
            // shows that the monitor took it as the handset's alarm by setting that handset's
            // IDAviso to 1955.
            Programa.Servidor.EnviarEvento(null, new SAEvento_NuevaAccionPendiente { Aviso = new SAAviso { IDAviso = 1955, IDTipoAviso = 3,
                IDZona = alarma.Aviso.IDZona, FechaCreacion = alarma.Aviso.FechaCreacion, Origen = alarma.Aviso.Origen } });
            // The int? cast lets the poll run while IDAviso is still null; Single relies on the
            // fixture's single DECT.
            Assert.True(Programa.Esperar(() => (int?)EntornoCSTA.Valor(EntornoCSTA.Telefonos(servicio).Single(), "IDAviso") == 1955));
        }

        [Fact]
        public void Iniciar_ConnectsGivesTheExtensionsAndMonitorsTheDECT_ListedInTheTab()
        {
            // Arrancar rather than Preparar, so the test sees a fresh start opening exactly one
            // link.
            Servicio servicio = _E.Arrancar();
            Assert.Equal(1, _E.Centralita.EnlacesAbiertos);
            Assert.Equal(EntornoCSTA.Boton, EntornoCSTA.Monitor(servicio).ListaTVs.Single(t => t.Tipo == TipoAlarma.BOTON).Extension);
            // UCR_1 is not configured by Arrancar, yet it is still listed, with a null extension.
            Assert.Null(EntornoCSTA.Monitor(servicio).ListaTVs.Single(t => t.Tipo == TipoAlarma.UCR_1).Extension);
            object dect = EntornoCSTA.Telefonos(servicio).Single();
            Assert.True((bool)EntornoCSTA.Valor(dect, "Monitorizando"));
            Assert.Equal(_E.IDDECT, (int)EntornoCSTA.Valor(dect, "IDRecurso"));
            // Find searches nested controls too; each grid row's Tag is the monitor's Telefono
            // object, and the check compares it by reference.
            DataGridView dects = (DataGridView)servicio.Ventana.Controls.Find("_DGDects", true)[0];
            // The grid is read on the window's thread through EnVentana and polled until the
            // refresh arrives and the warning header is hidden.
            Assert.True(Programa.Esperar(() => Programa.EnVentana(() => dects.Rows.Count == 1 && dects.Rows[0].Tag == dect && !Aviso(servicio))));
        }

        /// <summary>The tab's warning header is set visible (the tab itself may not be shown).</summary>
        private static bool Aviso(Servicio servicio)
        {
            Control cabecera = servicio.Ventana.Controls.Find("_HCabeceraError", true)[0];
            // When Control has a non-public is_visible field, it holds the flag as set; Visible
            // instead returns false while any parent is hidden, so it serves only as the fallback.
            FieldInfo visible = typeof(Control).GetField("is_visible", BindingFlags.NonPublic | BindingFlags.Instance);
            return visible != null ? (bool)visible.GetValue(cabecera) : cabecera.Visible;
        }

        [Fact]
        public void Iniciar_SinRespuestaDeLaCentralita_LeavesTheDECTUnmonitoredWithTheWarning()
        {
            // With RetenerRespuestas the Centralita does not answer, so monitoring of the DECT is
            // never confirmed.
            _E.Centralita.RetenerRespuestas = true;
            try
            {
                Servicio servicio = _E.Arrancar();
                Assert.False((bool)EntornoCSTA.Valor(EntornoCSTA.Telefonos(servicio).Single(), "Monitorizando"));
                Assert.True(Programa.Esperar(() => Programa.EnVentana(() => Aviso(servicio))));
            }
            finally
            {
                // The reset and restart run in finally so that later tests, and Preparar's link
                // check, find a monitoring service even when an assert above failed.
                _E.Centralita.RetenerRespuestas = false;
                _E.Arrancar();
            }
        }

        [Fact]
        public void PrimerInicio_SinTiposAlarma_AddsOnePerTypeAndWritesThem()
        {
            Servicio servicio = _E.Arrancar(sinTiposAlarma: true);
            // One entry per TipoAlarma value: if the enum has N values, ListaTVs holds N.
            Assert.Equal(Enum.GetValues(typeof(TipoAlarma)).Length, EntornoCSTA.Monitor(servicio).ListaTVs.Count);
            // Reads the saved configuration back from the database; Assert.Equal compares the
            // sequences element by element, so the entries must follow the enum's declaration
            // order.
            ConfiguracionServicioTelefonia bd = (ConfiguracionServicioTelefonia)PGConfiguracion.LeerDeBD(typeof(ConfiguracionServicioTelefonia), PGConfiguracion.TipoConfiguracion.Servicio, 3);
            Assert.Equal(Enum.GetNames(typeof(TipoAlarma)), bd.ConfiguracionCSTA.TiposAlarma.Select(t => t.Tipo.ToString()));
        }

        [Fact]
        public void Llamando_AlVirtualDeBoton_CreatesTheTerminalsAlarmInItsRoom()
        {
            Servicio servicio = _E.Preparar();
            Sonda sonda = Sonda.Escuchar(typeof(CrearAlarma));
            CrearAlarma alarma = Llamar(servicio, sonda);
            Assert.Equal(_E.IDZona, alarma.Aviso.IDZona);
            Assert.Equal(3, alarma.Aviso.IDTipoAviso);
            // The origin is the room's terminal resource, not the DECT that placed the call.
            Assert.Equal(-26, ((SAActorAviso_Recurso)alarma.Aviso.Origen).IDTipoRecurso);
            Assert.Equal(_E.IDTerminal, alarma.Aviso.Origen.ID);
            Assert.Equal(_E.IDTerminal, alarma.IDTerminalOrigen);
            Assert.Equal("LLAMANDO", _E.Estado(servicio));
            // ATEventoActualizarCSTA refreshes the tab.
            DataGridView dects = (DataGridView)servicio.Ventana.Controls.Find("_DGDects", true)[0];
            // Cells 2 and 3 hold the handset's state and its alarm type.
            Assert.True(Programa.Esperar(() => Programa.EnVentana(() => (string)dects.Rows[0].Cells[2].Value == "LLAMANDO" && (string)dects.Rows[0].Cells[3].Value == "BOTON")));
        }

        [Fact]
        public void Llamando_AlVirtualDelPulsador2_TakesTheRoomsPushButtonAtPosition2AsOrigin()
        {
            Servicio servicio = _E.Preparar();
            Sonda sonda = Sonda.Escuchar(typeof(CrearAlarma));
            // Calls 9002, the PULSADOR_2 extension, instead of Boton.
            _E.Centralita.Llamando(EntornoCSTA.Extension, EntornoCSTA.Extension, "9002");
            CrearAlarma alarma = sonda.Esperar<CrearAlarma>(a => a.ExtensionOrigen == EntornoCSTA.Extension);
            Assert.NotNull(alarma);
            // The origin becomes the push button created at Posicion 2 in the same zone, and the
            // handset's Alarma turns to PULSADOR_2.
            Assert.Equal(-6, ((SAActorAviso_Recurso)alarma.Aviso.Origen).IDTipoRecurso);
            Assert.Equal(_E.IDPulsador, alarma.Aviso.Origen.ID);
            Assert.Equal(_E.IDZona, alarma.Aviso.IDZona);
            Assert.Equal("PULSADOR_2", EntornoCSTA.Valor(EntornoCSTA.Telefonos(servicio).Single(), "Alarma").ToString());
        }

        [Fact]
        public void NuevaAccionPendiente_DeLaAlarma_LinksTheHandsetAndRecordsItOnline()
        {
            Servicio servicio = _E.Preparar();
            Vincular(servicio, Llamar(servicio, Sonda.Escuchar(typeof(CrearAlarma))));
            // _AlarmasOnline is a private field of the service; the linked alarm must appear there
            // with notice 1955 and the room's zone.
            IEnumerable online = (IEnumerable)typeof(Servicio).GetField("_AlarmasOnline", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(servicio);
            Assert.Contains(online.Cast<Servicio.AlarmaEnviadaOnline>(), a => a.IDAviso == 1955 && a.IDZona == _E.IDZona);
        }

        [Fact]
        public void Hablando_TrasLaAlarma_GeneratesTheAcceptanceByTheDECT()
        {
            Servicio servicio = _E.Preparar();
            Sonda sonda = Sonda.Escuchar(typeof(CrearAlarma), typeof(GenerarAceptacion));
            Vincular(servicio, Llamar(servicio, sonda));
            // Talking on the same call after the link produces an acceptance carrying the notice,
            // the room, the terminal, the DECT and its person.
            _E.Centralita.Hablando(EntornoCSTA.Extension, EntornoCSTA.Extension, EntornoCSTA.Boton);
            GenerarAceptacion aceptacion = sonda.Esperar<GenerarAceptacion>();
            Assert.NotNull(aceptacion);
            Assert.Equal(1955, aceptacion.Aceptacion.IDAviso);
            Assert.Equal(_E.IDZona, aceptacion.Aceptacion.IDHabitacion);
            Assert.Equal(_E.IDTerminal, aceptacion.Aceptacion.IDTerminal);
            Assert.Equal(_E.IDDECT, aceptacion.Aceptacion.IDRecursoMedio);
            Assert.Equal(_E.IDPersona, aceptacion.Aceptacion.IDPersona);
        }

        [Fact]
        public void Reposo_TrasHablar_ConAtenderConDECT_GeneratesTheAttention()
        {
            Servicio servicio = _E.Preparar();
            Sonda sonda = Sonda.Escuchar(typeof(CrearAlarma), typeof(GenerarAtencion));
            Vincular(servicio, Llamar(servicio, sonda));
            _E.Centralita.Hablando(EntornoCSTA.Extension, EntornoCSTA.Extension, EntornoCSTA.Boton);
            // Waiting for HABLANDO before Reposo makes sure the monitor saw the talk, so the rest
            // ends a call that was talked; AtenderConDECT is set by Arrancar.
            Assert.True(Programa.Esperar(() => _E.Estado(servicio) == "HABLANDO"));
            _E.Centralita.Reposo(EntornoCSTA.Extension);
            GenerarAtencion atencion = sonda.Esperar<GenerarAtencion>();
            Assert.NotNull(atencion);
            Assert.Equal(1955, atencion.Atencion.IDAviso);
            Assert.Equal(_E.IDZona, atencion.Atencion.IDHabitacion);
            Assert.Equal(_E.IDTerminal, atencion.Atencion.IDTerminal);
            Assert.Equal(_E.IDDECT, atencion.Atencion.IDRecursoMedio);
            Assert.Equal(_E.IDPersona, atencion.Atencion.IDPersona);
            Assert.True(atencion.Atencion.PuedeSerAtencion);
        }

        /// <summary>
        /// Reads a non-public field of the window by name; an unknown name makes GetField return
        /// null and the GetValue call throw.
        /// </summary>
        private static T Campo<T>(Servicio servicio, string nombre) =>
            (T)servicio.Ventana.GetType().GetField(nombre, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(servicio.Ventana);

        [Fact]
        public void GuardarCSTA_WritesTheExtensionsAndTheGeneralFields()
        {
            Servicio servicio = _E.Preparar();
            DataGridView tvs = (DataGridView)servicio.Ventana.Controls.Find("_DGTerminalesV", true)[0];
            Programa.EnVentana(() =>
            {
                // Cells[1] holds the extension of the row whose Tag is the UCR_2 TerminalVirtual.
                tvs.Rows.Cast<DataGridViewRow>().Single(f => ((ConfiguracionServicioTelefonia.TerminalVirtual)f.Tag).Tipo == TipoAlarma.UCR_2).Cells[1].Value = "9107";
                Campo<TextBox>(servicio, "_EPrefijoEntrante").Text = "55";
                // The button's handler (a click needs the tab shown).
                MethodInfo guardar = servicio.Ventana.GetType().GetMethod("_BGuardarCSTA_Click", BindingFlags.NonPublic | BindingFlags.Instance);
                // BeginInvoke queues the handler and returns at once, so EnVentana does not block
                // on the modal question the handler opens.
                return servicio.Ventana.BeginInvoke(new Action(() => guardar.Invoke(servicio.Ventana, new object[] { null, EventArgs.Empty })));
            });
            // The question whether to apply the changes now is closed unanswered: nothing is restarted.
            Form pregunta = null;
            // Polls for a modal form or a MessageBox form; the assignment inside the lambda keeps
            // the form so it can be closed.
            Assert.True(Programa.Esperar(() => (pregunta = Programa.EnVentana(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal || f.GetType().Name.Contains("MessageBox")))) != null));
            Programa.EnVentana(() => { pregunta.Close(); return 0; });
            // The database holds the new UCR_2 extension and prefix while BOTON keeps 9000, which
            // shows that the save writes the whole list along with the general fields.
            ConfiguracionServicioTelefonia bd = (ConfiguracionServicioTelefonia)PGConfiguracion.LeerDeBD(typeof(ConfiguracionServicioTelefonia), PGConfiguracion.TipoConfiguracion.Servicio, 3);
            Assert.Equal("9107", bd.ConfiguracionCSTA.TiposAlarma.Single(t => t.Tipo == TipoAlarma.UCR_2).Extension);
            Assert.Equal(EntornoCSTA.Boton, bd.ConfiguracionCSTA.TiposAlarma.Single(t => t.Tipo == TipoAlarma.BOTON).Extension);
            Assert.Equal("55", bd.PrefijoEntrante);
        }

        [Fact]
        public void ReiniciarYDetener_EndTheMonitoringAndCloseTheLink()
        {
            Servicio servicio = _E.Preparar();
            // Reiniciar is non-public; afterwards exactly one link is open and the DECT is
            // monitored again, so the old link did not stay open next to the new one.
            typeof(Servicio).GetMethod("Reiniciar", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(servicio, null);
            Assert.Equal(1, _E.Centralita.EnlacesAbiertos);
            Assert.True((bool)EntornoCSTA.Valor(EntornoCSTA.Telefonos(servicio).Single(), "Monitorizando"));
            // After FinalizarServicio no link remains, and that is what makes the next Preparar
            // restart the service.
            Programa.Servidor.FinalizarServicio(servicio);
            Assert.Equal(0, _E.Centralita.EnlacesAbiertos);
        }
    }
}
