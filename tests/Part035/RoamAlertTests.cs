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
            Servicio.Configuracion = new ConfiguracionServicioRoamAlert { PuertosCOM = { Puerto } };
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

        // Job 1: the start writes the port names to ListaPuertos, loads the OPERATIVO receivers and logs it.
        [Fact]
        public void Inicio_GuardaPuertosYCargaReceivers()
        {
            var guardada = (ConfiguracionServicioRoamAlert)Leer(dc => PGConfiguracion.LeerDeBD(typeof(ConfiguracionServicioRoamAlert), PGConfiguracion.TipoConfiguracion.Servicio, 11));
            Assert.Equal(SerialPort.GetPortNames().Distinct(), guardada.ListaPuertos);
            Assert.Equal(new[] { _Bus.Puerto }, guardada.PuertosCOM);
            Assert.Contains("Leída configuración de receivers", Celdas("_DGVLog", "C_Mensaje"));
        }

        // Job 2: each antenna gets an address, answers the test and is polled; the grid shows its bus and firmware.
        [Fact]
        public void Bus_DireccionTestYEncuesta()
        {
            Assert.True(_Bus.Enrolada(BusRoamAlertSimulado.Receiver));
            Assert.True(Programa.Esperar(() => _Bus.Recibidas.Any(t => t[1] % 64 == 46)));
            Assert.True(Programa.Esperar(() => Celdas("_DGReceivers", "_CVersion").Contains("3.3") && Celdas("_DGReceivers", "_CBus").Contains(_Bus.Puerto)));
        }

        // Job 3: a door controller reports a tag in a zone its profile forbids: RFID_ZonaNoPermitida and the relay fires.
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

        // Job 4: a pressed button raises PulsadorEmergencia, or asks part 031 to show the person (MostrarPersona).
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

        // Job 5: the powers a receiver heard place the tag (the one-second timer): a LOC_Localizacion in its zone.
        [Fact]
        public void Triangulacion_EscribeLocalizacion()
        {
            int tag = _Bus.Tag("A30003", TagRoamAlertPersonal.TipoAccionBotonTag.Alarma);
            Assert.True(_Bus.Enrolada(BusRoamAlertSimulado.Receiver));
            _Bus.Informar(BusRoamAlertSimulado.Receiver, 28, 0xA3 | 0x08, 0x00, 0x03, 52, 0, 0, 90);
            Assert.True(Programa.Esperar(() => Leer(dc => dc.LOC_Localizacions.Any(l => l.IDRecursoTag == tag && l.IDZona == _Bus.Salon && l.X == 100 && l.Y == 100)), 15000));
        }

        // Job 5: the ten-second timer raises the absence alarm of a tag away from its allowed zones too long.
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

        // Job 5: a tag last heard by the exit's WTR (two halves at bus position 5, relayed by the receiver) and then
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

        // Job 7: "stop localisation" asks first; answered yes, the buses stop being polled until it is started again.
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

        // Job 7: the window's "start localisation" menu restarts the buses: the antennas are addressed again.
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

        // Job 6: part 055's positions of a resource are placed the same way; a UHF tag of part 024 in a forbidden zone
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
    }
}
