/*
 * Tests the Norlador terminal integration by playing the terminal itself. A TCP listener on
 * loopback port 10001 accepts the connection that the service opens to the configured terminal,
 * and the tests then write protocol frames on that stream. The installation is built lazily once
 * and shared by every test: a room that is its own place assigned to a client, a person with a
 * card, a terminal and a wired pear. Results are checked through CrearAlarma and GenerarAtencion
 * events captured by Sonda, through incidences and through the status grid. Two private fields are
 * set by reflection to bring timers forward.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using BD;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;
using PAComun.ConfiguracionRecursosXML;
using PAComun.ServicioAlarmas;
using PGNucleo;
using Xunit;
using Servicio = Servicio_IntegracionNorlador.Servicio_IntegracionNorlador;

namespace PAServidor.Tests.Part027
{
    [Collection("Norlador")]
    public class NorladorTests
    {
        /// <summary>A Norlador terminal (played here on 127.0.0.1:10001) in room "Habitación 101", with its right pear wired at input 2.</summary>
        private class Instalacion
        {
            public Servicio Servicio;
            public int Terminal, Pera, Habitacion, Persona;
            public NetworkStream Flujo;
        }

        /// <summary>
        /// Lazy runs Instalar once, for the first test that asks for it, so all tests share its
        /// rows, service and stream. An exception thrown there is cached and fails every test.
        /// </summary>
        private static readonly Lazy<Instalacion> _Instalacion = new Lazy<Instalacion>(Instalar);

        /// <summary>
        /// Serializes the configuration into the row and submits it at once, so the returned ID can
        /// serve as the next resource's parent.
        /// </summary>
        private static int Insertar(BDDataContext dc, REC_Recurso recurso, object configuracion)
        {
            recurso.Configuracion = PGObjetoSerializableXML.Serializar(configuracion);
            dc.REC_Recursos.InsertOnSubmit(recurso);
            dc.SubmitChanges();
            return recurso.ID;
        }

        private static Instalacion Instalar()
        {
            Instalacion r = new Instalacion();
            using (BDDataContext dc = new BDDataContext())
            {
                PLA_Zona habitacion = new PLA_Zona { Nombre = "Habitación 101" };
                dc.PLA_Zonas.InsertOnSubmit(habitacion);
                PAC_Persona persona = new PAC_Persona();
                dc.PAC_Personas.InsertOnSubmit(persona);
                // The zone's ID exists only after this submit. The second submit then makes the
                // zone its own place, and the assignment row links that place to client 7101,
                // which alarms carry as their reference.
                dc.SubmitChanges();
                habitacion.IDPlaza = habitacion.ID;
                dc.SubmitChanges();
                dc.ExecuteCommand("INSERT INTO PLA_AsignacionPlazas (IDCliente, IDPlaza) VALUES ({0}, {1})", 7101, habitacion.ID);
                r.Habitacion = habitacion.ID;
                r.Persona = persona.ID;
                r.Terminal = Insertar(dc, new REC_Recurso { Nombre = "Terminal 101", IDTipoRecurso = -50, IDZona = r.Habitacion },
                    new Terminal_Norlador { IP = "127.0.0.1", Telefono = "101" });
                // The pear is wired at position 2 on the base module.
                r.Pera = Insertar(dc, new REC_Recurso { Nombre = "Pera 101", IDTipoRecurso = -12, IDRecursoPadre = r.Terminal, IDZona = r.Habitacion },
                    new Dispositivo_CableadoGenerico { Posicion = 2, Modulo = Dispositivo_Cableado.EnumModulo.Base, NombreAMostrar = "Pera derecha" });
                // The card whose serial is later sent in a frame to identify the person.
                dc.REC_Recursos.InsertOnSubmit(new REC_Recurso { Nombre = "Tarjeta", IDTipoRecurso = -2, NSerie = "0123456789", IDPersona = persona.ID });
                dc.SubmitChanges();
            }
            // Listening starts before the service does, so the service's connection to the
            // terminal finds the port open.
            TcpListener escucha = new TcpListener(IPAddress.Loopback, 10001);
            escucha.Start();
            try
            {
                r.Servicio = Programa.Servicio<Servicio>();
                // Licence required: the program loads it but does not start it; the test starts it, just behind that check.
                Assert.False(r.Servicio.Iniciado);
                Programa.Servidor.IniciarServicio(r.Servicio);
                var aceptar = escucha.AcceptTcpClientAsync();
                // Waits up to 20 s for the service to connect.
                Assert.True(aceptar.Wait(20000));
                r.Flujo = aceptar.Result.GetStream();
                // A read that gets no data fails after 3 s instead of blocking the test.
                r.Flujo.ReadTimeout = 3000;
            }
            finally
            {
                // Stopping the listener does not close the accepted connection, which the tests
                // keep using.
                escucha.Stop();
            }
            return r;
        }

        private static void Enviar(Instalacion i, string trama)
        {
            // Frames are sent as ASCII with no terminator added; each frame in the tests ends with
            // its own #.
            byte[] datos = Encoding.ASCII.GetBytes(trama);
            i.Flujo.Write(datos, 0, datos.Length);
        }

        private static string[][] Tabla(Servicio servicio)
        {
            DataGridView tabla = (DataGridView)servicio.Ventana.Controls.Find("LVEstadoIP", true).Single();
            // Every cell is cast to string, so a cell with a non-string value would throw.
            return Programa.EnVentana(() => tabla.Rows.Cast<DataGridViewRow>()
                .Select(f => f.Cells.Cast<DataGridViewCell>().Select(c => (string)c.Value).ToArray()).ToArray());
        }

        private static bool HayIncidencia(int idRecurso, int tipo, string descripcion)
        {
            // Polls until an incidence with exactly this resource, type and text exists.
            return Programa.Esperar(() =>
            {
                using (BDDataContext dc = new BDDataContext())
                    return dc.REC_Incidencias.Any(x => x.IDRecurso == idRecurso && x.IDTipoIncidencia == tipo && x.Descripcion == descripcion);
            });
        }

        [Fact]
        public void Terminales_SeConectanSeVenEnLaVentanaYRecibenPing()
        {
            Instalacion i = _Instalacion.Value;
            // The expected row holds the room name, the terminal IP and the connection state.
            Assert.True(Programa.Esperar(() => Tabla(i.Servicio).Any(f => f.SequenceEqual(new[] { "Habitación 101", "127.0.0.1", "CONECTADO" }))));

            // The ping is due every 60 s: bring the next one forward.
            typeof(Servicio).GetField("_NextPing", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(i.Servicio, DateTime.UtcNow);
            // The ping arrives as a single zero byte; if none comes, ReadByte fails after the 3 s
            // timeout.
            Assert.Equal(0, i.Flujo.ReadByte());
        }

        [Fact]
        public void Llamadas_CreanAlarmaDelDispositivoCableado_OSinElDelTerminalConIncidencia()
        {
            Instalacion i = _Instalacion.Value;
            Sonda sonda = Sonda.Escuchar(typeof(CrearAlarma));

            Enviar(i, "EV PPDA#");
            // Only alarms with IDServicioOrigen 22 are taken, so other alarms caught by the probe
            // are skipped.
            CrearAlarma alarma = sonda.Esperar<CrearAlarma>(a => a.IDServicioOrigen == 22);
            Assert.NotNull(alarma);
            Assert.Equal(1, alarma.TipoAlarma);
            // The wired pear, not the terminal, is the origin, and the room is the alarm's zone.
            Assert.Equal(i.Pera, alarma.Aviso.Origen.ID);
            Assert.Equal(i.Habitacion, alarma.Aviso.IDZona);
            // The text combines the pear's NombreAMostrar with the room name.
            Assert.Equal("Alarma de Pera derecha en Habitación 101", alarma.Aviso.Texto);
            Assert.Equal("H 101.Pera derecha", alarma.DescripcionAlarmaCorto);
            Assert.Equal(i.Terminal, alarma.IDTerminalOrigen);
            // The alarm is addressed back to the terminal that raised it.
            Assert.Equal(new[] { i.Terminal }, alarma.IDRecursosDestino);
            Assert.Equal(7101, alarma.Aviso.Referencia.ID);

            // Nothing wired at input 4: the terminal raises it, and an incidence says so.
            Enviar(i, "EV ALRM#");
            // Nothing is wired at that input, so the terminal is the origin and the text names
            // module 0, input 4.
            alarma = sonda.Esperar<CrearAlarma>(a => a.IDServicioOrigen == 22);
            Assert.Equal(i.Terminal, alarma.Aviso.Origen.ID);
            Assert.Equal("Alarma de Mod 0 Ent 4 en Habitación 101", alarma.Aviso.Texto);
            Assert.True(HayIncidencia(i.Terminal, -5, "No se ha encontrado el recurso cableado en la entrada 4 del módulo 0 en el automata " + i.Terminal));

            Enviar(i, "EV HABA#");
            alarma = sonda.Esperar<CrearAlarma>(a => a.IDServicioOrigen == 22);
            Assert.Equal(i.Terminal, alarma.Aviso.Origen.ID);
            Assert.Equal("Alarma de Botón en Habitación 101", alarma.Aviso.Texto);
        }

        [Fact]
        public void DesconexionDePera_AlarmaDeTipo3EIncidencia()
        {
            Instalacion i = _Instalacion.Value;
            Sonda sonda = Sonda.Escuchar(typeof(CrearAlarma));
            // The pear's disconnection yields a type 3 alarm with the pear as origin, plus a type
            // -20 incidence on the terminal.
            Enviar(i, "EV DPDT#");
            CrearAlarma alarma = sonda.Esperar<CrearAlarma>(a => a.IDServicioOrigen == 22);
            Assert.NotNull(alarma);
            Assert.Equal(3, alarma.TipoAlarma);
            Assert.Equal(i.Pera, alarma.Aviso.Origen.ID);
            Assert.Equal("Alarma de Desconexión pera en Habitación 101", alarma.Aviso.Texto);
            Assert.Equal("H 101.DESC", alarma.DescripcionAlarmaCorto);
            Assert.True(HayIncidencia(i.Terminal, -20, "Se ha desconectado la pera derecha del terminal Terminal 101"));
        }

        [Fact]
        public void PresenciaYRonda_GeneranAtencion_ConLaPersonaDeLaTarjetaPasadaAntes()
        {
            Instalacion i = _Instalacion.Value;
            Sonda sonda = Sonda.Escuchar(typeof(GenerarAtencion));

            // The card frame comes first; its serial matches the card resource, so the presence
            // that follows is attributed to that person.
            Enviar(i, "EV IBUT0123456789#");
            Enviar(i, "EV PRES#");
            GenerarAtencion atencion = sonda.Esperar<GenerarAtencion>(a => a.IDServicioOrigen == 22);
            Assert.NotNull(atencion);
            Assert.True(atencion.Atencion.PuedeSerAtencion);
            Assert.False(atencion.Atencion.PuedeSerActividad);
            Assert.Equal(i.Persona, atencion.Atencion.IDPersona);
            Assert.Equal(i.Habitacion, atencion.Atencion.IDHabitacion);
            Assert.Equal(i.Terminal, atencion.Atencion.IDTerminal);

            // The card was used once: the round after it has no person.
            Enviar(i, "EV ROND#");
            atencion = sonda.Esperar<GenerarAtencion>(a => a.IDServicioOrigen == 22);
            // The round is expected as an activity, not an attention.
            Assert.True(atencion.Atencion.PuedeSerActividad);
            Assert.False(atencion.Atencion.PuedeSerAtencion);
            Assert.Null(atencion.Atencion.IDPersona);
        }

        [Fact]
        public void Timer1s_RellenaLaTablaSiNoSePudoAlArrancar()
        {
            Instalacion i = _Instalacion.Value;
            DataGridView tabla = (DataGridView)i.Servicio.Ventana.Controls.Find("LVEstadoIP", true).Single();
            // Clearing the rows and setting _RellenarTabla to false by reflection marks the table
            // as still needing to be filled. The test then waits for the service to rebuild the
            // terminal's row.
            Programa.EnVentana(() => { tabla.Rows.Clear(); return 0; });
            typeof(Servicio).GetField("_RellenarTabla", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(i.Servicio, false);
            Assert.True(Programa.Esperar(() => Tabla(i.Servicio).Any(f => f[0] == "Habitación 101" && f[1] == "127.0.0.1")));
        }
    }
}
