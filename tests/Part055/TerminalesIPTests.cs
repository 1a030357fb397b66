/*
 * Integration tests that drive the telephony service against boards and IP terminals played over
 * loopback TCP and UDP, checking the messages, events, database rows and window grids that result.
 * PlacaNX0015 listens on a port, accepts the service's connection and exchanges STX/ETX-framed XML
 * messages, switching to AES once Cifrar has been called. TerminalesIPTests.Preparar creates the
 * zone and resources once per process under a lock and keeps the service running. Conectar builds
 * on Preparar: it starts listening, waits for the service to connect, announces the board in clear
 * and then turns encryption on. Each test then sends messages or events and waits for the matching
 * reply, event or row. DescargaPlacaTests adds the board's own MySQL database as a class fixture
 * and reuses Conectar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using BD;
using PAComun.Clases;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;
using PAComun.ConfiguracionRecursosXML;
using PAComun.ServicioTelefonia;
using PAComun.SistemaAvisos;
using PGNucleo;
using Xunit;
using Servicio = Servicio_Telefonia.Servicio_Telefonia;

namespace PAServidor.Tests.Part055
{
    /// <summary>
    /// An NX0015 board played on 127.0.0.1:6660: frames STX, XML, NUL, ETX; AES (key SHA-256 of the MAC) once its
    /// INFO_TERMINAL says version 0x103 or later.
    /// </summary>
    public class PlacaNX0015 : IDisposable
    {
        /// <summary>
        /// Bound at construction, so the port is already listening before the service is started or
        /// restarted and tries to connect.
        /// </summary>
        private readonly TcpListener _Escucha;
        private TcpClient _Cliente;
        /// <summary>
        /// Set only by Aceptar; Enviar and Recibir need Aceptar to have run first.
        /// </summary>
        private NetworkStream _Red;
        /// <summary>
        /// Null until Cifrar runs. While it is null, frames carry plain UTF-8 XML; once it is set,
        /// both directions carry Base64 ciphertext.
        /// </summary>
        private AesManaged _Aes;

        public PlacaNX0015(int puerto = 6660)
        {
            // Loopback only, and one listener per port. The previous instance's Dispose must have
            // stopped before another instance can take the same port.
            _Escucha = new TcpListener(IPAddress.Loopback, puerto);
            _Escucha.Start();
        }

        /// <summary>Waits for the line to connect.</summary>
        public void Aceptar(int ms = 20000)
        {
            // Polls Pending for up to ms milliseconds instead of blocking in AcceptTcpClient, so a
            // service that never connects fails the assertion rather than hanging the test.
            Assert.True(Programa.Esperar(() => _Escucha.Pending(), ms));
            _Cliente = _Escucha.AcceptTcpClient();
            _Red = _Cliente.GetStream();
        }

        /// <summary>
        /// Must be called after the clear INFO_TERMINAL, because from here on every frame in both
        /// directions is encrypted.
        /// </summary>
        public void Cifrar(string mac)
        {
            using (SHA256 sha = SHA256.Create())
            {
                // The key is the SHA-256 of the MAC's ASCII text exactly as passed, dashes
                // included, giving 32 bytes and hence AES-256.
                byte[] clave = sha.ComputeHash(Encoding.ASCII.GetBytes(mac));
                // The IV is the first 16 bytes of a second hash, taken over the key. Zero padding
                // lets the decrypted text end in NUL bytes, which Recibir trims.
                _Aes = new AesManaged { Padding = PaddingMode.Zeros, Key = clave, IV = sha.ComputeHash(clave).Take(16).ToArray() };
            }
        }

        /// <summary>
        /// Field values are written into the XML without escaping, so callers must pass them
        /// already escaped.
        /// </summary>
        public void Enviar(string id, params (string, object)[] campos)
        {
            // Each (name, value) pair becomes <name>value</name> after IDMensaje, in the order
            // given. For example, ("Audio", 1) yields <Audio>1</Audio>.
            string xml = "<Mensaje><IDMensaje>" + id + "</IDMensaje>" + string.Concat(campos.Select(c => $"<{c.Item1}>{c.Item2}</{c.Item1}>")) + "</Mensaje>";
            // The XML is always terminated with a NUL before framing or encryption.
            byte[] datos = Encoding.UTF8.GetBytes(xml + "\0");
            if (_Aes != null)
            {
                // Four zero bytes are put in front of the plaintext before encrypting; Recibir
                // drops the same four bytes after decrypting.
                byte[] claro = new byte[4].Concat(datos).ToArray();
                using (ICryptoTransform t = _Aes.CreateEncryptor())
                    datos = Encoding.ASCII.GetBytes(Convert.ToBase64String(t.TransformFinalBlock(claro, 0, claro.Length)));
            }
            // STX (2) opens the frame and ETX (3) closes it. Base64 text and the XML itself
            // contain neither byte, so no escaping is needed.
            _Red.WriteByte(2);
            _Red.Write(datos, 0, datos.Length);
            _Red.WriteByte(3);
        }

        /// <summary>The next message with that ID (others skipped), or null.</summary>
        public XmlDocument Recibir(string id, int ms = 10000)
        {
            // Bounds each blocking ReadByte. When a read times out, the IOException below ends the
            // call with null.
            _Cliente.ReceiveTimeout = ms;
            // A separate deadline bounds the total time spent skipping messages with other IDs,
            // since each frame read restarts the socket timeout.
            DateTime fin = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < fin)
            {
                List<byte> trama = new List<byte>();
                int b;
                try
                {
                    while ((b = _Red.ReadByte()) != 2) if (b < 0) return null;
                    while ((b = _Red.ReadByte()) != 3) trama.Add((byte)b);
                }
                catch (System.IO.IOException) { return null; }
                byte[] datos = trama.ToArray();
                if (_Aes != null)
                {
                    // Decryption mirrors Enviar: Base64 to ciphertext, decrypt, drop the 4-byte
                    // prefix.
                    byte[] cifrado = Convert.FromBase64String(Encoding.ASCII.GetString(datos));
                    using (ICryptoTransform t = _Aes.CreateDecryptor())
                        datos = t.TransformFinalBlock(cifrado, 0, cifrado.Length).Skip(4).ToArray();
                }
                XmlDocument d = new XmlDocument();
                // Trailing NULs, both from the message terminator and from the zero padding, are
                // trimmed before parsing.
                d.LoadXml(Encoding.UTF8.GetString(datos).TrimEnd('\0'));
                // Frames whose IDMensaje differs are dropped and the loop reads the next one, so
                // an unrelated PING or similar never satisfies a wait.
                if (d.DocumentElement["IDMensaje"].InnerText == id)
                    return d;
            }
            return null;
        }

        public void Dispose()
        {
            // The client is closed first, then the listener, which frees the port for the next
            // test that builds a board on it.
            _Cliente?.Close();
            _Escucha.Stop();
        }
    }

    /// <summary>
    /// The xUnit collection keeps these classes from running in parallel with each other, since
    /// they share ports, the static IDs below and one running service.
    /// </summary>
    [Collection("Part055")]
    public class TerminalesIPTests
    {
        /// <summary>
        /// MAC is the dashed form stored in configuration and used for the key. MACTrama is the
        /// same address without dashes, as shown in the grid and on the wire. MACPerdida belongs to
        /// the board that never answers.
        /// </summary>
        private const string MAC = "00-1A-2B-3C-4D-70", MACTrama = "001A2B3C4D70", MACPerdida = "001A2B3C4D71";
        /// <summary>
        /// Guards the one-time creation in Preparar, so concurrent callers cannot create the zone
        /// and resources twice.
        /// </summary>
        private static readonly object _Bloqueo = new object();
        /// <summary>
        /// Zero means not yet created. These IDs persist for the process, and every test reuses the
        /// same rows.
        /// </summary>
        private static int _IDPlaca, _IDPerdida, _IDZona, _IDTerminal;

        /// <summary>
        /// Inserts one row and returns its generated key. SubmitChanges fills the ID property on
        /// the entity, which is read back by reflection; T must have an int property named ID.
        /// </summary>
        public static int Crear<T>(T fila) where T : class
        {
            using (BDDataContext dc = new BDDataContext())
            {
                dc.GetTable<T>().InsertOnSubmit(fila);
                dc.SubmitChanges();
                return (int)typeof(T).GetProperty("ID").GetValue(fila);
            }
        }

        /// <summary>
        /// The service as the program would start it past the licence check (ServicioTelefoniaTests.Iniciar: its UDP socket
        /// on 127.0.0.1), with two
        /// NX0015 boards (-44) in a zone: one at 127.0.0.1 (played by PlacaNX0015), one at 127.0.0.2 that never answers.
        /// </summary>
        private static Servicio Preparar()
        {
            // Taken before the lock, so the same instance is returned whether or not this call
            // creates the rows.
            Servicio servicio = Programa.Servicio<Servicio>();
            lock (_Bloqueo)
            {
                if (_IDPlaca != 0)
                    return servicio.Iniciado ? servicio : ServicioTelefoniaTests.Iniciar();
                // The zone is created first, because the three resources reference its ID.
                _IDZona = Crear(new PLA_Zona { Nombre = "Habitación 55", IDTipoZona = 1, IDPadre = 1 });
                _IDPlaca = Crear(new REC_Recurso { Nombre = "Placa 55", IDTipoRecurso = -44, IDZona = _IDZona,
                    Configuracion = new NX0015 { IP = "127.0.0.1", Mac = MAC, Telefono = "2055", Mascara = "255.0.0.0", Gateway = "127.0.0.1", VersionFW = "01.03" }.Serializar() });
                _IDPerdida = Crear(new REC_Recurso { Nombre = "Placa perdida", IDTipoRecurso = -44, IDZona = _IDZona,
                    Configuracion = new NX0015 { IP = "127.0.0.2", Mac = MACPerdida, Telefono = "2056", Mascara = "255.0.0.0", Gateway = "127.0.0.1", VersionFW = "01.03" }.Serializar() });
                _IDTerminal = Crear(new REC_Recurso { Nombre = "Terminal IP 55", IDTipoRecurso = -500, IDZona = _IDZona,
                    Configuracion = new NewTerminalIP { DireccionIP = "127.0.0.1:6661", DireccionMAC = "00-1A-2B-3C-4D-72", MascaraIP = "255.0.0.0", Gateway = "127.0.0.1" }.Serializar() });
                // Started after the rows are committed, so the service loads both boards and the
                // terminal on startup.
                ServicioTelefoniaTests.Iniciar();
            }
            return servicio;
        }

        /// <summary>The board connects, says who it is (version 1.03: AES from now on) and is set on time.</summary>
        internal static PlacaNX0015 Conectar()
        {
            // Created before Preparar, so the listener exists by the time the started service
            // tries to reach the board.
            PlacaNX0015 placa = new PlacaNX0015();
            try
            {
                Preparar();
                placa.Aceptar();
            }
            catch
            {
                // On failure the listener is released before rethrowing; otherwise the port would
                // stay bound and every later Conectar would fail.
                placa.Dispose();
                throw;
            }
            // Sent in clear. Version 0x103 matches the configured firmware 01.03, and the IDSIP
            // angle brackets are pre-escaped because Enviar does not escape.
            placa.Enviar("INFO_TERMINAL", ("IDSIP", "\"Placa\" &lt;sip:2055@127.0.0.1&gt;"), ("Version", 0x103), ("Mac", MAC));
            // After this announcement, every exchange is encrypted with the MAC-derived key, on
            // both sides.
            placa.Cifrar(MAC);
            return placa;
        }

        [Fact]
        public void ActualizacionRecursos_KeepsALinePerZonedBoard_ShownInTheIPGrid()
        {
            Servicio servicio = Preparar();
            // Find searches nested controls; the grid must exist or indexing [0] throws.
            DataGridView tabla = (DataGridView)servicio.Ventana.Controls.Find("LVEstadoIP", true)[0];
            // The grid is read on the window's thread. The row is matched by its Tag (the resource
            // ID) and by the address and undashed MAC in columns 1 and 2.
            Assert.True(Programa.Esperar(() => Programa.EnVentana(() => tabla.Rows.Cast<DataGridViewRow>()
                .Any(f => (int)f.Tag == _IDPlaca && (string)f.Cells[1].Value == "127.0.0.1" && (string)f.Cells[2].Value == MACTrama))));
        }

        [Fact]
        public void InfoTerminal_IsAnsweredWithTheTime_Encrypted()
        {
            using (PlacaNX0015 placa = Conectar())
            {
                // The board's first reply to INFO_TERMINAL, already under encryption, so receiving
                // it also shows the key matched.
                XmlDocument hora = placa.Recibir("PONER_HORA");
                Assert.NotNull(hora);
                // Characters 8 to 11 of Hora must be the current year.
                Assert.Equal(DateTime.Now.Year.ToString(), hora.DocumentElement["Hora"].InnerText.Substring(8, 4));
                // The longer wait allows for the interval before the service's first PING.
                Assert.NotNull(placa.Recibir("PING", 15000));
            }
        }

        [Fact]
        public void LostBoard_IsFoundAndReaddressedOverUDP()
        {
            Preparar();
            // The test plays the side on port 10378 and answers toward port 10377 on loopback.
            using (UdpClient red = new UdpClient(new IPEndPoint(IPAddress.Any, 10378)))
            {
                // A read that times out throws, so a datagram that never arrives fails the test
                // after 10 s.
                red.Client.ReceiveTimeout = 10000;
                // Ignores every datagram except a 108-byte one whose first 14 ASCII characters are
                // the given 2-character header followed by the lost board's 12-character MAC.
                byte[] Esperar(string cabecera)
                {
                    while (true)
                    {
                        IPEndPoint de = null;
                        byte[] d = red.Receive(ref de);
                        if (d.Length == 108 && Encoding.ASCII.GetString(d, 0, 14) == cabecera + MACPerdida)
                            return d;
                    }
                }
                Esperar("03");
                byte[] respuesta = new byte[108];
                // The reply is the same 108-byte layout, zero-filled after the header, the MAC, OK
                // and an address other than the configured one.
                Encoding.ASCII.GetBytes("03" + MACPerdida + "OK192.168.1.9").CopyTo(respuesta, 0);
                red.Send(respuesta, 108, new IPEndPoint(IPAddress.Loopback, 10377));
                byte[] nueva = Esperar("01");
                // Bytes 14 to 29, NUL-padded, must hold the address from the board's
                // configuration, not the one the reply reported.
                Assert.Equal("127.0.0.2", Encoding.ASCII.GetString(nueva, 14, 16).TrimEnd('\0'));
                // The same reply is sent again before the final header-00 datagram is awaited.
                red.Send(respuesta, 108, new IPEndPoint(IPAddress.Loopback, 10377));
                Esperar("00");
            }
        }
    
        [Fact]
        public void BoardMessages_BecomeAlarmEvents()
        {
            // The probe is set up before connecting, so events raised right after INFO_TERMINAL
            // are not missed.
            Sonda sonda = Sonda.Escuchar(typeof(CrearAlarma), typeof(GenerarAceptacion));
            using (PlacaNX0015 placa = Conectar())
            {
                placa.Enviar("ALARMA", ("Origen", "BOTON"), ("Audio", 1));
                // Matched by zone, because the alarm comes from the board in the zone Preparar
                // created.
                CrearAlarma alarma = sonda.Esperar<CrearAlarma>(a => a.Aviso.IDZona == _IDZona);
                Assert.NotNull(alarma);
                placa.Enviar("ACEPTAR_ALARMA", ("IDPersona", 0));
                Assert.NotNull(sonda.Esperar<GenerarAceptacion>());
            }
        }

        [Fact]
        public void Events_BecomeTerminalMessages()
        {
            Preparar();
            Sonda sonda = Sonda.Escuchar();
            // Plays the -500 terminal whose configured address ends in 6661. No Cifrar call is
            // made, so this exchange stays in clear.
            using (PlacaNX0015 terminal = new PlacaNX0015(6661))
            {
                terminal.Aceptar();
                Programa.Servidor.EnviarEvento(sonda, new EventoRecargarConfiguracionTerminal { IDRecurso = _IDTerminal });
                Assert.NotNull(terminal.Recibir("RECARGARCFG"));
                Programa.Servidor.EnviarEvento(sonda, new Eventos.EventoAlarmaAperturaNocturna { numCentral = _IDTerminal, GenerarAlarmaAudio = true });
                XmlDocument alarma = terminal.Recibir("DISPARAR_ALARMA");
                // For this night-opening event with audio, the expected Accion value is 0.
                Assert.Equal("0", alarma.DocumentElement["Accion"].InnerText);
            }
        }
    
        [Fact]
        public void CodingLists_FollowTheAlarmsOfTheTerminal()
        {
            Preparar();
            Sonda sonda = Sonda.Escuchar();
            using (PlacaNX0015 terminal = new PlacaNX0015(6661))
            {
                terminal.Aceptar();
                SAAviso aviso = new SAAviso { IDTipoAviso = 3, IDZona = _IDZona, Texto = "Alarma 55", Origen = SAActorAviso.De(SATipoActor.Recurso, _IDTerminal) };
                // 5501 is the firing's ID, which the terminal must receive in the ID field of both
                // messages.
                SADisparoAviso disparo = new SADisparoAviso(DateTime.Now, 0, 5501);
                // An action of type 5 pending for an alarm whose origin is the terminal adds it to
                // the terminal's coding list.
                Programa.Servidor.EnviarEvento(sonda, new SAEvento_NuevaAccionPendiente { Aviso = aviso, AccionPendiente = new SAAccion_Pendiente { IDTipoAccion = 5, DisparoAviso = disparo } });
                Assert.Equal("5501", terminal.Recibir("NUEVA_ALARMA_CODIFICAR")?.DocumentElement["ID"].InnerText);
                // Ending the same firing sends the terminal the matching coded message carrying
                // the same ID.
                Programa.Servidor.EnviarEvento(sonda, new PAComun.Clases.Areas.SistemaAvisos.Eventos.SAEvento_DisparoAvisoFinalizado { Aviso = aviso, DisparoAviso = disparo });
                Assert.Equal("5501", terminal.Recibir("ALARMA_CODIFICADA")?.DocumentElement["ID"].InnerText);
            }
        }
    
        // A live alarm of a -516 terminal (action 5 done) is taken back at the start, as for a -500 one, and sent to the
        // terminal when it connects.
        [Fact]
        public void Restart_KeepsTheLiveAlarmsOfA516Terminal()
        {
            Preparar();
            // A separate terminal on port 6662, so it does not clash with the -500 one on 6661.
            int terminal = Crear(new REC_Recurso { Nombre = "Terminal IP 516", IDTipoRecurso = -516, IDZona = _IDZona,
                Configuracion = new NewTerminalIP { DireccionIP = "127.0.0.1:6662", DireccionMAC = "00-1A-2B-3C-4D-73", MascaraIP = "255.0.0.0", Gateway = "127.0.0.1" }.Serializar() });
            // Origin type 3 with IDOrigen set to the terminal ties this live alarm to the -516
            // resource.
            int aviso = Crear(new SBA_Aviso { Vivo = true, FechaCreacion = DateTime.Now, IDTipoAviso = 3, IDTipoOrigen = 3, IDOrigen = terminal, IDZona = _IDZona, Texto = "Alarma 516" });
            int disparo = Crear(new SBA_DisparoAviso { IDAviso = aviso, Fecha = DateTime.Now, Vivo = true });
            Crear(new SBA_AccionRealizada { IDDisparoAviso = disparo, Fecha = DateTime.Now, IDTipoAccion = 5, IDRealizador = 1, IDTipoRealizador = 2 });
            try
            {
                // Restarting makes the service reload live alarms from the database, including
                // these rows.
                ServicioTelefoniaTests.Iniciar();
                using (PlacaNX0015 placa = new PlacaNX0015(6662))
                {
                    placa.Aceptar();
                    // Sent with no fields and no encryption; the service answers with the pending
                    // alarm.
                    placa.Enviar("INFO_TERMINAL");
                    Assert.Equal(disparo.ToString(), placa.Recibir("NUEVA_ALARMA_CODIFICAR")?.DocumentElement["ID"].InnerText);
                }
            }
            finally
            {
                using (BDDataContext dc = new BDDataContext())
                {
                    // Rows are marked not live and the terminal is deleted, so later restarts in
                    // the collection do not reload this alarm or look for port 6662.
                    dc.ExecuteCommand("UPDATE SBA_DisparoAvisos SET Vivo = 0 WHERE ID = {0}", disparo);
                    dc.ExecuteCommand("UPDATE SBA_Avisos SET Vivo = 0 WHERE ID = {0}", aviso);
                    dc.ExecuteCommand("DELETE FROM REC_Recursos WHERE ID = {0}", terminal);
                }
            }
        }

        // An alarm call for the board takes a free LineaVozNX0015 (1333-1336 among the default lines, ports
        // PuertoBase+8..11) that dials the extension the board gave at its address.
        [Fact]
        public void AlarmCall_AFreeNX0015VoiceLineDialsTheBoard()
        {
            Preparar();
            ServicioTelefoniaTests.Iniciar();
            using (PlacaNX0015 placa = Conectar())
            {
                Assert.NotNull(placa.Recibir("PONER_HORA"));
                // The call targets the board itself, with _IDPlaca as both origin and destination.
                Programa.Servidor.EnviarEvento(null, new EfectuarLlamadaAlarma { IDAviso = 5507, IDLlamada = Guid.NewGuid(), IDTerminalOrigen = _IDPlaca, IDTerminalesLlamada = new List<int> { _IDPlaca } });
                Assert.True(Programa.Esperar(() => System.Text.RegularExpressions.Regex.IsMatch(string.Concat(Enumerable.Range(8, 4).Select(i =>
                    Part012.Remoto.Enviado(ServicioTelefoniaTests.PuertoBase + i))), @"INVITE sip:2055@127\.0\.0\.1 De:133[3-6] Texto:ALARMA\n"), 10000));
            }
        }

        // A job for the connected board whose own database (MySQL at its address) can't be opened, as here, ends failed.
        [Fact]
        public void Teleprogramming_WithoutTheBoardsDatabase_Fails()
        {
            using (PlacaNX0015 placa = Conectar())
            {
                // Waiting for PONER_HORA first means the board has finished its handshake before
                // the job is queued.
                Assert.NotNull(placa.Recibir("PONER_HORA"));
                try
                {
                    Programa.Servidor.EnviarEvento(null, new TeleprogramarParametros { IDTerminal = _IDPlaca,
                        ListaParametros = { new TeleprogramarParametros.ParametroTeleprogramacion { IDParametro = 30, Valor = "1" } } });
                    // The job for parameter 30 must reach the FALLO state within 25 s.
                    Assert.True(Programa.Esperar(() => TeleprogramacionTests.Cola(_IDPlaca).Any(e => e.IDParametro == 30 && e.Estado == EstadoTeleprogramacion.FALLO), 25000));
                }
                finally
                {
                    // Removes the board's queued jobs even if the assertion fails, so later tests
                    // see an empty queue.
                    Programa.Servidor.EnviarEvento(null, new EliminarActualizacionFirmware { IDTerminales = { _IDPlaca } });
                }
            }
        }

        [Fact]
        public void HistoryQuestion_IsAnsweredFromTheAlarmHistory()
        {
            Preparar();
            using (PlacaNX0015 terminal = new PlacaNX0015(6661))
            {
                terminal.Aceptar();
                // IDPaciente and IDPersonal set to 0 ask for no particular person. The answer must
                // echo the question's internal ID.
                terminal.Enviar("HISTORICO_PREGUNTA", ("IDInternoPregunta", "P55"), ("Tipo", 1), ("IDPaciente", 0), ("IDPersonal", 0));
                XmlDocument respuesta = terminal.Recibir("HISTORICO_RESPUESTA", 15000);
                Assert.Equal("P55", respuesta?.DocumentElement["IDInternoPregunta"].InnerText);
            }
        }

        // A resident's ended alarm with no firing (so no reason either) is still listed on the terminal.
        [Fact]
        public void HistoryQuestion_ListsAnAlarmWithNoFiring()
        {
            Preparar();
            // A non-live alarm referencing resident 5561, with no firing or action rows.
            Crear(new SBA_Aviso { Vivo = false, FechaCreacion = DateTime.Now, IDTipoAviso = 3, IDTipoReferencia = 1, IDReferencia = 5561, Texto = "Alarma 5561" });
            using (PlacaNX0015 terminal = new PlacaNX0015(6661))
            {
                terminal.Aceptar();
                terminal.Enviar("HISTORICO_PREGUNTA", ("IDInternoPregunta", "P5561"), ("Tipo", 1), ("IDPaciente", 5561), ("IDPersonal", 0));
                XmlDocument respuesta = terminal.Recibir("HISTORICO_RESPUESTA", 15000);
                // P1_1 is null-checked, because an empty answer would lack that element.
                Assert.Equal("PACIENTE", respuesta?.DocumentElement["P1_1"]?.InnerText);
            }
        }

        // A task whose resolution names the resident is not one of the resident's alarms.
        [Fact]
        public void HistoryQuestion_ListsNoTaskAmongTheResidentsAlarms()
        {
            Preparar();
            // Type 2, unlike the alarms of type 3 above. Only its action names resident 5562,
            // through IDReferencia.
            int tarea = Crear(new SBA_Aviso { Vivo = false, FechaCreacion = DateTime.Now, IDTipoAviso = 2, Texto = "Tarea 5562" });
            int disparo = Crear(new SBA_DisparoAviso { IDAviso = tarea, Fecha = DateTime.Now, Vivo = false });
            Crear(new SBA_AccionRealizada { IDDisparoAviso = disparo, Fecha = DateTime.Now, IDTipoAccion = 5, IDRealizador = 1, IDTipoRealizador = 3, IDTipoReferencia = 1, IDReferencia = 5562 });
            using (PlacaNX0015 terminal = new PlacaNX0015(6661))
            {
                terminal.Aceptar();
                terminal.Enviar("HISTORICO_PREGUNTA", ("IDInternoPregunta", "P5562"), ("Tipo", 1), ("IDPaciente", 5562), ("IDPersonal", 0));
                XmlDocument respuesta = terminal.Recibir("HISTORICO_RESPUESTA", 15000);
                Assert.Equal("P5562", respuesta?.DocumentElement["IDInternoPregunta"].InnerText);
                // The answer must carry the no-records title, showing that the task was excluded.
                Assert.Equal("No se han encontrado registros", respuesta.DocumentElement["Titulo1LB"]?.InnerText);
            }
        }
    }

    /// <summary>The NX0015 board's own MySQL database (nex), MariaDB on 127.0.0.1:3306, opened as the code's 'user'.</summary>
    public class NexPlaca : Part031.BaseDatosHub
    {
        /// <summary>
        /// The script creates the database, its user and the two tables the service reads. The
        /// connection string opens the database as that user.
        /// </summary>
        public NexPlaca() : base(@"CREATE DATABASE nex;
CREATE USER 'user'@'%' IDENTIFIED BY '<password>';
GRANT ALL ON nex.* TO 'user'@'%';
USE nex;
CREATE TABLE TER_Evento (ID INT PRIMARY KEY, Fecha DATETIME, Mensaje TEXT);
CREATE TABLE TER_Pruebas (ID INT PRIMARY KEY, Fecha DATETIME, Mensaje TEXT);
", "Data Source=127.0.0.1;Initial Catalog=nex;User ID=user;Password=<password>;")
        {
        }
    }

    /// <summary>
    /// IClassFixture builds one NexPlaca for all tests of this class. The collection keeps the
    /// class from running alongside the other Part055 tests.
    /// </summary>
    [Collection("Part055")]
    public class DescargaPlacaTests : IClassFixture<NexPlaca>
    {
        private readonly NexPlaca _Nex;

        public DescargaPlacaTests(NexPlaca nex) => _Nex = nex;

        [Fact]
        public void InfoTerminal_DrainsTheBoardsEventsAndTests()
        {
            // Rows are inserted before Conectar, so they are already present when the board's
            // INFO_TERMINAL arrives.
            _Nex.Sql("INSERT INTO TER_Evento VALUES (1, NOW(), '<Mensaje><IDMensaje>ALARMA</IDMensaje><Origen>BOTON</Origen></Mensaje>')");
            _Nex.Sql("INSERT INTO TER_Pruebas VALUES (1, NOW(), '<Mensaje><IDMensaje>CAMBIO_ENTRADA</IDMensaje><Modulo>0</Modulo><Entrada>2</Entrada></Mensaje>')");
            Sonda sonda = Sonda.Escuchar(typeof(CrearAlarma));
            using (PlacaNX0015 placa = TerminalesIPTests.Conectar())
            {
                // A button record stored in the board's database becomes an alarm, whose text
                // names the board's zone.
                Assert.NotNull(sonda.Esperar<CrearAlarma>(a => a.Aviso.Texto.Contains("Habitación 55"), 15000));
                // Once processed, the event rows are deleted from the board's table.
                Assert.True(Programa.Esperar(() => _Nex.Contar("TER_Evento") == 0));
                using (BDDataContext dc = new BDDataContext())
                    Assert.True(Programa.Esperar(() => dc.SAT_PruebaDescargadas.Any(x => x.TextoPrueba == "Terminal: Entrada 3")));
            }
        }
    }
}
