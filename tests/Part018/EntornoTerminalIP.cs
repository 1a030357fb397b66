/*
 * Test scaffolding for the IP terminal service: a fixture that creates the terminal's own
 * database, and an environment that plays one terminal on the local machine. The environment
 * empties and seeds that database, opens the UDP socket and HTTP listener with a background thread
 * each, creates the zone and terminal rows in BD, writes the telephony row and restarts the
 * service with the given configuration. Tests then trigger jobs and read what arrived from the
 * blocking collections Tramas and Http, with request bodies in Cuerpos. Dispose deletes the
 * created resources, stops the service and closes both sockets, which ends the two threads.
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
using BD;
using NewServicioConfiguracionIPLib;
using PAComun.ConfiguracionRecursosXML;
using PAComun.NewServicioConfiguracionIP;
using PAComun.ServicioTelefonia;
using PGNucleo;
using PAServidor.Tests.Part031;
using Xunit;

namespace PAServidor.Tests.Part018
{
    /// <summary>The IP terminals' own MySQL database (nex), MariaDB on 127.0.0.1:3306. The code opens it as 'user' with one of four
    /// passwords, by file; MySql.Data follows only one change of authentication, so the account takes two at a time (Claves).</summary>
    public class BaseDatosTerminal : BaseDatosHub
    {
        /// <summary>
        /// The script given to the base class; TER_ConfiguracionDefecto is the table the error test
        /// renames away.
        /// </summary>
        private const string Esquema = @"CREATE DATABASE nex;
CREATE USER 'user'@'%' IDENTIFIED BY '<password>';
GRANT ALL ON nex.* TO 'user'@'%';
USE nex;
CREATE TABLE TER_Configuracion (IdParametro INT PRIMARY KEY, Valor VARCHAR(255), Reset INT, Cambio INT, Razon VARCHAR(100));
CREATE TABLE TER_ConfiguracionDefecto (IdParametro INT PRIMARY KEY, Valor VARCHAR(255));
CREATE TABLE TER_TarjetasAtencion (Tag VARCHAR(50) PRIMARY KEY, Tipo INT);
CREATE TABLE TER_TarjetasNombre (Tag VARCHAR(50), Nombre VARCHAR(100), PIN VARCHAR(20), Permisos INT, Tipo INT, ID INT);
CREATE TABLE TER_TarjetasNombreMenus (Tag VARCHAR(50), Nombre VARCHAR(100), PIN VARCHAR(20), Permisos INT, Tipo INT, ID INT, Info TEXT, Menus VARCHAR(255), Timeout INT);
CREATE TABLE TER_ImagenPersonal (IDPersonal INT, Img LONGBLOB, Jpeg INT);
CREATE TABLE TER_TerminalPacienteCama (IPTerminal VARCHAR(20), ID INT, Paciente VARCHAR(100), Cama VARCHAR(50), Informacion TEXT);
CREATE TABLE TER_ImagenPaciente (IDPaciente INT, Img LONGBLOB, Jpeg INT);
CREATE TABLE TER_Agenda (Nombre VARCHAR(100), Telefono VARCHAR(30), Favorito INT, MascaraTiposPer INT, IdPaciente INT, TipoContacto INT);
CREATE TABLE TER_MotivosCodificacionEx (ID INT PRIMARY KEY, IdPadre INT, Texto VARCHAR(200), Tipo INT, MascaraTiposPer INT, Prioridad INT, PermitirVacio INT, Parametros TEXT, IconoNX0389 INT);
CREATE TABLE TER_ImagenMotivos (IDMotivo INT, Img LONGBLOB, Jpeg INT);
-- The terminal's factory values: position 30 of the bus (its empty slot) in each parameter bank.
INSERT INTO TER_ConfiguracionDefecto VALUES (1330, ''), (1380, ''), (1430, ''), (1480, ''), (1530, ''), (1580, '');
CREATE TABLE TER_Imagen (IdImagen INT AUTO_INCREMENT PRIMARY KEY, Img LONGBLOB, Jpeg INT, Orden INT, Tiempo INT, Ampliar INT, ColorFg VARCHAR(10), ColorBg VARCHAR(10), Salvapantallas INT, MainPac INT);
";

        /// <summary>
        /// The connection string uses the fixed password, which Claves always keeps accepted.
        /// </summary>
        public BaseDatosTerminal() : base(Esquema, "Data Source=127.0.0.1;Initial Catalog=nex;User ID=user;Password=<password>;")
        {
        }

        /// <summary>The two passwords that account 'user' takes from now on ('&lt;password&gt;' stays one of them, for Sql).</summary>
        public void Claves(string otra) => Ejecutar(
            $"ALTER USER 'user'@'%' IDENTIFIED VIA mysql_native_password USING PASSWORD('<password>') OR mysql_native_password USING PASSWORD('{otra}');");
    }

    /// <summary>
    /// Binds the collection name used by both test classes to this fixture: xUnit makes one
    /// BaseDatosTerminal for them all and does not run their tests in parallel, which the single
    /// UDP port and HTTP prefix require.
    /// </summary>
    [CollectionDefinition("NewServicioConfiguracionIP")]
    public class ColeccionConfiguracionIP : ICollectionFixture<BaseDatosTerminal>
    {
    }

    /// <summary>
    /// An IP terminal (type -500) at 127.0.0.1 in a zone of its own: its MySQL is BaseDatosTerminal, its UDP 10378 and HTTP 80
    /// are played here. The service is restarted (it is started by the program, no licence) with the telephony row that opens
    /// its socket on 127.0.0.1, broadcasts aimed at 127.0.0.1 and no check at start or by period unless the test asks.
    /// </summary>
    public class EntornoTerminalIP : IDisposable
    {
        /// <summary>
        /// MAC goes into the terminal's BD configuration; MACTrama is the same address without
        /// colons, the 12 characters every frame carries at bytes 2 to 13.
        /// </summary>
        public const string MAC = "00:1A:2B:3C:4D:60";
        public const string MACTrama = "001A2B3C4D60";

        public BaseDatosTerminal Nex;
        public NewServicioConfiguracionIP Servicio;
        public int IDZona, IDTerminal;
        /// <summary>
        /// Bound at construction, so only one environment can hold UDP 10378 on loopback at a time;
        /// Dispose closes it.
        /// </summary>
        public UdpClient Udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 10378));
        /// <summary>
        /// Header of every valid frame received, in arrival order; Recibida consumes them.
        /// </summary>
        public BlockingCollection<string> Tramas = new BlockingCollection<string>();
        /// <summary>
        /// Path and query of each HTTP request; each body is already in Cuerpos when its path shows
        /// up here.
        /// </summary>
        public BlockingCollection<string> Http = new BlockingCollection<string>();
        /// <summary>
        /// Written by the HTTP thread, so every access locks the list.
        /// </summary>
        public List<byte[]> Cuerpos = new List<byte[]>();
        /// <summary>What the played terminal answers: model, firmware and network settings.</summary>
        public string Modelo = "NX0015", Version = "01.02", IP = "127.0.0.1", Mascara = "255.0.0.0", Gateway = "127.0.0.1";
        private readonly HttpListener _Http = new HttpListener();
        /// <summary>
        /// Volatile because Dispose sets it on the test thread while the two background loops read
        /// it.
        /// </summary>
        private volatile bool _Fin;

        public static int Crear<T>(T fila) where T : class => Part031.EntornoMatrix.Crear(fila);

        public EntornoTerminalIP(BaseDatosTerminal nex, Action<NewCfgServicioConfiguracionIP> ajustes = null)
        {
            Nex = nex;
            Assert.NotNull(Programa.Servidor);
            // Every table a job writes is emptied, so rows left by a previous test cannot satisfy
            // a later check.
            foreach (string tabla in new[] { "TER_Configuracion", "TER_TarjetasAtencion", "TER_TarjetasNombre", "TER_TarjetasNombreMenus", "TER_ImagenPersonal",
                "TER_TerminalPacienteCama", "TER_ImagenPaciente", "TER_Agenda", "TER_MotivosCodificacionEx", "TER_ImagenMotivos", "TER_Imagen" })
                Nex.Sql("DELETE FROM " + tabla);
            // Parameters 1001 to 1008 start present and empty; the UCR test expects its code in
            // one of them.
            Nex.Sql("INSERT INTO TER_Configuracion (IdParametro, Valor) VALUES (1001, ''), (1002, ''), (1003, ''), (1004, ''), (1005, ''), (1006, ''), (1007, ''), (1008, '')");
            // From here on the account accepts this second password as well as the fixed one.
            Nex.Claves("<db-password>");
            _Http.Prefixes.Add("http://127.0.0.1:80/");
            _Http.Start();
            // Background threads, so a blocked Receive or GetContext never keeps the test process
            // alive.
            new Thread(AtenderHttp) { IsBackground = true }.Start();
            new Thread(AtenderUdp) { IsBackground = true }.Start();

            IDZona = Crear(new PLA_Zona { Nombre = "Habitación 18", IDTipoZona = 1, IDPadre = 1 });
            // The BD network settings equal the played terminal's defaults, so nothing differs
            // unless a test changes IP; the alarm texts are what the configuration test expects in
            // parameters 30000 and 32000.
            IDTerminal = Crear(new REC_Recurso { Nombre = "Terminal IP 18", IDTipoRecurso = -500, IDZona = IDZona,
                Configuracion = new NewTerminalIP { DireccionMAC = MAC, DireccionIP = "127.0.0.1", MascaraIP = "255.0.0.0", Gateway = "127.0.0.1",
                    AlarmaBotonRojoTextoLargo = "Alarma de baño", AlarmaBotonRojoTextoMedio = "Baño", AlarmaBotonRojoTextoCorto = "B" }.Serializar() });
            new ConfiguracionServicioTelefonia { IPForzada = "127.0.0.1" }.EscribirEnBD(PGConfiguracion.TipoConfiguracion.Servicio, 3);

            NewCfgServicioConfiguracionIP cfg = new NewCfgServicioConfiguracionIP { DireccionBroadcast = "127.0.0.1", ComprobarNuevosTerminalesPeriodicamente = 0,
                ComprobarParametrosRedAlInicio = false, ComprobarVersionFirmwareAlInicio = false, ComprobarConfiguracionAlInicio = false, ComprobarTarjetasAlInicio = false,
                ComprobarUCRAlInicio = false, ComprobarMotivosCodificacionAlInicio = false, ComprobarClientesAlInicio = false, ComprobarAgendaAlInicio = false,
                ComprobarParametrosRedPeriodicamente = 0, ComprobarVersionFirmwarePeriodicamente = 0, ComprobarConfiguracionPeriodicamente = 0, ComprobarTarjetasPeriodicamente = 0,
                ComprobarUCRPeriodicamente = 0, ComprobarMotivosCodificacionPeriodicamente = 0, ComprobarClientesPeriodicamente = 0, ComprobarAgendaPeriodicamente = 0 };
            // Runs after the defaults, so a caller can turn any check back on or change any value.
            ajustes?.Invoke(cfg);
            Servicio = Programa.Servicio<NewServicioConfiguracionIP>();
            // The service is stopped before its configuration is replaced and started again after,
            // so the new settings are the ones it starts with.
            Programa.Servidor.FinalizarServicio(Servicio);
            Servicio.Configuracion = cfg;
            Programa.Servidor.IniciarServicio(Servicio);
        }

        /// <summary>The next frame type ("06", "03"...) that the service sent to the terminal with this header.</summary>
        public bool Recibida(string cabecera, int ms = 30000)
        {
            // A single deadline for the whole wait: each TryTake gets only the time left, never
            // below 0, and non-matching headers are dropped. Example: frames 06 then 03 with
            // Recibida("03") discard 06 and return true; a later Recibida("06") waits for a new
            // one.
            DateTime hasta = DateTime.UtcNow.AddMilliseconds(ms);
            while (Tramas.TryTake(out string trama, Math.Max(0, (int)(hasta - DateTime.UtcNow).TotalMilliseconds)))
                if (trama == cabecera)
                    return true;
            return false;
        }

        /// <summary>Waits until the terminal is in that state (by default: it left its first state, the 06 exchange, and rests).</summary>
        public void EsperarReposo(string estado = "Reposo", int ms = 40000)
        {
            // Right after the restart the window may not yet be an FServicioConfiguracionIP, which
            // the type test covers; the grid is read on the window's thread, matching column 0 to
            // the ID and column 7 to the state. Fails the test after ms.
            Assert.True(Programa.Esperar(() => Servicio.Ventana is FServicioConfiguracionIP v
                && Programa.EnVentana(() => v.Filas(0).Any(f => f[0] == IDTerminal.ToString() && f[7] == estado)), ms));
        }

        /// <summary>The service's error log lines, to tell why a test failed.</summary>
        public string Errores() => Servicio.Ventana is FServicioConfiguracionIP v
            ? string.Join("\n", Programa.EnVentana(() => v.Filas(1)).Where(f => f[1] == "Error").Select(f => f[5]).Reverse().Take(12).Reverse()) : "";

        /// <summary>
        /// Builds a 108-byte zero-filled frame: header at bytes 0 and 1, MACTrama at 2 to 13, each
        /// field in ASCII at its offset. In the 06 reply the model fills 16 to 21, the version 22
        /// to 26 and the model again 27 to 46.
        /// </summary>
        private static byte[] Trama(string cabecera, params (int, string)[] campos)
        {
            byte[] b = new byte[108];
            Encoding.ASCII.GetBytes(cabecera + MACTrama).CopyTo(b, 0);
            foreach ((int pos, string texto) in campos)
                Encoding.ASCII.GetBytes(texto).CopyTo(b, pos);
            return b;
        }

        /// <summary>Plays the terminal's UDP side: 06 version, 03 network settings, 01 new settings, 00 reset.</summary>
        private void AtenderUdp()
        {
            while (!_Fin)
            {
                IPEndPoint remoto = null;
                byte[] d;
                // Closing Udp in Dispose makes Receive throw, which ends the thread.
                try { d = Udp.Receive(ref remoto); } catch (Exception) { return; }
                // Frames of another length or for another MAC are ignored and never reach Tramas.
                if (d.Length != 108 || Encoding.ASCII.GetString(d, 2, 12) != MACTrama)
                    continue;
                string cabecera = Encoding.ASCII.GetString(d, 0, 2);
                byte[] respuesta = null;
                if (cabecera == "06")
                    respuesta = Trama("06", (16, Modelo.PadRight(6)), (22, Version.PadRight(5)), (27, Modelo.PadRight(20)));
                else if (cabecera == "03")
                    respuesta = Trama("03", (14, "OK"), (16, IP.PadRight(16)), (32, Mascara.PadRight(16)), (48, Gateway.PadRight(16)));
                else if (cabecera == "01")
                {
                    // Settings are read from fixed offsets, IP at 14, mask at 30 and gateway at
                    // 46, 16 bytes each, trimmed of white space. They are stored so later 03
                    // replies report them.
                    IP = Encoding.ASCII.GetString(d, 14, 16).Trim();
                    Mascara = Encoding.ASCII.GetString(d, 30, 16).Trim();
                    Gateway = Encoding.ASCII.GetString(d, 46, 16).Trim();
                    respuesta = Trama("01", (14, "OK"));
                }
                // Every valid header is recorded, including those with no reply such as 00, before
                // the reply goes back to the sender's endpoint.
                Tramas.Add(cabecera);
                if (respuesta != null)
                    Udp.Send(respuesta, respuesta.Length, remoto);
            }
        }

        private void AtenderHttp()
        {
            while (!_Fin)
            {
                HttpListenerContext c;
                // After _Http.Close in Dispose, GetContext throws and the loop ends.
                try { c = _Http.GetContext(); } catch (Exception) { return; }
                using (MemoryStream ms = new MemoryStream())
                {
                    c.Request.InputStream.CopyTo(ms);
                    // The body is stored before the path is added to Http, so a test that has
                    // taken a path can read its body at once.
                    lock (Cuerpos) Cuerpos.Add(ms.ToArray());
                }
                Http.Add(c.Request.Url.PathAndQuery);
                c.Response.StatusCode = 200;
                c.Response.Close();
            }
        }

        public void Dispose()
        {
            _Fin = true;
            using (BDDataContext dc = new BDDataContext())
            {
                // Removes every terminal of type -500 and any resource under this one, and still
                // works when the test has already deleted the terminal.
                dc.REC_Recursos.DeleteAllOnSubmit(dc.REC_Recursos.Where(x => x.IDTipoRecurso == -500 || x.IDRecursoPadre == IDTerminal));
                dc.SubmitChanges();
            }
            Programa.Servidor.FinalizarServicio(Servicio);
            // Closing both sockets unblocks the two threads waiting in Receive and GetContext.
            Udp.Close();
            _Http.Close();
        }
    }
}
