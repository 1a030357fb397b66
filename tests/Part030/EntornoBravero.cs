extern alias UCSAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using BD;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using Xunit;
using Servicio = Servicio_IntegracionBravero.Servicio_IntegracionBravero;

namespace PAServidor.Tests.Part030
{
    [CollectionDefinition("IntegracionBravero")]
    public class ColeccionBravero : ICollectionFixture<EntornoBravero> { }

    /// <summary>
    /// The service started as the program does, just behind the licence check, with a Bravero terminal (-15, serial
    /// settings not yet sent) and an NX0381 screen (-67) on 127.0.0.1; the test plays the terminals' UDP side (2000),
    /// the screen (TCP 16666), the terminal's TCP port (1001) and the log listener (27875). The readers of the libraries
    /// are there too, each on its SDK's stand-in: a Virdi (-36, access, profile with the worker), a ZKTeco (-601,
    /// access), an X-Pass (-45, attendance, pending configuration, found by the LAN search at another address) and an
    /// XPass2 (-97, attendance, pending configuration).
    /// </summary>
    public class EntornoBravero : IDisposable
    {
        public const string MAC = "0011223344AA";
        public const string TARJETA = "1A000000C1";
        public const int ID_VIRDI = 3601, ID_XPASS = 4501, ID_XPASS2 = 9701;
        public const string IP_ZK = "127.0.0.61";
        public readonly Servicio Servicio;
        public readonly int IDTerminal, IDPantalla, IDTrabajador, IDVirdi, IDZK, IDXPass, IDXPass2, IDAna;
        public readonly zkemkeeper.LectorZKTeco ZK = new zkemkeeper.LectorZKTeco(IP_ZK) { MAC = "00:17:61:AA:BB:61", NumeroSerie = "ZK61", DesfaseReloj = TimeSpan.FromHours(1) };
        public readonly BSSDKLib.BSSDK.Lector XPass = new BSSDKLib.BSSDK.Lector { ID = ID_XPASS, DireccionIP = "127.0.0.45", EnLAN = true };
        /// <summary>The UCSAPI server the service started, and the Virdi terminal that connected to it (a punch in its log,
        /// Ana enrolled on it with a print).</summary>
        public readonly UCSAPI::RentaLia.UCSAPIClass Virdi;
        public readonly UCSAPI::RentaLia.TerminalVirdi TerminalVirdi;
        public static readonly DateTime HoraFichaje = DateTime.Today.AddHours(7).AddMinutes(5);
        public readonly Suprema.SupremaAPI.Lector XPass2 = new Suprema.SupremaAPI.Lector { Id = ID_XPASS2, Hora = 1 };
        private readonly UdpClient _Udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 2000));
        private readonly UdpClient _Log = new UdpClient(new IPEndPoint(IPAddress.Loopback, 27875));
        private readonly TcpListener _Pantalla = new TcpListener(IPAddress.Loopback, 16666);
        private readonly TcpListener _Terminal = new TcpListener(IPAddress.Loopback, 1001);
        public readonly List<byte[]> Tramas = new List<byte[]>();
        public readonly StringBuilder Log = new StringBuilder();
        public readonly List<string> PeticionesPantalla = new List<string>();
        /// <summary>Punch records (30 chars from index 4 of the reply) the screen still holds.</summary>
        public readonly Queue<string> Marcas = new Queue<string>();
        /// <summary>The same for the Bravero terminal, on its TCP port.</summary>
        public readonly List<string> PeticionesTerminal = new List<string>();
        public readonly Queue<string> MarcasTerminal = new Queue<string>();

        public static int Crear<T>(T fila) where T : class
        {
            using (BDDataContext dc = new BDDataContext())
            {
                dc.GetTable<T>().InsertOnSubmit(fila);
                dc.SubmitChanges();
                return (int)((typeof(T).GetProperty("ID") ?? typeof(T).GetProperty("IDPersona"))?.GetValue(fila) ?? 0);
            }
        }

        public EntornoBravero()
        {
            Assert.NotNull(Programa.Servidor);
            IDTrabajador = Crear(new PAC_Persona { NombreCompleto = "Luis Gil" });
            Crear(new TRA_Trabajador { IDPersona = IDTrabajador, NombreCompleto = "Luis Gil" });
            Crear(new REC_Recurso { Nombre = "Tarjeta", IDTipoRecurso = -2, NSerie = TARJETA, IDPersona = IDTrabajador });
            IDTerminal = Crear(new REC_Recurso { Nombre = "Terminal", IDTipoRecurso = -15,
                Configuracion = new DispositivoBravero { DireccionIP = "127.0.0.1", DireccionMAC = "00:11:22:33:44:aa" }.Serializar() });
            IDPantalla = Crear(new REC_Recurso { Nombre = "Pantalla", IDTipoRecurso = -67,
                Configuracion = new NX0381 { DireccionIP = "127.0.0.1", Identificador = 7 }.Serializar() });
            IDVirdi = Crear(new REC_Recurso { Nombre = "Virdi", IDTipoRecurso = -36,
                Configuracion = new LectorVirdi { Identificador = ID_VIRDI, TipoLector = LectorVirdi.TipoLectorVirdi.Accesos }.Serializar() });
            IDZK = Crear(new REC_Recurso { Nombre = "ZKTeco", IDTipoRecurso = -601,
                Configuracion = new LectorZKTeco { DireccionIP = IP_ZK, TipoLector = LectorZKTeco.TipoLectorZKTeco.Accesos }.Serializar() });
            IDXPass = Crear(new REC_Recurso { Nombre = "X-Pass", IDTipoRecurso = -45, Configuracion = new TarjeteroXPass { Identificador = ID_XPASS,
                DireccionIP = "127.0.0.1", MascaraRed = "255.0.0.0", Gateway = "127.0.0.254", PuertoTCP = 1470, PendienteConfigurar = true, NumeroPulsos = 2, DuracionPulsoON = 3 }.Serializar() });
            IDXPass2 = Crear(new REC_Recurso { Nombre = "XPass2", IDTipoRecurso = -97, Configuracion = new RFIDXpass2 { Identificador = ID_XPASS2,
                DireccionIP = "127.0.0.1", MascaraRed = "255.0.0.0", Gateway = "127.0.0.254", Puerto = 51211, PendienteConfigurar = true }.Serializar() });
            // The access profile of the Virdi and ZKTeco readers: the worker (card, and a print on the ZKTeco) and Ana,
            // whose prints the ZKTeco reader is to enrol (deferred enrolment).
            IDAna = Crear(new PAC_Persona { NombreCompleto = "Ana Ruiz" });
            int perfil = Crear(new ACC_Perfil { Nombre = "Lectores" });
            foreach (int recurso in new[] { IDVirdi, IDZK, IDTerminal })
                Crear(new ACC_Perfil_Recurso { IDPerfil = perfil, IDRecurso = recurso });
            foreach (int persona in new[] { IDTrabajador, IDAna })
                Crear(new ACC_Persona { IDPersona = persona, IDPerfil = perfil, Vigente = 1 });
            Crear(new VIR_Persona { IDPersona = IDTrabajador, FichajeConTarjeta = true });
            Crear(new KIM_Persona { IDPersona = IDTrabajador });
            Crear(new ZK_Persona { IDPersona = IDTrabajador, FichajeConTarjeta = true, FichajeConHuella = true, EstiloVerificacion = 0x80 });
            Crear(new ZK_Huella { IDPersona = IDTrabajador, FingerID = 6, Plantilla = "PLANTILLA-BD" });
            Crear(new VIR_Persona { IDPersona = IDAna, FichajeConHuella = true, AltaDiferida = true });
            Crear(new ZK_Persona { IDPersona = IDAna, AltaDiferida = true, FichajeConHuella = true, EstiloVerificacion = 0x81 });
            ZK.Usuarios[IDAna.ToString()] = new zkemkeeper.LectorZKTeco.Usuario { EnrollNumber = IDAna.ToString(), Nombre = "Ana Ruiz", EstiloVerificacion = 0x81 };
            ZK.Usuarios[IDAna.ToString()].Plantillas[2] = "PLANTILLA-LECTOR";
            ZK.Registros.Add(new zkemkeeper.LectorZKTeco.Registro { EnrollNumber = IDTrabajador.ToString(), Fecha = HoraFichaje, ModoVerificacion = 4 });
            lock (BSSDKLib.BSSDK.Lectores) BSSDKLib.BSSDK.Lectores.Add(XPass);
            lock (Suprema.SupremaAPI.Lectores) Suprema.SupremaAPI.Lectores.Add(XPass2);
            new Thread(() => Recibir(_Udp, t => { lock (Tramas) Tramas.Add(t); })) { IsBackground = true }.Start();
            new Thread(() => Recibir(_Log, t => { lock (Log) Log.AppendLine(Encoding.ASCII.GetString(t)); })) { IsBackground = true }.Start();
            _Pantalla.Start();
            _Terminal.Start();
            new Thread(() => Atender(_Pantalla, Marcas, PeticionesPantalla)) { IsBackground = true }.Start();
            new Thread(() => Atender(_Terminal, MarcasTerminal, PeticionesTerminal)) { IsBackground = true }.Start();

            Servicio = Programa.Servicio<Servicio>();
            Assert.False(Servicio.Iniciado);
            Servicio.Configuracion = new Configuracion_Servicio_Integracion_BRAVERO { DireccionBroadcast = "127.0.0.1", NumSegundosComprobarDispositivos = 60 };
            Programa.Servidor.IniciarServicio(Servicio);
            Virdi = Campo<LectorHuellaVirdiLib.VServidor>("_vServidor").Virdi;
            TerminalVirdi = Virdi.ConectarTerminal(ID_VIRDI, "127.0.0.36");
            TerminalVirdi.Registros.Add(new UCSAPI::RentaLia.RegistroAccesoVirdi { UserID = IDTrabajador, Fecha = HoraFichaje, AuthType = 3 });
            TerminalVirdi.Usuarios[IDAna] = new UCSAPI::RentaLia.UsuarioVirdi { UserID = IDAna, IsFinger = 1 };
            TerminalVirdi.Usuarios[IDAna].Huellas[1] = new List<byte[]> { new byte[] { 5, 6 }, new byte[] { 7, 8 } };
        }

        private static void Recibir(UdpClient udp, Action<byte[]> guardar)
        {
            try
            {
                IPEndPoint origen = null;
                while (true)
                    guardar(udp.Receive(ref origen));
            }
            catch (Exception) { }
        }

        /// <summary>Plays the screen or the terminal, one thread a connection: each request nxy… is answered (n+1)xy
        /// with "11" (done), the lists of incidences, permissions and exceptions as empty ("6x800", "67900"), and a
        /// punch request with the next record of the queue (zeros: none left); a delete takes it off.</summary>
        private static void Atender(TcpListener escucha, Queue<string> marcas, List<string> peticiones)
        {
            try
            {
                while (true)
                {
                    TcpClient cliente = escucha.AcceptTcpClient();
                    new Thread(() => Servir(cliente, marcas, peticiones)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }
        }

        private static void Servir(TcpClient cliente, Queue<string> marcas, List<string> peticiones)
        {
            try
            {
                using (NetworkStream red = cliente.GetStream())
                {
                    List<byte> pendiente = new List<byte>();
                    byte[] buffer = new byte[1024];
                    int n;
                    while ((n = red.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        pendiente.AddRange(buffer.Take(n));
                        int fin;
                        while ((fin = pendiente.IndexOf(3)) >= 0)
                        {
                            string peticion = Encoding.ASCII.GetString(pendiente.Take(fin).SkipWhile(b => b != 2).Skip(1).ToArray());
                            pendiente.RemoveRange(0, fin + 1);
                            lock (peticiones) peticiones.Add(peticion);
                            string codigo = (char)(peticion[0] + 1) + peticion.Substring(1, 2), respuesta = codigo + "11";
                            lock (marcas)
                            {
                                if (codigo == "648" || codigo == "668" || codigo == "679")
                                    respuesta = codigo + "00";
                                else if (codigo == "687")
                                    respuesta = "687" + (marcas.Count > 0 ? marcas.Peek() : new string('0', 30));
                                else if (codigo == "682" && marcas.Count > 0)
                                    marcas.Dequeue();
                            }
                            byte[] datos = Encoding.ASCII.GetBytes("\u0002" + respuesta + "\u0003");
                            red.Write(datos, 0, datos.Length);
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        private bool _ConfiguracionCOM;

        /// <summary>The terminal's replies to the network setup, once: its IP differs (a new one is sent), then the
        /// code after which it is reset.</summary>
        public void ConfigurarCOM()
        {
            lock (Tramas)
            {
                if (_ConfiguracionCOM)
                    return;
                _ConfiguracionCOM = true;
            }
            Responder(2, "10.0.0.5");
            HayTrama(t => t[0] == 3);
            Responder(4, "127.0.0.1", "512D");
        }

        /// <summary>A 100-byte reply of the terminal on the UDP discovery port: command, IP at 86, MAC at 90, code at 66.</summary>
        public void Responder(byte comando, string ip, string codigo = null)
        {
            byte[] trama = new byte[100];
            trama[0] = comando;
            if (codigo != null)
                Encoding.ASCII.GetBytes(codigo).CopyTo(trama, 66);
            IPAddress.Parse(ip).GetAddressBytes().CopyTo(trama, 86);
            for (int i = 0; i < 6; i++)
                trama[90 + i] = Convert.ToByte(MAC.Substring(i * 2, 2), 16);
            using (UdpClient udp = new UdpClient())
                udp.Send(trama, trama.Length, new IPEndPoint(IPAddress.Loopback, 2001));
        }

        public bool HayTrama(Func<byte[], bool> condicion, int ms = 10000)
        {
            return Programa.Esperar(() => { lock (Tramas) return Tramas.Any(condicion); }, ms);
        }

        /// <summary>A private field of the service (the servers of the libraries).</summary>
        public T Campo<T>(string nombre) => (T)typeof(Servicio).GetField(nombre, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Servicio);

        /// <summary>Waits for a condition on what the service's thread is changing: a read that meets a change is tried again.</summary>
        public static bool Esperar(Func<bool> condicion, int ms = 60000)
        {
            return Programa.Esperar(() => { try { return condicion(); } catch (InvalidOperationException) { return false; } catch (ArgumentException) { return false; } }, ms);
        }

        public static T Leer<T>(Func<BDDataContext, T> f)
        {
            using (BDDataContext dc = new BDDataContext())
                return f(dc);
        }

        /// <summary>A device row of the window: its cells as text.</summary>
        public string[] FilaDispositivo(int id)
        {
            System.Windows.Forms.DataGridView lista = ((Servicio_IntegracionBravero.FServicioBravero)Servicio.Ventana).listaDispositivos;
            return Programa.EnVentana(() => lista.Rows.Cast<System.Windows.Forms.DataGridViewRow>()
                .Select(f => f.Cells.Cast<System.Windows.Forms.DataGridViewCell>().Select(c => c.Value?.ToString()).ToArray())
                .FirstOrDefault(c => c[0] == id.ToString()));
        }

        public void Dispose()
        {
            Programa.Servidor.FinalizarServicio(Servicio);
            _Udp.Close();
            _Log.Close();
            _Pantalla.Stop();
            _Terminal.Stop();
            ZK.Retirar();
            lock (BSSDKLib.BSSDK.Lectores) BSSDKLib.BSSDK.Lectores.Remove(XPass);
            lock (Suprema.SupremaAPI.Lectores) Suprema.SupremaAPI.Lectores.Remove(XPass2);
        }
    }
}
