/*
 * Runs the Tronic integration service against a fake PLC that speaks Modbus TCP on a loopback
 * port. AutomataModbus answers from a background thread and logs every write as "start:text". A
 * test puts an input number in registers 2-3 with ActivarEntrada, then waits for the writes the
 * service makes in reply. TronicFixture writes the zone, the PLC and its devices to the database
 * before it starts the service, and every test in the class shares that one service and PLC. Sonda
 * probes listen for the events the service raises.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BD;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;
using PAComun.ConfiguracionRecursosXML;
using PAComun.ServicioAlarmas;
using PAComun.SistemaAvisos;
using PGNucleo;
using Xunit;

namespace PAServidor.Tests.Part037
{
    /// <summary>A Tronic PLC as a Modbus TCP server on 127.0.0.1: holding registers 0-4, FC 3 and FC 16; it keeps each write as text.</summary>
    public class AutomataModbus : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port; Puerto reads the chosen one once Start has run,
        /// and the fixture stores it in the PLC's configuration.
        /// </summary>
        public readonly TcpListener Escucha = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Shared by the server thread and the test thread, and every access locks on the array, so
        /// a read never sees register 2 updated without register 3.
        /// </summary>
        public readonly short[] Registros = new short[5];
        /// <summary>
        /// Grows for the life of the object and is never emptied, so a write made at service start
        /// can still be matched by a later test.
        /// </summary>
        public readonly ConcurrentQueue<string> Escrituras = new ConcurrentQueue<string>();
        /// <summary>
        /// Set by the server thread on each accepted connection and never cleared; volatile so the
        /// polling test thread sees the change.
        /// </summary>
        public volatile bool Conectado;

        public int Puerto => ((IPEndPoint)Escucha.LocalEndpoint).Port;

        public AutomataModbus()
        {
            Escucha.Start();
            new Thread(Servir) { IsBackground = true }.Start();
        }

        /// <summary>
        /// A network read can return fewer bytes than asked, so this loops until exactly n bytes
        /// have arrived. A read of 0 means the peer closed the connection; the exception ends that
        /// connection in Servir, which then goes back to accepting.
        /// </summary>
        private static void Leer(NetworkStream s, byte[] b, int n)
        {
            for (int i = 0; i < n;)
            {
                int r = s.Read(b, i, n - i);
                if (r <= 0) throw new SocketException();
                i += r;
            }
        }

        /// <summary>
        /// Serves one connection at a time. Each request is a 6-byte MBAP prefix whose last two
        /// bytes give the count of bytes that follow, unit id included. When Dispose stops the
        /// listener, a pending AcceptTcpClient throws and the outer catch ends the thread.
        /// </summary>
        private void Servir()
        {
            try
            {
                while (true)
                {
                    using (TcpClient c = Escucha.AcceptTcpClient())
                    {
                        Conectado = true;
                        NetworkStream s = c.GetStream();
                        try
                        {
                            byte[] cab = new byte[6], pdu = new byte[260];
                            while (true)
                            {
                                Leer(s, cab, 6);
                                // Big-endian length; a read of 2 registers from 0 is followed by 6
                                // bytes: unit id, function 3, start 0x0000, count 0x0002.
                                int n = cab[4] << 8 | cab[5];
                                Leer(s, pdu, n);
                                // pdu[0] is the unit id and pdu[1] the function code; start and
                                // count are big-endian at bytes 2-5 in both FC 3 and FC 16.
                                int inicio = pdu[2] << 8 | pdu[3], num = pdu[4] << 8 | pdu[5];
                                byte[] resp;
                                lock (Registros)
                                {
                                    if (pdu[1] == 0x03)
                                    {
                                        // Read reply: unit id, function, byte count, then each
                                        // register with its high byte first; 2 registers give 3 +
                                        // 4 = 7 bytes.
                                        resp = new byte[3 + num * 2];
                                        resp[2] = (byte)(num * 2);
                                        for (int i = 0; i < num; i++)
                                        {
                                            resp[3 + i * 2] = (byte)(Registros[inicio + i] >> 8);
                                            resp[4 + i * 2] = (byte)Registros[inicio + i];
                                        }
                                    }
                                    else
                                    {
                                        // Every function code other than 3 takes this branch. FC
                                        // 16 data starts at pdu[7], after the byte count at
                                        // pdu[6].
                                        for (int i = 0; i < num; i++)
                                            Registros[inicio + i] = (short)(pdu[7 + i * 2] << 8 | pdu[8 + i * 2]);
                                        // The written bytes are logged as ASCII with each NUL
                                        // shown as '.', so zeros written to registers 2-3 log as
                                        // "2:....", the text the alarm test waits for.
                                        Escrituras.Enqueue(inicio + ":" + Encoding.ASCII.GetString(pdu, 7, num * 2).Replace("\0", "."));
                                        resp = new byte[6];
                                        // The FC 16 reply echoes start and count from the request.
                                        Array.Copy(pdu, 2, resp, 2, 4);
                                    }
                                    resp[0] = pdu[0];
                                    resp[1] = pdu[1];
                                }
                                byte[] todo = new byte[6 + resp.Length];
                                Array.Copy(cab, todo, 4);
                                todo[5] = (byte)resp.Length;
                                Array.Copy(resp, 0, todo, 6, resp.Length);
                                s.Write(todo, 0, todo.Length);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>The PLC reports an activated input: its number as ASCII in registers 2-3.</summary>
        public void ActivarEntrada(string cuatroDigitos)
        {
            // Needs at least four characters and uses only the first four. "0005" gives bytes 0x30
            // 0x30 0x30 0x35, so register 2 holds 0x3030 and register 3 holds 0x3035.
            byte[] b = Encoding.ASCII.GetBytes(cuatroDigitos);
            // Locks so that the server never answers a read between the two register updates.
            lock (Registros)
            {
                Registros[2] = (short)(b[0] << 8 | b[1]);
                Registros[3] = (short)(b[2] << 8 | b[3]);
            }
        }

        /// <summary>Waits for that write (register:text).</summary>
        public bool Escrito(string escritura, int ms = 5000)
        {
            // True once the exact text is in the queue within ms milliseconds; older entries count
            // too, since nothing is removed.
            return Programa.Esperar(() => Escrituras.Contains(escritura), ms);
        }

        public void Dispose()
        {
            // Stopping the listener makes a pending AcceptTcpClient throw, which ends Servir; a
            // connection already accepted is served until its peer closes it.
            Escucha.Stop();
        }
    }

    /// <summary>
    /// IClassFixture shares one instance across every test in TronicTests: one service, one fake
    /// PLC and one set of rows for the whole class.
    /// </summary>
    public class TronicFixture : IDisposable
    {
        public Servicio_IntegracionTronic.Servicio_IntegracionTronic Servicio;
        public AutomataModbus Automata = new AutomataModbus();
        public int IDAutomata, IDZona, IDEntrada, IDBoton;

        /// <summary>
        /// LINQ to SQL fills the identity column on SubmitChanges, so the returned ID is the new
        /// row's key.
        /// </summary>
        public static int Crear(REC_Recurso r)
        {
            using (BDDataContext dc = new BDDataContext())
            {
                dc.REC_Recursos.InsertOnSubmit(r);
                dc.SubmitChanges();
                return r.ID;
            }
        }

        public TronicFixture()
        {
            Assert.NotNull(Programa.Servidor); // the program starts on a new database: start it before making rows
            // The zone comes first because every resource row below refers to its ID.
            using (BDDataContext dc = new BDDataContext())
            {
                PLA_Zona zona = new PLA_Zona { Nombre = "Habitación 12", IDTipoZona = 1, IDPadre = 1 };
                dc.PLA_Zonas.InsertOnSubmit(zona);
                dc.SubmitChanges();
                IDZona = zona.ID;
            }
            // The PLC row points at the fake PLC's loopback port. The inputs and the button name
            // it as IDRecursoPadre, so they hang off this PLC.
            IDAutomata = Crear(new REC_Recurso { Nombre = "Tronic 1", IDTipoRecurso = (int)PAComun.TipoRecurso.Fijo.AUTOMATA_TRONIC, IDZona = IDZona,
                IDTipoEstadoRecurso = (int)PAComun.EstadoRecurso.DISPONIBLE,
                Configuracion = new Automata_Tronic { IP = "127.0.0.1", Puerto = Automata.Puerto }.Serializar() });
            // Position 5 is matched by the "0005" that the alarm test sets, and its NombreAMostrar
            // makes up the alarm text.
            IDEntrada = Crear(new REC_Recurso { Nombre = "Entrada 5", IDTipoRecurso = (int)PAComun.TipoRecurso.Fijo.ENTRADA_CABLEADO_GENERICO, IDZona = IDZona, IDRecursoPadre = IDAutomata,
                Configuracion = new Dispositivo_CableadoGenerico { Posicion = 5, NombreAMostrar = "Pulsador baño" }.Serializar() });
            // Position 6 is the input that the attended-button test sets with "0006".
            IDBoton = Crear(new REC_Recurso { Nombre = "Atendido", IDTipoRecurso = (int)PAComun.TipoRecurso.Fijo.BOTON_ATENDIDO, IDZona = IDZona, IDRecursoPadre = IDAutomata,
                Configuracion = new Dispositivo_Cableado { Posicion = 6 }.Serializar() });
            Crear(new REC_Recurso { Nombre = "Luz", IDTipoRecurso = (int)PAComun.TipoRecurso.Fijo.ENTRADA_CABLEADO_GENERICO, IDZona = IDZona, IDRecursoPadre = IDAutomata, NSerie = "LUZ12",
                Configuracion = new Dispositivo_Cableado { Posicion = 3 }.Serializar() });
            // Started only after all rows exist, so the service meets the PLC and its devices when
            // it starts; a PLC added later waits for the minute tick, as the Timer1m test shows.
            Servicio = Programa.Servicio<Servicio_IntegracionTronic.Servicio_IntegracionTronic>();
            Programa.Servidor.IniciarServicio(Servicio);
        }

        public void Dispose()
        {
            // Stops the service before the fake PLC's listener.
            Programa.Servidor.FinalizarServicio(Servicio);
            Automata.Dispose();
        }
    }

    /// <summary>
    /// Tests in one xUnit collection don't run in parallel with each other, so two tests never
    /// drive the shared PLC at once.
    /// </summary>
    [Collection("Tronic")]
    public class TronicTests : IClassFixture<TronicFixture>
    {
        private readonly TronicFixture _F;

        public TronicTests(TronicFixture f)
        {
            _F = f;
        }

        [Fact]
        public void Inicio_ApagaTodasLasLuces()
        {
            Assert.True(_F.Servicio.Iniciado);
            // At start the service writes "ALL0" at register 0. Escrituras is never emptied, so
            // this passes whatever test ran before it.
            Assert.True(_F.Automata.Escrito("0:ALL0"));
        }

        [Fact]
        public void EntradaActivada_CreaAlarma_EnciendeLaLuz_YAlBorrarseElAvisoLaApaga()
        {
            // The probe listens before the input is set, so an alarm raised at once is not missed.
            Sonda sonda = Sonda.Escuchar(typeof(CrearAlarma));
            _F.Automata.ActivarEntrada("0005");
            // The service answers a read of the input by writing zeros to registers 2-3.
            Assert.True(_F.Automata.Escrito("2:...."));
            CrearAlarma alarma = sonda.Esperar<CrearAlarma>(a => a.Aviso.Origen.ID == _F.IDEntrada);
            Assert.NotNull(alarma);
            Assert.Equal("Alarma de Pulsador baño en Habitación 12", alarma.Aviso.Texto);
            Assert.Equal("Hab 12.Pulsador baño", alarma.DescripcionAlarmaCorto);
            Assert.Equal(_F.IDZona, alarma.Aviso.IDZona);
            // After the alarm, the service writes "O003" at register 0.
            Assert.True(_F.Automata.Escrito("0:O003"));

            // Confirms the alarm with IDAviso 9037, then deletes the notice with that same ID. The
            // matching ID ties the deletion to this alarm, and the "K003" write follows.
            Programa.Servidor.EnviarEvento(null, new AlarmaCreada { Referencia = alarma.GUID, Resultado = true, IDAviso = 9037 });
            Programa.Servidor.EnviarEvento(null, new SAEvento_AvisoEliminado { Aviso = new SAAviso { IDAviso = 9037 } });
            Assert.True(_F.Automata.Escrito("0:K003"));
        }

        [Fact]
        public void EntradaDelModulo1_CreaLaAlarmaDeSuDispositivo()
        {
            // Input 0830 is module 1, input 6 (the attended button is input 6 of module 0).
            int id = TronicFixture.Crear(new REC_Recurso { Nombre = "Pulsador cama", IDTipoRecurso = (int)PAComun.TipoRecurso.Fijo.ENTRADA_CABLEADO_GENERICO, IDZona = _F.IDZona, IDRecursoPadre = _F.IDAutomata,
                Configuracion = new Dispositivo_CableadoGenerico { Posicion = 6, Modulo = (Dispositivo_Cableado.EnumModulo)1, NombreAMostrar = "Pulsador cama" }.Serializar() });
            Sonda sonda = Sonda.Escuchar(typeof(CrearAlarma));
            _F.Automata.ActivarEntrada("0830");
            // ?. turns a missing alarm into a null text, so a timeout fails the Equal instead of
            // throwing.
            Assert.Equal("Alarma de Pulsador cama en Habitación 12", sonda.Esperar<CrearAlarma>(a => a.Aviso.Origen.ID == id)?.Aviso.Texto);
        }

        [Fact]
        public void BotonAtendido_GeneraAtencionEnSuZona()
        {
            Sonda sonda = Sonda.Escuchar(typeof(GenerarAtencion));
            // Input 6 of module 0 is the fixture's attended button.
            _F.Automata.ActivarEntrada("0006");
            // The attention names the PLC as its terminal and the PLC's zone as its room.
            GenerarAtencion atencion = sonda.Esperar<GenerarAtencion>(a => a.Atencion.IDTerminal == _F.IDAutomata);
            Assert.NotNull(atencion);
            Assert.Equal(_F.IDZona, atencion.Atencion.IDHabitacion);
            Assert.Equal(TipoAccionActividad.CONTESTADO, atencion.Atencion.AccionActividad);
        }

        [Fact]
        public void Timer1m_ConectaLosAutomatasNuevos_YCambiaDePuerto()
        {
            // Two more fake PLCs on their own ports: one for the new row and one for the changed
            // port.
            using (AutomataModbus otro = new AutomataModbus())
            using (AutomataModbus cambiado = new AutomataModbus())
            {
                int id = TronicFixture.Crear(new REC_Recurso { Nombre = "Tronic 2", IDTipoRecurso = (int)PAComun.TipoRecurso.Fijo.AUTOMATA_TRONIC, IDZona = _F.IDZona,
                    IDTipoEstadoRecurso = (int)PAComun.EstadoRecurso.DISPONIBLE,
                    Configuracion = new Automata_Tronic { IP = "127.0.0.1", Puerto = otro.Puerto }.Serializar() });
                // The PLC row was added after the service started, so only the minute tick makes
                // the service connect to it.
                Programa.Servidor.EnviarEvento(null, new Eventos.PGEvento_Timer1m());
                Assert.True(Programa.Esperar(() => otro.Conectado));
                using (BDDataContext dc = new BDDataContext())
                {
                    REC_Recurso r = dc.REC_Recursos.Single(x => x.ID == id);
                    // Moves the row to another port; the next tick has to connect to the new
                    // listener.
                    r.Configuracion = new Automata_Tronic { IP = "127.0.0.1", Puerto = cambiado.Puerto }.Serializar();
                    dc.SubmitChanges();
                }
                Programa.Servidor.EnviarEvento(null, new Eventos.PGEvento_Timer1m());
                Assert.True(Programa.Esperar(() => cambiado.Conectado));
                using (BDDataContext dc = new BDDataContext())
                {
                    // The row is deleted and one more tick is sent before both fake PLCs are
                    // disposed, so the shared service isn't left with this PLC for later tests.
                    dc.REC_Recursos.DeleteOnSubmit(dc.REC_Recursos.Single(x => x.ID == id));
                    dc.SubmitChanges();
                }
                Programa.Servidor.EnviarEvento(null, new Eventos.PGEvento_Timer1m());
            }
        }

        [Fact]
        public void Ventana_MuestraCadaAutomataConSuEstado()
        {
            // Find searches all nested controls, and Single fails if the grid is missing or found
            // twice.
            DataGridView rejilla = (DataGridView)_F.Servicio.Ventana.Controls.Find("LVEstadoIP", true).Single();
            // Read through Programa.EnVentana because the grid belongs to the window's thread.
            // Returns the cell values of the row whose first cell is the fixture PLC's ID, or
            // null.
            Func<object[]> fila = () => Programa.EnVentana(() => rejilla.Rows.Cast<DataGridViewRow>()
                .Where(f => (int)f.Cells[0].Value == _F.IDAutomata).Select(f => f.Cells.Cast<DataGridViewCell>().Select(c => c.Value).ToArray()).FirstOrDefault());
            // The window refreshes every 5 s: a row made before the PLC's link shows it DESCONECTADO until the next tick.
            Assert.True(Programa.Esperar(() => fila()?[2] as string == "CONECTADO", 12000));
            // Column 1 holds the PLC's IP.
            Assert.Equal("127.0.0.1", fila()[1]);
        }
    }
}
