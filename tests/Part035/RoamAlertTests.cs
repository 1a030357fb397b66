using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using BD;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;
using PAComun;
using PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert;
using PAComun.ConfiguracionRecursosXML;
using PAComun.ServicioIntegracionAntenasFEIG;
using PAComun.Zonas;
using PGNucleo;
using Xunit;
using Servicio = Servicio_IntegracionRoamAlert.Servicio_IntegracionRoamAlert;

namespace PAServidor.Tests.Part035
{
    /// <summary>
    /// An RS-485 bus of RoamAlert antennas played on a pseudo-terminal (its slave end is COMROAMALERT1 of the working
    /// directory, named in PuertosCOM: the window updates antennas only on a bus named "COM…"; stubs/SerieShim lets Mono open it): a receiver 600001 in the zone "Salón" and a
    /// door controller 100001 in "Salida", both on the plan "Planta 0". Each answers the frames addressed to it (test,
    /// polls) and reports the tags that a test puts in its queue. A tag A12345 of a person whose profile forbids
    /// "Salida", and A50005 of one who may be out of "Salón" one second. The service runs from just behind the licence check for the collection.
    /// </summary>
    public sealed class BusRoamAlertSimulado : IDisposable
    {
        [DllImport("libc")] private static extern int openpty(out int maestro, out int esclavo, IntPtr nombre, IntPtr termios, IntPtr ventana);
        [DllImport("libc")] private static extern IntPtr ttyname(int fd);
        [DllImport("libc")] private static extern IntPtr write(int fd, byte[] b, IntPtr n);
        [DllImport("libc")] private static extern IntPtr read(int fd, byte[] b, IntPtr n);
        [DllImport("libc")] private static extern int close(int fd);
        [DllImport("libc")] private static extern int symlink(string destino, string enlace);

        public const uint Receiver = 0x600001, DoorController = 0x100001;
        private readonly int _Maestro, _Esclavo;
        public readonly string Puerto = Path.Combine(Environment.CurrentDirectory, "COMROAMALERT1");
        public readonly Servicio Servicio = Programa.Servicio<Servicio>();
        public readonly int Planta, Salon, Salida, Persona, Ausente, IDReceiver, IDDoorController;
        /// <summary>Frames the service sent (unescaped, without checksum).</summary>
        public readonly ConcurrentQueue<byte[]> Recibidas = new ConcurrentQueue<byte[]>();
        /// <summary>Four-byte tag reports that each antenna gives in its next poll answer.</summary>
        public readonly ConcurrentDictionary<uint, ConcurrentQueue<byte[]>> Informes = new ConcurrentDictionary<uint, ConcurrentQueue<byte[]>>();
        private readonly ConcurrentDictionary<byte, uint> _Direcciones = new ConcurrentDictionary<byte, uint>();
        private volatile bool _Salir;
        private byte _UltimoIdFW;

        public BusRoamAlertSimulado()
        {
            Assert.Equal(0, openpty(out _Maestro, out _Esclavo, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero));
            File.Delete(Puerto);
            Assert.Equal(0, symlink(Marshal.PtrToStringAnsi(ttyname(_Esclavo)), Puerto));
            new Thread(Escuchar) { IsBackground = true }.Start();
            using (BDDataContext dc = new BDDataContext())
            {
                Planta = Zona(dc, "Planta 0", 1, new PLAConfiguracionZona { TienePlano = true });
                Salon = Zona(dc, "Salón", Planta, new PLAConfiguracionZona { Area = new Rectangle(0, 0, 200, 200) });
                Salida = Zona(dc, "Salida", Planta, new PLAConfiguracionZona { Area = new Rectangle(400, 0, 200, 200) });
                dc.ExecuteCommand("INSERT INTO PLA_PosicionZonaEnPlanos (ID, IDPlano, X, Y, Width, Height) VALUES ({0}, {1}, 0, 0, 200, 200), ({2}, {1}, 400, 0, 200, 200)", Salon, Planta, Salida);
                IDReceiver = Recurso(dc, -83, Salon, null, new NX0950 { Codigo = "600001", FiltroRSSI = 7 });
                IDDoorController = Recurso(dc, -104, Salida, null, new DispositivoRoamAlert { Codigo = "100001" });
                Recurso(dc, (int)PAComun.eTipoRecurso.WTR_RoamAlert, Salida, null, new WTRRoamAlert { Codigo = "800001", Direccion = 5 }); // an exit, heard through the receiver
                PAC_Persona persona = new PAC_Persona { Nombre = "Ana", NombreCompleto = "Ana Pérez" };
                dc.PAC_Personas.InsertOnSubmit(persona);
                dc.SubmitChanges();
                Persona = persona.ID;
                LOC_Perfil perfil = new LOC_Perfil { Nombre = "Residentes" };
                dc.LOC_Perfils.InsertOnSubmit(perfil);
                dc.SubmitChanges();
                dc.LOC_Perfil_Personas.InsertOnSubmit(new LOC_Perfil_Persona { IDPersona = Persona, IDPerfil = perfil.ID });
                dc.LOC_Perfil_Zonas.InsertOnSubmit(new LOC_Perfil_Zona { IDPerfil = perfil.ID, IDZona = Salida, Permitida = false });
                dc.SubmitChanges();
                PAC_Persona ausente = new PAC_Persona { Nombre = "Luis", NombreCompleto = "Luis Gil" };
                LOC_Perfil unSegundo = new LOC_Perfil { Nombre = "Un segundo fuera", MaxTiempoFueraDeZonasPermitidas = 1 };
                dc.PAC_Personas.InsertOnSubmit(ausente);
                dc.LOC_Perfils.InsertOnSubmit(unSegundo);
                dc.SubmitChanges();
                Ausente = ausente.ID;
                dc.LOC_Perfil_Personas.InsertOnSubmit(new LOC_Perfil_Persona { IDPersona = Ausente, IDPerfil = unSegundo.ID });
                dc.LOC_Perfil_Zonas.InsertOnSubmit(new LOC_Perfil_Zona { IDPerfil = unSegundo.ID, IDZona = Salon, Permitida = true });
                dc.SubmitChanges();
                Recurso(dc, -85, null, Ausente, new TagRoamAlertPersonal { Codigo = "A50005" });
            }
            Tag("A12345", TagRoamAlertPersonal.TipoAccionBotonTag.Alarma);
            // Its log files go to ./LOG: the program's Log folder where names ignore case (Windows), a link to it here.
            Directory.CreateDirectory("Log");
            symlink("Log", "LOG");
            foreach (string f in Directory.GetFiles("Log", "ErroresProtocolo_*").Concat(Directory.GetFiles("Log", "LogPotencias_*")))
                File.Delete(f);
            Servicio.Configuracion = new ConfiguracionServicioRoamAlert { PuertosCOM = { Puerto }, SaveLogInFile = true };
            Programa.Servidor.IniciarServicio(Servicio);
        }

        private static int Zona(BDDataContext dc, string nombre, int padre, PLAConfiguracionZona config)
        {
            PLA_Zona zona = new PLA_Zona { Nombre = nombre, IDPadre = padre, IDTipoZona = 3, Configuracion = config.Serializar() };
            dc.PLA_Zonas.InsertOnSubmit(zona);
            dc.SubmitChanges();
            return zona.ID;
        }

        private static int Recurso(BDDataContext dc, int tipo, int? zona, int? persona, DispositivoRoamAlert config)
        {
            REC_Recurso r = new REC_Recurso { Nombre = config.Codigo, NSerie = config.Codigo, IDTipoRecurso = tipo, IDZona = zona, IDPersona = persona, IDTipoEstadoRecurso = 1, Configuracion = config.Serializar() };
            dc.REC_Recursos.InsertOnSubmit(r);
            dc.SubmitChanges();
            return r.ID;
        }

        /// <summary>A personal tag (type -85) of the person.</summary>
        public int Tag(string codigo, TagRoamAlertPersonal.TipoAccionBotonTag accion)
        {
            using (BDDataContext dc = new BDDataContext())
                return Recurso(dc, -85, null, Persona, new TagRoamAlertPersonal { Codigo = codigo, AccionBoton = accion });
        }

        public void Informar(uint antena, params byte[] informe) => Informes.GetOrAdd(antena, _ => new ConcurrentQueue<byte[]>()).Enqueue(informe);

        /// <summary>Waits until the antenna has been polled twice since it was last addressed (the answer to the first poll is dropped).</summary>
        public bool Enrolada(uint antena) => Programa.Esperar(() => Enumerable.Reverse(Recibidas.ToArray()).TakeWhile(t => !((t[1] & 0x3F) == 2 && t.Length == 6 && (uint)(t[3] << 16 | t[4] << 8 | t[5]) == antena))
            .Count(t => (t[1] & 0x3F) is 46 or 10 && t[3] != 131 && _Direcciones.TryGetValue(t[2], out uint a) && a == antena) >= 2, 20000);

        private void Escuchar()
        {
            List<byte> trama = new List<byte>();
            bool escape = false;
            byte[] b = new byte[256];
            while (!_Salir)
            {
                int n = (int)read(_Maestro, b, (IntPtr)b.Length);
                if (n <= 0)
                    return;
                for (int i = 0; i < n; i++)
                {
                    byte c = b[i];
                    if (c == 0x01) { trama.Clear(); escape = false; continue; }
                    if (c == 0x1B && !escape) { escape = true; continue; }
                    if (escape) { c = c == 0x31 ? (byte)0x01 : c; escape = false; }
                    trama.Add(c);
                    if (trama.Count == trama[0] + 1)
                    {
                        byte[] t = trama.Take(trama[0]).ToArray();
                        trama.Clear();
                        Recibidas.Enqueue(t);
                        Contestar(t);
                    }
                }
            }
        }

        private void Contestar(byte[] t)
        {
            uint serie = t.Length >= 6 ? (uint)(t[3] << 16 | t[4] << 8 | t[5]) : 0;
            switch (t[1] & 0x3F)
            {
                case 2: // address
                    if (serie == Receiver || serie == DoorController)
                        _Direcciones[t[2]] = serie;
                    break;
                case 3: // test: address and firmware 3.3
                    byte dir = _Direcciones.FirstOrDefault(d => d.Value == serie).Key;
                    if (serie == Receiver || serie == DoorController)
                        Enviar(4, 4, dir, 0x33);
                    break;
                case 46: // receiver poll: its tags (type 28, then each antenna's power as 52 n 0 power) after the antenna list
                    if (_Direcciones.TryGetValue(t[2], out uint r) && Informes.TryGetValue(r, out var cola) && cola.TryDequeue(out byte[] informe))
                        Enviar(new byte[] { 0, 47, t[2], 0x80 | 0x40 | 0x02, 0x80, 0x01, 0x60, 0x00, 0x01, 0 }.Concat(informe).ToArray());
                    else
                        Enviar(5, 47, t[2], 0x80, 0x80);
                    break;
                case 31 when serie == Receiver: // NX0950 configuration (filter at byte 9): acknowledged
                    Enviar(4, 0x0F, 0, 0);
                    break;
                case 31 when t.Length == 7: // NX0950 configuration read: firmware 3.3
                    Enviar(8, 15, t[2], 0, 0, 0, 3, 3);
                    break;
                case 28 when t.Length == 6: // NX0950 bus voltage
                    Enviar(7, 12, t[2], 0, 0, 0, 200);
                    break;
                case 33 when serie == Receiver: // NX0950 firmware start (byte 6: the last message id): acknowledged with the serial
                    _UltimoIdFW = t[6];
                    Enviar(7, 0x22, 0, t[3], t[4], t[5], 0);
                    break;
                case 35 when serie == Receiver: // a 1K sector's CRC, then its eight 128-byte blocks: each acknowledged by its id;
                case 36 when serie == Receiver: // after the last block the result (0x25, 0 = flashed)
                    Enviar(7, 0x22, 0, t[3], t[4], t[5], t[6]);
                    if (t[1] == 36 && t[6] == _UltimoIdFW)
                        Enviar(7, 0x25, 0, t[3], t[4], t[5], 0);
                    break;
                case 10 when t[3] == 129: // door controller poll: its tags (class, code)
                    if (_Direcciones.TryGetValue(t[2], out uint d) && Informes.TryGetValue(d, out var cola2) && cola2.TryDequeue(out byte[] tag))
                        Enviar(new byte[] { 0, 11, t[2], 0, 0, 0, 0x02, 1 }.Concat(tag).ToArray());
                    else
                        Enviar(7, 11, t[2], 0, 0, 0, 0);
                    break;
            }
        }

        private void Enviar(params byte[] mensaje)
        {
            mensaje[0] = (byte)mensaje.Length;
            byte[] trama = Servicio_IntegracionRoamAlert.Comunicacion.PrepararMensaje(mensaje);
            write(_Maestro, trama, (IntPtr)trama.Length);
        }

        public void Dispose()
        {
            Programa.Servidor.FinalizarServicio(Servicio);
            // A port finalized when the test host unloads would log through the window, whose thread is gone by then.
            typeof(Servicio).Assembly.GetType("Servicio_IntegracionRoamAlert.ActualizacionFW").GetProperty("Interface").SetValue(null, null);
            _Salir = true;
            File.Delete(Puerto);
            close(_Esclavo);
            close(_Maestro);
        }
    }

    [CollectionDefinition("IntegracionRoamAlert")]
    public class Coleccion : ICollectionFixture<BusRoamAlertSimulado> { }

    [Collection("IntegracionRoamAlert")]
    public class RoamAlertTests
    {
        private readonly BusRoamAlertSimulado _Bus;

        public RoamAlertTests(BusRoamAlertSimulado bus)
        {
            _Bus = bus;
        }

        private static T Leer<T>(Func<BDDataContext, T> f)
        {
            using (BDDataContext dc = new BDDataContext())
                return f(dc);
        }

        private string[] Celdas(string rejilla, string columna) => Programa.EnVentana(() =>
            ((DataGridView)_Bus.Servicio.Ventana.Controls.Find(rejilla, true).Single()).Rows.Cast<DataGridViewRow>().Select(f => f.Cells[columna].Value?.ToString()).ToArray());

        // The start writes the port names to ListaPuertos, loads the OPERATIVO receivers and logs it.
        [Fact]
        public void Inicio_GuardaPuertosYCargaReceivers()
        {
            var guardada = (ConfiguracionServicioRoamAlert)Leer(dc => PGConfiguracion.LeerDeBD(typeof(ConfiguracionServicioRoamAlert), PGConfiguracion.TipoConfiguracion.Servicio, 11));
            Assert.Equal(SerialPort.GetPortNames().Distinct(), guardada.ListaPuertos);
            Assert.Equal(new[] { _Bus.Puerto }, guardada.PuertosCOM);
            Assert.Contains("Leída configuración de receivers", Celdas("_DGVLog", "C_Mensaje"));
        }

        // With SaveLogInFile each log message also goes, dated, to ./LOG/ErroresProtocolo_<time>.txt.
        [Fact]
        public void Log_MensajesEnFicheroErroresProtocolo()
        {
            string[] lineas = Directory.GetFiles("LOG", "ErroresProtocolo_*.txt").SelectMany(File.ReadAllLines).ToArray();
            Assert.Contains(lineas, l => System.Text.RegularExpressions.Regex.IsMatch(l, @"^\d\d/\d\d/\d{4} \d\d:\d\d:\d\d:\d{3} - Leída configuración de receivers"));
        }

        // Each antenna gets an address, answers the test and is polled; the grid shows its bus and firmware.
        [Fact]
        public void Bus_DireccionTestYEncuesta()
        {
            Assert.True(_Bus.Enrolada(BusRoamAlertSimulado.Receiver));
            Assert.True(Programa.Esperar(() => _Bus.Recibidas.Any(t => t[1] % 64 == 46)));
            Assert.True(Programa.Esperar(() => Celdas("_DGReceivers", "_CVersion").Contains("3.3") && Celdas("_DGReceivers", "_CBus").Contains(_Bus.Puerto)));
        }

        // A door controller reports a tag in a zone its profile forbids: RFID_ZonaNoPermitida and the relay fires.
        [Fact]
        public void TagEnCampo_ZonaProhibidaAlarmaYRele()
        {
            Assert.True(_Bus.Enrolada(BusRoamAlertSimulado.DoorController));
            Sonda sonda = Sonda.Escuchar(typeof(CrearAlarma));
            _Bus.Informar(BusRoamAlertSimulado.DoorController, 0x06, 0xA1, 0x23, 0x45);
            CrearAlarma alarma = sonda.Esperar<CrearAlarma>(a => a.TipoAlarma == (int)SBA_TipoAlarma.EnumTipoSistema.RFID_ZonaNoPermitida, 15000);
            Assert.Equal(_Bus.Salida, alarma?.Aviso.IDZona);
            Assert.True(Programa.Esperar(() => _Bus.Recibidas.Any(t => t.Length == 13 && t[1] % 64 == 10 && t[3] == 131)));
        }

        // A pressed button raises PulsadorEmergencia, or asks part 031 to show the person (MostrarPersona).
        [Fact]
        public void Boton_AlarmaOMostrarPersona()
        {
            _Bus.Tag("A00001", TagRoamAlertPersonal.TipoAccionBotonTag.MostrarPersona);
            Assert.True(_Bus.Enrolada(BusRoamAlertSimulado.Receiver));
            Sonda sonda = Sonda.Escuchar(typeof(CrearAlarma), typeof(EventoTagPulsado));
            _Bus.Informar(BusRoamAlertSimulado.Receiver, 28, 0xA0, 0x00, 0x01, 52, 0, 0, 100);
            Assert.NotNull(sonda.Esperar<EventoTagPulsado>(e => e.Tag == 0xA00001, 15000));
            Assert.Null(sonda.Esperar<CrearAlarma>(a => a.TipoAlarma == (int)SBA_TipoAlarma.EnumTipoSistema.PulsadorEmergencia, 1000));

            _Bus.Informar(BusRoamAlertSimulado.Receiver, 28, 0xA1, 0x23, 0x45, 52, 0, 0, 100);
            Assert.NotNull(sonda.Esperar<CrearAlarma>(a => a.TipoAlarma == (int)SBA_TipoAlarma.EnumTipoSistema.PulsadorEmergencia, 15000));

            // Pressed again within TIEMPO_ENTRE_ALARMAS: no second alarm.
            _Bus.Informar(BusRoamAlertSimulado.Receiver, 28, 0xA1, 0x23, 0x45, 52, 0, 0, 100);
            Assert.True(Programa.Esperar(() => _Bus.Informes[BusRoamAlertSimulado.Receiver].IsEmpty));
            Assert.Null(sonda.Esperar<CrearAlarma>(a => a.TipoAlarma == (int)SBA_TipoAlarma.EnumTipoSistema.PulsadorEmergencia, 2000));
        }

        // With triangulation on a press, the button alarm waits for the tag's next fix; a fix that has too few antennas
        // on the floor (fewer than three, PosicionarMenos3 off) still raises it.
        [Fact]
        public void Boton_TriangulacionAlPulsar_PocasAntenasLanzaLaAlarma()
        {
            ConfiguracionServicioRoamAlert config = (ConfiguracionServicioRoamAlert)_Bus.Servicio.Configuracion;
            _Bus.Tag("A30088", TagRoamAlertPersonal.TipoAccionBotonTag.Alarma);
            Assert.True(_Bus.Enrolada(BusRoamAlertSimulado.Receiver));
            config.TriangulacionAlPulsar = true;
            config.PosicionarMenos3 = false;
            try
            {
                Sonda sonda = Sonda.Escuchar(typeof(CrearAlarma));
                _Bus.Informar(BusRoamAlertSimulado.Receiver, 28, 0xA3, 0x00, 0x88, 52, 0, 0, 100);
                Assert.NotNull(sonda.Esperar<CrearAlarma>(a => a.TipoAlarma == (int)SBA_TipoAlarma.EnumTipoSistema.PulsadorEmergencia, 15000));
            }
            finally
            {
                config.TriangulacionAlPulsar = false;
                config.PosicionarMenos3 = true;
            }
        }

        // With triangulation on a press, a press that reaches the service from elsewhere for a tag it holds no position
        // of is kept too: the tag's next fix raises the button alarm.
        [Fact]
        public void Boton_TriangulacionAlPulsar_TagSinPosicionLanzaLaAlarma()
        {
            ConfiguracionServicioRoamAlert config = (ConfiguracionServicioRoamAlert)_Bus.Servicio.Configuracion;
            _Bus.Tag("A30099", TagRoamAlertPersonal.TipoAccionBotonTag.Alarma);
            Assert.True(_Bus.Enrolada(BusRoamAlertSimulado.Receiver));
            config.TriangulacionAlPulsar = true;
            try
            {
                Sonda sonda = Sonda.Escuchar(typeof(CrearAlarma));
                Programa.Servidor.EnviarEvento(null, new EventoTagPulsado { Tag = 0xA30099 });
                // the press is handled on the service's own threads: the fix is sent once its alarm waits for it
                var posiciones = (System.Collections.IDictionary)_Bus.Servicio.GetType().GetField("_PosicionesTag", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(_Bus.Servicio);
                Assert.True(Programa.Esperar(() => { lock (posiciones) return posiciones.Contains(0xA30099u) && (bool)posiciones[0xA30099u].GetType().GetProperty("AlarmaDiferida").GetValue(posiciones[0xA30099u]); }));
                _Bus.Informar(BusRoamAlertSimulado.Receiver, 28, 0xA3 | 0x08, 0x00, 0x99, 52, 0, 0, 100);
                Assert.NotNull(sonda.Esperar<CrearAlarma>(a => a.TipoAlarma == (int)SBA_TipoAlarma.EnumTipoSistema.PulsadorEmergencia, 15000));
            }
            finally
            {
                config.TriangulacionAlPulsar = false;
            }
        }

        // The powers a receiver heard place the tag (the one-second timer): a LOC_Localizacion in its zone.
        [Fact]
        public void Triangulacion_EscribeLocalizacion()
        {
            int tag = _Bus.Tag("A30003", TagRoamAlertPersonal.TipoAccionBotonTag.Alarma);
            Assert.True(_Bus.Enrolada(BusRoamAlertSimulado.Receiver));
            _Bus.Informar(BusRoamAlertSimulado.Receiver, 28, 0xA3 | 0x08, 0x00, 0x03, 52, 0, 0, 90);
            Assert.True(Programa.Esperar(() => Leer(dc => dc.LOC_Localizacions.Any(l => l.IDRecursoTag == tag && l.IDZona == _Bus.Salon && l.X == 100 && l.Y == 100)), 15000));
        }

        // The ten-second timer raises the absence alarm of a tag away from its allowed zones too long.
        [Fact]
        public void Timer_AlarmaAusenciaDeZonas()
        {
            Sonda sonda = Sonda.Escuchar(typeof(CrearAlarma));
            Programa.Servidor.EnviarEvento(null, new NotificarPosicionRecurso
            {
                IDRecurso = 0xA50005,
                Potencias = { new NotificarPosicionRecurso.PotenciaRecibida { IDPlanta = _Bus.Planta, PosicionAntena = new Point(500, 100), DistanciaEnMetros = 3 } }
            });
            CrearAlarma alarma = sonda.Esperar<CrearAlarma>(a => a.DescripcionAlarmaCorto == "Ausencia de zonas", 15000);
            Assert.Equal((_Bus.Ausente, (int?)_Bus.Salida, (int)SBA_TipoAlarma.EnumTipoSistema.RFID_ZonaNoPermitida), (alarma?.Aviso.Referencia.ID, alarma.Aviso.IDZona, alarma.TipoAlarma));
        }

        // A tag last heard by the exit's WTR (two halves at bus position 5, relayed by the receiver) and then
        // unseen for 30 s is outside the centre: FueraCenter, not sooner.
        [Fact]
        public void Timer_AlarmaFueraDelCentro()
        {
            _Bus.Tag("A10006", TagRoamAlertPersonal.TipoAccionBotonTag.Alarma);
            Assert.True(_Bus.Enrolada(BusRoamAlertSimulado.Receiver));
            Sonda sonda = Sonda.Escuchar(typeof(CrearAlarma));
            _Bus.Informar(BusRoamAlertSimulado.Receiver, 28, 0x70, 0x2A, 0x20, 28, 0x78, 0x28, 0x06);
            Assert.True(Programa.Esperar(() => _Bus.Informes[BusRoamAlertSimulado.Receiver].IsEmpty));
            var reloj = System.Diagnostics.Stopwatch.StartNew();
            CrearAlarma alarma = sonda.Esperar<CrearAlarma>(a => a.TipoAlarma == (int)SBA_TipoAlarma.EnumTipoSistema.FueraCenter, 50000);
            Assert.Equal(_Bus.Persona, alarma?.Aviso.Referencia.ID);
            Assert.InRange(reloj.Elapsed.TotalSeconds, 29, 50);
        }

        private static bool LocalizacionActiva() => (bool)typeof(Servicio).Assembly.GetType("Servicio_IntegracionRoamAlert.ActualizacionFW").GetProperty("LocalizacionActiva").GetValue(null);

        // "stop localisation" asks first; answered yes, the buses stop being polled until it is started again.
        [Fact]
        public void Ventana_DetenerLocalizacionPreguntaYParaLosBuses()
        {
            Assert.True(_Bus.Enrolada(BusRoamAlertSimulado.Receiver));
            Programa.EnVentana(() => _Bus.Servicio.Ventana.BeginInvoke(new Action(() => typeof(Servicio_IntegracionRoamAlert.FServicioRoamAlert)
                .GetMethod("ItemDetenerLocalizacion", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(_Bus.Servicio.Ventana, new object[] { null, EventArgs.Empty }))));
            Form pregunta = null;
            Assert.True(Programa.Esperar(() => (pregunta = Programa.EnVentana(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal))) != null));
            Programa.EnVentana(() => pregunta.DialogResult = DialogResult.Yes);
            Assert.True(Programa.Esperar(() => !LocalizacionActiva()));
            Assert.Contains("Deteniendo el sistema de localización para realizar configuraciones de antenas", Celdas("_DGVLog", "C_Mensaje"));
            Thread.Sleep(1000);
            int tramas = _Bus.Recibidas.Count;
            Thread.Sleep(2000);
            Assert.Equal(tramas, _Bus.Recibidas.Count);
            // Stopped, the receiver's NX0950 configuration goes to it over the bus ("update configuration").
            Programa.EnVentana(() =>
            {
                var f = typeof(Servicio_IntegracionRoamAlert.FServicioRoamAlert);
                object menu = f.GetField("_Menu", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(_Bus.Servicio.Ventana);
                menu.GetType().GetProperty("Tag").SetValue(menu, BusRoamAlertSimulado.Receiver);
                return f.GetMethod("ItemActualizarConfiguracion", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(_Bus.Servicio.Ventana, new object[] { null, EventArgs.Empty });
            });
            Assert.True(Programa.Esperar(() => _Bus.Recibidas.Any(t => t[1] == 31 && t.Length == 13 && t[9] == 7)));
            Assert.True(Programa.Esperar(() => !(bool)typeof(Servicio).Assembly.GetType("Servicio_IntegracionRoamAlert.ActualizacionFW").GetProperty("ActualizacionEnCurso").GetValue(null)));
            Programa.Servidor.EnviarEvento(null, new Servicio_IntegracionRoamAlert.Eventos.EventoReiniciarSistemaLocalizacion());
            Assert.True(Programa.Esperar(LocalizacionActiva));
        }

        /// <summary>Runs a menu item (or another handler) of the window later, so a question it asks can be answered; the item acts on the code in the menu's Tag.</summary>
        private void Menu(string item, uint? codigo = null, params object[] args) => Programa.EnVentana(() => _Bus.Servicio.Ventana.BeginInvoke(new Action(() =>
        {
            var f = typeof(Servicio_IntegracionRoamAlert.FServicioRoamAlert);
            var p = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            object menu = f.GetField("_Menu", p).GetValue(_Bus.Servicio.Ventana);
            if (codigo != null)
                menu.GetType().GetProperty("Tag").SetValue(menu, codigo.Value);
            f.GetMethod(item, p).Invoke(_Bus.Servicio.Ventana, args.Length > 0 ? args : new object[] { null, EventArgs.Empty });
        })));

        private static void Responder(DialogResult respuesta)
        {
            Form pregunta = null;
            Assert.True(Programa.Esperar(() => (pregunta = Programa.EnVentana(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal))) != null, 10000));
            Programa.EnVentana(() => pregunta.DialogResult = respuesta);
        }

        private void ConfigurarReceiver(Action<NX0950> cambio)
        {
            using (BDDataContext dc = new BDDataContext())
            {
                REC_Recurso r = dc.REC_Recursos.Single(x => x.ID == _Bus.IDReceiver);
                NX0950 config = (NX0950)r.LeerConfiguracion();
                cambio(config);
                r.EscribirConfiguracion(config);
                dc.SubmitChanges();
            }
        }

        private object CeldaReceiver(string columna, bool tag = false) => Programa.EnVentana(() =>
        {
            DataGridViewCell c = ((DataGridView)_Bus.Servicio.Ventana.Controls.Find("_DGReceivers", true).Single()).Rows.Cast<DataGridViewRow>()
                .Single(f => (uint)f.Tag == BusRoamAlertSimulado.Receiver).Cells[columna];
            return tag ? c.Tag : c.Value;
        });

        // The receiver registered as an NX0950 (restarted), stopped, "update firmware" sends it its LOC_Firmwares
        // image (type 48): a start, per 1K sector its CRC and eight 128-byte blocks, each acknowledged; the antenna's
        // result ends it, and the programming viewer (FVisorSucesos) shows the steps.
        [Fact]
        public void Ventana_ActualizarFirmwareEnviaLaImagenAlNX0950()
        {
            byte[] fw = Enumerable.Range(0, 1024).Select(i => (byte)(i * 7 + 3)).ToArray();
            fw[0xC0] = fw[0xC1] = fw[0xC8] = 0; // image size: one sector
            LOC_Firmware fila = new LOC_Firmware { IDTipoDispositivo = 48, Version = "03.04", FechaFichero = DateTime.Now, Firmware = new System.Data.Linq.Binary(fw) };
            using (BDDataContext dc = new BDDataContext())
            {
                dc.LOC_Firmwares.InsertOnSubmit(fila);
                dc.SubmitChanges();
            }
            try
            {
                ConfigurarReceiver(c => c.EsNX050 = true);
                Programa.Servidor.EnviarEvento(null, new Servicio_IntegracionRoamAlert.Eventos.EventoReiniciarSistemaLocalizacion());
                Assert.True(Programa.Esperar(() => CeldaReceiver("_CTipo", true) is Servicio_IntegracionRoamAlert.BusRoamAlert.Receiver.TipoReceiver.NX0950, 10000));
                Assert.True(_Bus.Enrolada(BusRoamAlertSimulado.Receiver));
                Menu("ItemDetenerLocalizacion");
                Responder(DialogResult.Yes);
                Assert.True(Programa.Esperar(() => !LocalizacionActiva()));
                Menu("ItemActualizarFirmware", BusRoamAlertSimulado.Receiver);
                Assert.True(Programa.Esperar(() => _Bus.Recibidas.Count(t => t[1] == 36 && t.Length == 137) == 8, 15000));
                Assert.True(Programa.Esperar(() => !(bool)typeof(Servicio).Assembly.GetType("Servicio_IntegracionRoamAlert.ActualizacionFW").GetProperty("ActualizacionEnCurso").GetValue(null), 15000));
                Assert.Equal(fw, _Bus.Recibidas.Where(t => t[1] == 36 && t.Length == 137).SelectMany(t => t.Skip(9)).ToArray());
                string[] log = Celdas("_DGVLog", "C_Mensaje");
                int inicio = Array.FindLastIndex(log, m => m?.StartsWith("Iniciando programación del dispostivo NX0950 600001") == true);
                Assert.True(inicio >= 0 && log.Skip(inicio).Contains("Actualización finalizada con éxito"));
                Menu("ItemMostrarVisorProgramarFW", BusRoamAlertSimulado.Receiver);
                Form visor = null;
                Assert.True(Programa.Esperar(() => (visor = Programa.EnVentana(() => Application.OpenForms.OfType<Servicio_IntegracionRoamAlert.FVisorSucesos>().FirstOrDefault(f => f.Visible))) != null));
                Assert.Contains("Cargando fw de dispositivo", Programa.EnVentana(() => ((DataGridView)visor.Controls.Find("_DGVLog", true).Single()).Rows.Cast<DataGridViewRow>().Select(f => f.Cells["C_Mensaje"].Value?.ToString()).ToArray()));
                Programa.EnVentana(() => { visor.Close(); return 0; });
                Assert.False(Programa.EnVentana(() => visor.Visible));
            }
            finally
            {
                ConfigurarReceiver(c => c.EsNX050 = false);
                using (BDDataContext dc = new BDDataContext())
                {
                    dc.LOC_Firmwares.DeleteOnSubmit(dc.LOC_Firmwares.Single(x => x.IDTipoDispositivo == 48));
                    dc.SubmitChanges();
                }
                Programa.Servidor.EnviarEvento(null, new Servicio_IntegracionRoamAlert.Eventos.EventoReiniciarSistemaLocalizacion());
                Assert.True(Programa.Esperar(LocalizacionActiva));
                Assert.True(Programa.Esperar(() => CeldaReceiver("_CTipo", true) is Servicio_IntegracionRoamAlert.BusRoamAlert.Receiver.TipoReceiver.RECEIVER, 10000));
            }
        }

        // The receiver's "learn" button raises its maximum power with what it hears (kept in its configuration),
        // "stop" keeps it; "reset" asks, then sets it to 0 in the grid and the configuration.
        [Fact]
        public void Ventana_PotenciaMaximaAprenderYReset()
        {
            _Bus.Tag("A30009", TagRoamAlertPersonal.TipoAccionBotonTag.Alarma);
            Assert.True(_Bus.Enrolada(BusRoamAlertSimulado.Receiver));
            Func<int> guardada = () => Leer(dc => ((ReceiverRoamAlert)dc.REC_Recursos.Single(r => r.ID == _Bus.IDReceiver).LeerConfiguracion()).PotenciaMaxima);
            int fila = Programa.EnVentana(() => ((DataGridView)_Bus.Servicio.Ventana.Controls.Find("_DGReceivers", true).Single()).Rows.Cast<DataGridViewRow>().Single(f => (uint)f.Tag == BusRoamAlertSimulado.Receiver).Index);
            Action<string> pulsar = columna => Menu("_DGReceivers_CellContentClick", null, _Bus.Servicio.Ventana.Controls.Find("_DGReceivers", true).Single(),
                new DataGridViewCellEventArgs(Programa.EnVentana(() => ((DataGridView)_Bus.Servicio.Ventana.Controls.Find("_DGReceivers", true).Single()).Columns[columna].Index), fila));
            Assert.True(Programa.Esperar(() => (string)CeldaReceiver("_CAprenderPM") == "Aprender"));
            pulsar("_CAprenderPM");
            Assert.True(Programa.Esperar(() => (string)CeldaReceiver("_CAprenderPM") == "Detener"));
            _Bus.Informar(BusRoamAlertSimulado.Receiver, 28, 0xA3 | 0x08, 0x00, 0x09, 52, 0, 0, 77);
            Assert.True(Programa.Esperar(() => guardada() == 77, 15000));
            pulsar("_CAprenderPM");
            Assert.True(Programa.Esperar(() => (string)CeldaReceiver("_CAprenderPM") == "Aprender"));
            _Bus.Informar(BusRoamAlertSimulado.Receiver, 28, 0xA3 | 0x08, 0x00, 0x09, 52, 0, 0, 99);
            Assert.True(Programa.Esperar(() => _Bus.Informes[BusRoamAlertSimulado.Receiver].IsEmpty));
            Thread.Sleep(1500);
            Assert.Equal(77, guardada());
            pulsar("_CResetPM");
            Responder(DialogResult.Yes);
            Assert.True(Programa.Esperar(() => guardada() == 0 && (int)CeldaReceiver("_CPotMax") == 0));
        }

        // "save in CSV" of a tag logs the powers heard each second; "stop saving" writes ./LOG/LogPotencias_<tag>_000000.csv.
        [Fact]
        public void Ventana_PotenciasDeUnTagACSV()
        {
            _Bus.Tag("A30011", TagRoamAlertPersonal.TipoAccionBotonTag.Alarma);
            Assert.True(_Bus.Enrolada(BusRoamAlertSimulado.Receiver));
            Menu("ItemGuardar10min", 0xA30011);
            Programa.EnVentana(() => 0);
            _Bus.Informar(BusRoamAlertSimulado.Receiver, 28, 0xA3 | 0x08, 0x00, 0x11, 52, 0, 0, 66);
            Assert.True(Programa.Esperar(() => _Bus.Informes[BusRoamAlertSimulado.Receiver].IsEmpty));
            Thread.Sleep(500);
            Assert.False(File.Exists("LOG/LogPotencias_A30011_000000.csv"));
            Menu("ItemFinalizarGuardar", 0xA30011);
            // The file is written line by line: it is read once it holds the row.
            string[] lineas = new string[0];
            Assert.True(Programa.Esperar(() => File.Exists("LOG/LogPotencias_A30011_000000.csv")
                && (lineas = File.ReadAllLines("LOG/LogPotencias_A30011_000000.csv")).Length > 1, 5000));
            Assert.Equal("TAG;Fecha;600001", lineas[0]);
            Assert.Matches(@"^A30011;\d\d:\d\d:\d\d;66$", lineas[1]);
        }

        // The window's "start localisation" menu restarts the buses: the antennas are addressed again.
        [Fact]
        public void Ventana_IniciarLocalizacionReiniciaLosBuses()
        {
            Assert.True(_Bus.Enrolada(BusRoamAlertSimulado.Receiver));
            int direcciones = _Bus.Recibidas.Count(t => t[1] % 64 == 2);
            Programa.EnVentana(() => typeof(Servicio_IntegracionRoamAlert.FServicioRoamAlert).GetMethod("ItemIniciarLocalizacion", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(_Bus.Servicio.Ventana, new object[] { null, EventArgs.Empty }));
            Assert.True(Programa.Esperar(() => _Bus.Recibidas.Count(t => t[1] % 64 == 2) >= direcciones + 2, 15000));
            Assert.Contains("Reiniciando el sistema de localización", Celdas("_DGVLog", "C_Mensaje"));
        }

        // Part 055's positions of a resource are placed the same way; a UHF tag of part 024 in a forbidden zone
        // gets the person's virtual tag, a row and an alarm.
        [Fact]
        public void PosicionRecursoYTagUHF()
        {
            int tag = _Bus.Tag("A40004", TagRoamAlertPersonal.TipoAccionBotonTag.Alarma);
            Programa.Servidor.EnviarEvento(null, new NotificarPosicionRecurso
            {
                IDRecurso = 0xA40004,
                Potencias = { new NotificarPosicionRecurso.PotenciaRecibida { IDPlanta = _Bus.Planta, PosicionAntena = new Point(120, 80), DistanciaEnMetros = 3 } }
            });
            Assert.True(Programa.Esperar(() => Leer(dc => dc.LOC_Localizacions.Any(l => l.IDRecursoTag == tag && l.IDZona == _Bus.Salon && l.X == 120))));

            Sonda sonda = Sonda.Escuchar(typeof(CrearAlarma));
            Programa.Servidor.EnviarEvento(null, new TagUHFEnCampoEventArgs { Antena = _Bus.IDDoorController, Persona = _Bus.Persona, Tag = "E200001", Zona = _Bus.Salida });
            Assert.NotNull(sonda.Esperar<CrearAlarma>(a => a.TipoAlarma == (int)SBA_TipoAlarma.EnumTipoSistema.RFID_ZonaNoPermitida && a.Aviso.IDZona == _Bus.Salida, 10000));
            int virtual88 = Leer(dc => dc.REC_Recursos.Single(r => r.IDTipoRecurso == -88 && r.IDPersona == _Bus.Persona).ID);
            Assert.True(Leer(dc => dc.LOC_Localizacions.Any(l => l.IDRecursoTag == virtual88 && l.IDPersonaLocalizada == _Bus.Persona && l.IDZona == _Bus.Salida)));
        }

        // A UHF read by an antenna that is no receiver here leaves the queue: a later button still raises its alarm.
        [Fact]
        public void TagUHF_DeAntenaDesconocida_NoDetieneLosEventos()
        {
            Programa.Servidor.EnviarEvento(null, new TagUHFEnCampoEventArgs { Antena = -1, Persona = _Bus.Persona, Tag = "E200002", Zona = _Bus.Salida });
            _Bus.Tag("A30077", TagRoamAlertPersonal.TipoAccionBotonTag.Alarma);
            Assert.True(_Bus.Enrolada(BusRoamAlertSimulado.Receiver));
            Sonda sonda = Sonda.Escuchar(typeof(CrearAlarma));
            _Bus.Informar(BusRoamAlertSimulado.Receiver, 28, 0xA3, 0x00, 0x77, 52, 0, 0, 100);
            Assert.NotNull(sonda.Esperar<CrearAlarma>(a => a.TipoAlarma == (int)SBA_TipoAlarma.EnumTipoSistema.PulsadorEmergencia, 15000));
        }
    }
}
