/*
 * Tests the terminal integration service by sending 98-byte UDP datagrams to loopback port 6345
 * and checking what the service publishes. Preparar configures the running service once: it
 * ensures a type -95 terminal resource with alarm texts, stores the address and port in the
 * database, and restarts the service with that stored configuration. Zona creates zones,
 * optionally assigned to a client. The tests then catch the resulting CrearAlarma and presence
 * events through a Sonda, look for incidents in REC_Incidencias, or read the service window's
 * message grid.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using BD;
using PAComun;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;
using PAComun.ConfiguracionRecursosXML;
using PGNucleo;
using Xunit;
using Servicio = ServicioIntegracionBelrimex.ServicioIntegracionBelrimex;

namespace PAServidor.Tests.Part029
{
    [Collection("Belrimex")]
    public class BelrimexTests
    {
        private const int Puerto = 6345;
        /// <summary>
        /// _Bloqueo and _Terminal make Preparar set up only once, even when called concurrently;
        /// later calls just return the service.
        /// </summary>
        private static readonly object _Bloqueo = new object();
        private static REC_Recurso _Terminal;

        /// <summary>
        /// The service as the program runs it, listening on 127.0.0.1 (its stored configuration, read again), with one
        /// Belrimex terminal in the database.
        /// </summary>
        private static Servicio Preparar()
        {
            Servicio servicio = Programa.Servicio<Servicio>();
            lock (_Bloqueo)
            {
                if (_Terminal != null)
                    return servicio;
                // The first call requires the service to be running already before it is
                // reconfigured.
                Assert.True(servicio.Iniciado);
                using (BDDataContext dc = new BDDataContext())
                {
                    // An existing type -95 resource is reused; only when none exists is one
                    // created, with long, medium and short texts for calls and for toilet calls.
                    _Terminal = dc.REC_Recursos.FirstOrDefault(x => x.IDTipoRecurso == -95);
                    if (_Terminal == null)
                    {
                        _Terminal = new REC_Recurso { Nombre = "Belrimex", IDTipoRecurso = -95 };
                        _Terminal.Configuracion = new NewTerminalBelrimex
                        {
                            TextoAlarmaLargo = "llamada", TextoAlarmaMedio = "LLAM", TextoAlarmaCorto = "L",
                            TextoAlarmaAseoLargo = "aseo", TextoAlarmaAseoMedio = "ASEO", TextoAlarmaAseoCorto = "A"
                        }.Serializar();
                        dc.REC_Recursos.InsertOnSubmit(_Terminal);
                        dc.SubmitChanges();
                    }
                }
                // The configuration is written to the database and read back rather than assigned
                // directly, so the stored copy is the one the service runs with.
                new ConfigServicioIntegracionBelrimex { DireccionIP = "127.0.0.1", PuertoUDP = Puerto }.EscribirEnBD(PGConfiguracion.TipoConfiguracion.Servicio, servicio.IDServicio);
                Programa.Servidor.FinalizarServicio(servicio);
                servicio.Configuracion = PGConfiguracion.LeerDeBD(typeof(ConfigServicioIntegracionBelrimex), PGConfiguracion.TipoConfiguracion.Servicio, servicio.IDServicio);
                Programa.Servidor.IniciarServicio(servicio);
            }
            return servicio;
        }

        private static int Zona(string nombre, int? padre = null, int? cliente = null)
        {
            using (BDDataContext dc = new BDDataContext())
            {
                PLA_Zona zona = new PLA_Zona { Nombre = nombre, IDPadre = padre };
                dc.PLA_Zonas.InsertOnSubmit(zona);
                dc.SubmitChanges();
                if (cliente != null)
                {
                    // IDPlaza is set to the zone's own ID, which is known only after the first
                    // SubmitChanges; that plaza is then assigned to the client.
                    zona.IDPlaza = zona.ID;
                    dc.SubmitChanges();
                    dc.ExecuteCommand("INSERT INTO PLA_AsignacionPlazas (IDCliente, IDPlaza) VALUES ({0}, {1})", cliente, zona.ID);
                }
                return zona.ID;
            }
        }

        /// <summary>A Belrimex notice: 98 bytes, 02 … 03, zone at 31, keyword at 63, event at 79.</summary>
        private static void Enviar(string zona, string evento)
        {
            // Unused bytes stay zero. The zone has 32 bytes (31 to 62) and the event 18 bytes (79
            // to 96); longer text would overwrite the next field or the closing 0x03.
            byte[] datos = new byte[98];
            datos[0] = 0x02;
            datos[97] = 0x03;
            Encoding.ASCII.GetBytes(zona).CopyTo(datos, 31);
            Encoding.ASCII.GetBytes("BELRIMEXIP").CopyTo(datos, 63);
            Encoding.ASCII.GetBytes(evento).CopyTo(datos, 79);
            using (UdpClient cliente = new UdpClient())
                cliente.Send(datos, datos.Length, new IPEndPoint(IPAddress.Loopback, Puerto));
        }

        private static REC_Incidencia Incidencia(string descripcion)
        {
            REC_Incidencia r = null;
            // Polls the database until an incident with exactly this description exists; r stays
            // null if none appears in time.
            Programa.Esperar(() =>
            {
                using (BDDataContext dc = new BDDataContext())
                    r = dc.REC_Incidencias.FirstOrDefault(x => x.Descripcion == descripcion);
                return r != null;
            });
            return r;
        }

        [Fact]
        public void Llamadas_CreanAlarmasEnLaZonaDeLaCama_ConElTerminalYElCliente()
        {
            Preparar();
            int habitacion = Zona("Hab 306");
            int cama = Zona("Cama 306 1", habitacion, 7306);
            int terminal = _Terminal.ID;
            // Listening starts before the datagram is sent, so the alarm cannot be missed.
            Sonda sonda = Sonda.Escuchar(typeof(CrearAlarma));

            // The bed is rebuilt from the text: "HAB 306 CAMA 1" is the zone "Cama 306 1".
            Enviar("HAB 306 CAMA 1", "LLAMADA");
            // Only alarms whose origin service is 51 are taken, which ignores alarms raised by
            // other services.
            CrearAlarma alarma = sonda.Esperar<CrearAlarma>(a => a.IDServicioOrigen == 51);
            Assert.NotNull(alarma);
            Assert.Equal(cama, alarma.Aviso.IDZona);
            Assert.Equal(3, alarma.Aviso.IDTipoAviso);
            // Descriptions come from the terminal configuration: "Cama 306 1" gives the prefix
            // "C.306.1.", followed by LLAM for the medium text and L for the short text.
            Assert.Equal("Alarma de llamada en Cama 306 1", alarma.Aviso.Texto);
            Assert.Equal("C.306.1.LLAM", alarma.DescripcionAlarmaMedio);
            Assert.Equal("C.306.1.L", alarma.DescripcionAlarmaCorto);
            Assert.Equal(1, alarma.TipoAlarma);
            Assert.False(alarma.EsRedisparo);
            Assert.Equal(terminal, alarma.IDTerminalOrigen);
            Assert.Equal(new[] { terminal }, alarma.IDRecursosDestino);
            Assert.Equal(terminal, alarma.Aviso.Origen.ID);
            // The reference is the client assigned to the bed's plaza, 7306 here.
            Assert.Equal(7306, alarma.Aviso.Referencia.ID);

            // A room by its name: its only client is in a bed below it.
            Enviar("HAB 306", "ASISTENCIA");
            alarma = sonda.Esperar<CrearAlarma>(a => a.IDServicioOrigen == 51);
            // The room's client, 7306, is found through the bed below it; ASISTENCIA gives type 4
            // and the help text.
            Assert.Equal(habitacion, alarma.Aviso.IDZona);
            Assert.Equal(4, alarma.TipoAlarma);
            Assert.Equal("Ayuda desde llamada en Hab 306", alarma.Aviso.Texto);
            Assert.Equal(7306, alarma.Aviso.Referencia.ID);

            Enviar("HAB 306 CAMA 1", "EMERGENCIA");
            alarma = sonda.Esperar<CrearAlarma>(a => a.IDServicioOrigen == 51);
            // EMERGENCIA uses the toilet texts (aseo and A) with type 2.
            Assert.Equal(2, alarma.TipoAlarma);
            Assert.Equal("Alarma de aseo en Cama 306 1", alarma.Aviso.Texto);
            Assert.Equal("C.306.1.A", alarma.DescripcionAlarmaCorto);

            Enviar("HAB 306 CAMA 1", "PRIORIDAD");
            alarma = sonda.Esperar<CrearAlarma>(a => a.IDServicioOrigen == 51);
            // PRIORIDAD repeats the type-1 alarm, marked as a redispatch.
            Assert.Equal(1, alarma.TipoAlarma);
            Assert.True(alarma.EsRedisparo);
        }

        [Fact]
        public void LlamadaDeZonaDesconocida_VaAlCentroConIncidencia()
        {
            Preparar();
            Sonda sonda = Sonda.Escuchar(typeof(CrearAlarma));
            Enviar("PASILLO 9B", "LLAMADA");
            // An unknown zone text becomes the notice text and short description, the zone falls
            // back to the root zone, and an incident records the miss.
            CrearAlarma alarma = sonda.Esperar<CrearAlarma>(a => a.Aviso.Texto == "PASILLO 9B");
            Assert.NotNull(alarma);
            Assert.Equal((int)PAAtributos.PlaZonaIDEspecial.RaizDePlanosCasa, alarma.Aviso.IDZona);
            Assert.Equal("PASILLO 9B", alarma.DescripcionAlarmaCorto);
            Assert.NotNull(Incidencia("No se ha encontrado la zona PASILLO 9B origen de una alarma. Se asocia al centro"));
        }

        [Fact]
        public void PresenciaResetYAceptada_SeEnvianConLaZona()
        {
            Preparar();
            // A bed with no room above it is still found from the text "HAB 410 CAMA 2".
            int zona = Zona("Cama 410 2");
            Sonda sonda = Sonda.Escuchar(typeof(EventoPresenciaBelrimex), typeof(EventoAlarmaBelrimexAceptada));

            Enviar("HAB 410 CAMA 2", "PRESENCIA");
            // PRESENCIA starts presence, RESET ends it with Inicio false, and ACEPTADA raises the
            // accepted event, all carrying the zone.
            EventoPresenciaBelrimex presencia = sonda.Esperar<EventoPresenciaBelrimex>();
            Assert.Equal(zona, presencia.IdZona);
            Assert.True(presencia.Inicio);

            Enviar("HAB 410 CAMA 2", "RESET");
            presencia = sonda.Esperar<EventoPresenciaBelrimex>();
            Assert.Equal(zona, presencia.IdZona);
            Assert.False(presencia.Inicio);

            Enviar("HAB 410 CAMA 2", "ACEPTADA");
            EventoAlarmaBelrimexAceptada aceptada = sonda.Esperar<EventoAlarmaBelrimexAceptada>();
            Assert.Equal(zona, aceptada.IdZona);
        }

        [Fact]
        public void VozSoloSeAnota_YUnEventoDesconocidoDejaIncidencia()
        {
            Preparar();
            Zona("Cama 512 1");
            // Listening on the base event type catches anything this service publishes.
            Sonda sonda = Sonda.Escuchar(typeof(PGEvento));
            Enviar("HAB 512 CAMA 1", "VOZ");
            Enviar("HAB 512 CAMA 1", "SILENCIO");
            REC_Incidencia incidencia = Incidencia("Desde BELRIMEX llega un mensaje inesperado de tipo SILENCIO");
            Assert.NotNull(incidencia);
            Assert.Equal((int)PAAtributos.EReferenciaCodigosIncidencia.Advertencia, incidencia.IDTipoIncidencia);
            // Datagrams are handled in order: the VOZ before the unknown one sent nothing.
            Assert.Null(sonda.Esperar<PGEvento>(e => e.IDServicioOrigen == 51, 500));
        }

        [Fact]
        public void Ventana_MuestraCadaSucesoEnUnaFila()
        {
            Servicio servicio = Preparar();
            DataGridView lista = ((ServicioIntegracionBelrimex.FServicioIntegracionBelrimex)servicio.Ventana).ListaMensajes;
            Enviar("HAB 777", "VOZ");
            string texto = "Comunicacion UDP: Se recibe un evento de tipo VOZ de la zona HAB 777";
            string[] fila = null;
            // Polls the window grid until a row with this text in column 2 appears.
            Assert.True(Programa.Esperar(() => (fila = Programa.EnVentana(() => lista.Rows.Cast<DataGridViewRow>()
                .Select(f => f.Cells.Cast<DataGridViewCell>().Select(c => (string)c.Value).ToArray())
                .FirstOrDefault(f => f[2] == texto))) != null));
            Assert.Equal("0273646D", fila[0]);
            // Column 1 holds the receipt time in UTC with milliseconds, and it must be within one
            // minute of now.
            Assert.True(DateTime.UtcNow - DateTime.ParseExact(fila[1], "yyyy.MM.dd HH:mm:ss.fff", null) < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void Parar_TerminaLaRecepcion_YArrancar_ReintentaHastaTenerElPuerto()
        {
            Servicio servicio = Preparar();
            int zona = Zona("Cama 620 1");
            Sonda sonda = Sonda.Escuchar(typeof(EventoPresenciaBelrimex));
            // While the service is stopped, a datagram to the port produces no presence event
            // within one second.
            Programa.Servidor.FinalizarServicio(servicio);
            try
            {
                Enviar("HAB 620 CAMA 1", "PRESENCIA");
                Assert.Null(sonda.Esperar<EventoPresenciaBelrimex>(e => e.IdZona == zona, 1000));
                using (Socket ocupante = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    // Mono binds with SO_REUSEADDR; without it here, the port is really taken (and free once stopped).
                    ocupante.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
                    ocupante.Bind(new IPEndPoint(IPAddress.Loopback, Puerto));
                    // Starting while the port is taken still leaves the service reported as
                    // started.
                    Programa.Servidor.IniciarServicio(servicio);
                    Assert.True(servicio.Iniciado);
                }
            }
            finally
            {
                // Started again even on failure, because the other tests share the service.
                Programa.Servidor.IniciarServicio(servicio);
            }
            // The bind is retried every 2 s.
            Assert.True(Programa.Esperar(() =>
            {
                // A datagram sent while the port is unbound is lost, so one is sent on every poll
                // until an event for this zone arrives, for up to 6 s.
                Enviar("HAB 620 CAMA 1", "PRESENCIA");
                return sonda.Esperar<EventoPresenciaBelrimex>(e => e.IdZona == zona, 500) != null;
            }, 6000));
        }
    }
}
