using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using BD;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.ConfiguracionServicio;
using PAComun.ConfiguracionRecursosXML;
using PAComun.ServicioAlarmas;
using PAComun.ServicioTelefonia;
using PAServidor.Tests.Part012;
using PGNucleo;
using Xunit;
using Estado = PAComun.ServicioTelefonia.RespuestaEstadoProgramacion.EstadoTeleprogramacionTerminal;

namespace PAServidor.Tests.Part055
{
    /// <summary>The teleprogramming queue: jobs queued by events and SAT_ProgramacionPendientes, sent by a
    /// line that dials the terminal (played through the SIP stand-in's far end).</summary>
    [Collection("Part055")]
    public class TeleprogramacionTests : IDisposable
    {
        private static readonly Lazy<Sonda> _Sonda = new Lazy<Sonda>(() => Sonda.Escuchar(typeof(RespuestaEstadoProgramacion)));
        private readonly List<int> _Recursos = new List<int>();
        private int _Zona;

        private int Crear(int tipo, ConfiguracionRecursoXML cfg, bool conZona = true, int? padre = null)
        {
            using (BDDataContext dc = new BDDataContext())
            {
                if (_Zona == 0 && conZona)
                {
                    PLA_Zona z = new PLA_Zona { Nombre = "Zona teleprogramación", IDTipoZona = 1, IDPadre = 1 };
                    dc.PLA_Zonas.InsertOnSubmit(z);
                    dc.SubmitChanges();
                    _Zona = z.ID;
                }
                REC_Recurso r = new REC_Recurso { Nombre = "Terminal " + tipo, IDTipoRecurso = tipo, IDZona = conZona ? _Zona : (int?)null, IDRecursoPadre = padre, Configuracion = cfg.Serializar() };
                dc.REC_Recursos.InsertOnSubmit(r);
                dc.SubmitChanges();
                _Recursos.Add(r.ID);
                return r.ID;
            }
        }

        /// <summary>The queue's jobs of those terminals, as the service reports them.</summary>
        internal static List<Estado> Cola(params int[] terminales)
        {
            ConsultarEstadoTeleprogramacion consulta = new ConsultarEstadoTeleprogramacion { Terminales = terminales.ToList() };
            Sonda sonda = _Sonda.Value;
            Programa.Servidor.EnviarEvento(null, consulta);
            return sonda.Esperar<RespuestaEstadoProgramacion>(r => r.Referencia == consulta.GUID).EstadoTeleprogramaciones;
        }

        private static bool EnCola(int terminal, int parametro, Func<Estado, bool> cond = null) =>
            Programa.Esperar(() => Cola(terminal).Any(e => e.IDParametro == parametro && (cond == null || cond(e))), 15000);

        /// <summary>Back to the service as the other tests start it (default lines, no automatic pass); the queue and the
        /// rows made here go.</summary>
        public void Dispose()
        {
            if (_Recursos.Count != 0)
            {
                Programa.Servidor.EnviarEvento(null, new EliminarActualizacionFirmware { IDTerminales = _Recursos });
                Programa.Esperar(() => Cola(_Recursos.ToArray()).Count == 0);
            }
            _Recursos.Reverse();
            using (BDDataContext dc = new BDDataContext())
                foreach (int id in _Recursos)
                {
                    dc.ExecuteCommand("DELETE FROM SAT_ProgramacionPendientes WHERE IDRecurso = {0}", id);
                    dc.ExecuteCommand("DELETE FROM SAT_ProgramacionActuals WHERE IDRecurso = {0}", id);
                    dc.ExecuteCommand("DELETE FROM REC_EstadoConfiguracionRecursos WHERE IDRecurso = {0}", id);
                    dc.ExecuteCommand("DELETE FROM REC_Recursos WHERE ID = {0}", id);
                }
            if (_Zona != 0)
                using (BDDataContext dc = new BDDataContext())
                    dc.ExecuteCommand("DELETE FROM PLA_Zonas WHERE ID = {0}", _Zona);
            ServicioTelefoniaTests.Iniciar();
        }

        // A change of attention cards queues parameter 9006 for every zoned NX0015 board (-44) and, when the alarm
        // service programs card permissions, for zoned Fenbenia 754 terminals (-5); other -5 models are left alone.
        [Fact]
        public void CambioTarjetasAtencion_Programa9006EnPlacasY754ConZona()
        {
            ServicioTelefoniaTests.Iniciar();
            int placa = Crear(-44, new NX0015 { IP = "127.0.0.3", Mac = "00-1A-2B-3C-4D-80", Telefono = "2960" });
            int t754 = Crear(-5, new Terminal { TipoTerminal = Terminal.TipoModeloTerminal.Fenbenia_754, Telefono = "2961" });
            int otro = Crear(-5, new Terminal { TipoTerminal = Terminal.TipoModeloTerminal.Fenbenia, Telefono = "2962" });
            string antes;
            using (BDDataContext dc = new BDDataContext())
                antes = dc.PGT_Servicios.FirstOrDefault(x => x.ID == 5 && x.Tipo == 0)?.Configuracion;
            try
            {
                new ConfiguracionServicioAlarmasResidenciales { ProgramarPermisosTarjetas = true }.EscribirEnBD(PGConfiguracion.TipoConfiguracion.Servicio, 5);
                Programa.Servidor.EnviarEvento(null, new NotificarCambioTarjetasAtencion());

                Assert.True(EnCola(placa, 9006));
                Assert.True(EnCola(t754, 9006));
                Assert.DoesNotContain(Cola(otro), e => e.IDParametro == 9006);
            }
            finally
            {
                using (BDDataContext dc = new BDDataContext())
                {
                    if (antes == null)
                        dc.ExecuteCommand("DELETE FROM PGT_Servicios WHERE ID = 5 AND Tipo = 0");
                    else
                        dc.ExecuteCommand("UPDATE PGT_Servicios SET Configuracion = {0} WHERE ID = 5 AND Tipo = 0", antes);
                }
            }
        }

        // TeleprogramarParametros and TeleleerParametros queue one job a parameter; a second write of a pending
        // parameter replaces its value instead of queueing another.
        [Fact]
        public void TeleprogramarYTeleleer_EncolanUnTrabajoPorParametro()
        {
            ServicioTelefoniaTests.Iniciar(c => c.Lineas.Add(LineaFenbenia()));
            int terminal = Crear(-5, new Terminal { TipoTerminal = Terminal.TipoModeloTerminal.NX0340, Telefono = "2964" }, false);
            foreach (string valor in new[] { "1", "2" })
                Programa.Servidor.EnviarEvento(null, new TeleprogramarParametros { IDTerminal = terminal,
                    ListaParametros = { new TeleprogramarParametros.ParametroTeleprogramacion { IDParametro = 30, Valor = valor } } });
            Programa.Servidor.EnviarEvento(null, new TeleleerParametros { IDTerminal = terminal,
                ListaParametros = { new TeleleerParametros.ParametroTeleprogramacion { IDParametro = 31 } } });

            Assert.True(EnCola(terminal, 31));
            Estado escrito = Assert.Single(Cola(terminal), e => e.IDParametro == 30);
            Assert.Equal("2", escrito.Valor);
            Assert.False(escrito.EsManual);
        }

        // A resource is programmed on a terminal whose stored configuration is not a Terminal (a Norlador's): the
        // door-entry check doesn't fail on it, and with no Terminal to address it by nothing is queued.
        [Fact]
        public void ProgramarRecurso_TerminalSinConfiguracionTerminalNoFalla()
        {
            Servicio_Telefonia.Servicio_Telefonia servicio = ServicioTelefoniaTests.Iniciar(c => { c.AutoTeleprogramacion = true; c.Lineas.Add(LineaFenbenia()); });
            int terminal = Crear(-50, new Terminal_Norlador { Telefono = "2965" }, false);
            int boton = Crear(-12, new Boton_Atencion { Modulo = Dispositivo_Cableado.ModuloCableado.Base, Posicion = 1 }, false, terminal);
            Servicio_Telefonia.ATLinea linea = ServicioTelefoniaTests.Lineas(servicio).Single();
            using (BDDataContext dc = new BDDataContext())
                linea.GetType().GetMethod("ProgramarRecurso").Invoke(linea, new object[] { dc.REC_Recursos.Single(x => x.ID == boton), dc.REC_Recursos.Single(x => x.ID == terminal) });

            Assert.Empty(Cola(terminal));
        }

        // A bed sensor (-16) given no position yet is programmed on its Fenbenia terminal: nothing is sent for a
        // position, and the terminal keeps it among its programmed resources.
        [Fact]
        public void ProgramarRecurso_SensorDeCamaSinPosicionQuedaProgramadoEnElTerminal()
        {
            Servicio_Telefonia.Servicio_Telefonia servicio = ServicioTelefoniaTests.Iniciar(c => { c.AutoTeleprogramacion = true; c.Lineas.Add(LineaFenbenia()); });
            int terminal = Crear(-5, new Terminal { TipoTerminal = Terminal.TipoModeloTerminal.Fenbenia, Telefono = "2976",
                ConfiguracionTerminal = new ConfiguracionTerminalFenbenia() }, false);
            int sensor = Crear(-16, new Sensor_Cama_NX0320 { MinutosFuera = 15 }, false, terminal);
            Servicio_Telefonia.ATLinea linea = ServicioTelefoniaTests.Lineas(servicio).Single();
            using (BDDataContext dc = new BDDataContext())
            {
                dc.ExecuteCommand("INSERT INTO REC_EstadoConfiguracionRecursos (IDRecurso, CambioConfiguracion) VALUES ({0}, 0)", terminal);
                linea.GetType().GetMethod("ProgramarRecurso").Invoke(linea, new object[] { dc.REC_Recursos.Single(x => x.ID == sensor), dc.REC_Recursos.Single(x => x.ID == terminal) });
            }

            using (BDDataContext dc = new BDDataContext())
            {
                Terminal guardado = (Terminal)PAComun.ExtensionBD.LeerConfiguracion(dc.REC_Recursos.Single(x => x.ID == terminal));
                Assert.Contains(((ConfiguracionTerminalFenbenia)guardado.ConfiguracionTerminal).RecursosProgramados, r => r.IDRecurso == sensor);
            }
            Assert.Empty(Cola(terminal));
        }

        // The window's .xcfg button sends one TeleprogramarParametros object to each listed terminal, changing
        // only its IDTerminal between the sends: the file's parameter is queued for each of them.
        [Fact]
        public void Xcfg_EncolaElParametroParaCadaTerminal()
        {
            Form ventana = ServicioTelefoniaTests.Iniciar().Ventana;
            int[] terminales = new[] { "2967", "2968", "2969" }.Select(tel => Crear(-5, new Terminal { TipoTerminal = Terminal.TipoModeloTerminal.Fenbenia, Telefono = tel }, false)).ToArray();
            string fichero = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Teleprogramacion79.xcfg");
            PGObjetoSerializableXML.SerializarAFichero(new List<Protocolo.Configuracion.ParConfig> { new Protocolo.Configuracion.ParConfig(40, "2") }, fichero);
            Programa.EnVentana(() =>
            {
                ((RadioButton)ventana.Controls.Find("_RBHabitacion", true).Single()).Checked = true;
                ((ListBox)ventana.Controls.Find("_LBTerminales", true).Single()).Items.AddRange(terminales.Select(t => new ParCombo("T" + t, t)).ToArray());
                MethodInfo boton = ventana.GetType().GetMethod("_Botonxcfg_Click", BindingFlags.NonPublic | BindingFlags.Instance);
                return ventana.BeginInvoke(new Action(() => boton.Invoke(ventana, new object[] { null, EventArgs.Empty })));
            });
            // The file is chosen in the open dialog as a user does: its folder typed, then Open, then its name, then Open.
            // (The dialog opens on the folder it last used, kept in ~/.mono; when that folder is gone, Open with a whole
            // path warns that the shown folder doesn't exist.)
            Form dialogo = null;
            Assert.True(Programa.Esperar(() => (dialogo = Programa.EnVentana(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "DialogForm"))) != null));
            Programa.EnVentana(() =>
            {
                object abrir = ServicioTelefoniaTests.Campo(dialogo, "owner");
                foreach (string texto in new[] { Path.GetDirectoryName(fichero), Path.GetFileName(fichero) })
                {
                    ((ComboBox)ServicioTelefoniaTests.Campo(abrir, "fileNameComboBox")).Text = texto;
                    ((Button)ServicioTelefoniaTests.Campo(abrir, "openSaveButton")).PerformClick();
                }
                return 0;
            });

            Assert.All(terminales, t => Assert.True(EnCola(t, 40, e => e.Valor == "2")));
            File.Delete(fichero);
        }

        // A job stored in SAT_ProgramacionPendientes is queued by the 10 s pass and a free LineaFenbenia dials the
        // terminal; the terminal answers, gets the parameter in a PeticionTeleprogramar frame over FSK and confirms it: the
        // value goes to SAT_ProgramacionActuals and the stored job is deleted.
        [Fact]
        public void ProgramacionPendiente_LaLineaLlamaAlTerminalYLaProgramaPorFSK()
        {
            ServicioTelefoniaTests.Iniciar(c => c.Lineas.Add(LineaFenbenia()));
            int puerto = ServicioTelefoniaTests.PuertoBase;
            int terminal = Crear(-5, new Terminal { TipoTerminal = Terminal.TipoModeloTerminal.Fenbenia, Telefono = "2963" }, false);
            // The port's log is kept for the whole run: the staff-call tests dial 2963 from this port too.
            int antes = Remoto.Enviado(puerto).Length;
            SAT_ProgramacionPendiente pendiente = new SAT_ProgramacionPendiente { IDRecurso = terminal, IDParametro = 20, Valor = "7", EsLectura = false };
            using (BDDataContext dc = new BDDataContext())
            {
                dc.SAT_ProgramacionPendientes.InsertOnSubmit(pendiente);
                dc.SubmitChanges();
            }

            Assert.True(Programa.Esperar(() => Remoto.Enviado(puerto).Substring(antes).Contains("INVITE sip:2963@127.0.0.1"), 25000));
            int visto = Remoto.Enviado(puerto).Length;
            Remoto.Remoto_Descolgar(puerto);
            Protocolo.PeticionTeleprogramar peticion = null;
            Assert.True(Programa.Esperar(() => (peticion = Tramas(Remoto.Enviado(puerto).Substring(visto)).OfType<Protocolo.PeticionTeleprogramar>().FirstOrDefault()) != null, 10000), Remoto.Enviado(puerto));
            Protocolo.Teleprogramacion tp = Assert.Single(peticion.Teleprogramaciones);
            Assert.Equal(20, (int)tp.Parametro);
            Assert.Equal(7u, tp.Valor);

            byte[] respuesta = Protocolo.Trama.Codificar(new Protocolo.RespuestaTeleprogramar { Resultado = new List<Protocolo.ResultadoTeleprogramacion>
                { new Protocolo.ResultadoTeleprogramacion { Parametro = 20, Resultado = Protocolo.ResultadoTeleprogramacionVal.ProgramacionCorrecta } } }, true);
            Remoto.Remoto_FSK(puerto, respuesta, respuesta.Length);
            Assert.True(Programa.Esperar(() =>
            {
                using (BDDataContext dc = new BDDataContext())
                    return dc.SAT_ProgramacionActuals.Any(x => x.IDRecurso == terminal && x.IDParametro == 20 && x.Valor == "7")
                        && !dc.SAT_ProgramacionPendientes.Any(x => x.IDTeleprogramacion == pendiente.IDTeleprogramacion);
            }, 10000), Remoto.Enviado(puerto) + string.Join(";", Cola(terminal).Select(e => e.IDParametro + " " + e.Estado)));
        }

        // With AutoTeleprogramacion, the reprogramming pass (each minute; here its timer is brought forward) programs
        // a terminal flagged in REC_EstadoConfiguracionRecursos: its extension (parameter 1) is queued and the flag cleared.
        [Fact]
        public void AutoTeleprogramacion_ProgramaElTerminalCambiado()
        {
            Servicio_Telefonia.Servicio_Telefonia servicio = ServicioTelefoniaTests.Iniciar(c => { c.AutoTeleprogramacion = true; c.Lineas.Add(LineaFenbenia()); });
            int terminal = Crear(-5, new Terminal { TipoTerminal = Terminal.TipoModeloTerminal.Fenbenia, Telefono = "2965",
                ConfiguracionTerminal = new ConfiguracionTerminalFenbenia() }, false);
            using (BDDataContext dc = new BDDataContext())
                dc.ExecuteCommand("INSERT INTO REC_EstadoConfiguracionRecursos (IDRecurso, CambioConfiguracion) VALUES ({0}, 1)", terminal);
            System.Timers.Timer minuto = (System.Timers.Timer)ServicioTelefoniaTests.Campo(servicio, "_TimerConfiguracion");
            minuto.Interval = 1000;

            Assert.True(EnCola(terminal, 1, e => e.Valor == "2965"));
            minuto.Interval = 60000;
            Assert.True(Programa.Esperar(() =>
            {
                using (BDDataContext dc = new BDDataContext())
                    return !dc.REC_EstadoConfiguracionRecursos.Single(x => x.IDRecurso == terminal).CambioConfiguracion;
            }, 15000));
        }

        // A multi-function button (-25) on an NX0015 board (-44) is programmed with the board's actions (here on the
        // reprogramming pass, for a changed NX0181 beside it): its first input, on base input 2, is sent as that input,
        // 0x70 + 2 - 1 as a pull cord's, in the first of its three action slots (1662).
        [Fact]
        public void NX0015_PulsadorMultifuncionEnLaBase_ProgramaSuEntrada()
        {
            int placa = Crear(-44, new NX0015 { IP = "127.0.0.4", Mac = "00-1A-2B-3C-4D-81", Telefono = "2970" });
            Crear(-25, new Pulsador_Multifuncion { ConfigE1 = { Posicion = 2, Accion = Pulsador_Multifuncion.AccionEntrada.Directa,
                ModuloDestino = Pulsador_Multifuncion.ModuloCableado.Base } }, padre: placa);
            int vecino = Crear(-41, new Dispositivo_CableadoGenerico(), padre: placa);
            Servicio_Telefonia.Servicio_Telefonia servicio = ServicioTelefoniaTests.Iniciar(c => c.AutoTeleprogramacion = true);
            using (BDDataContext dc = new BDDataContext())
                dc.ExecuteCommand("INSERT INTO REC_EstadoConfiguracionRecursos (IDRecurso, CambioConfiguracion) VALUES ({0}, 1)", vecino);
            System.Timers.Timer minuto = (System.Timers.Timer)ServicioTelefoniaTests.Campo(servicio, "_TimerConfiguracion");
            minuto.Interval = 1000;

            Assert.True(EnCola(placa, 1662, e => e.Valor == 0x10710000.ToString()), string.Join(";", Cola(placa).Select(e => e.IDParametro + "=" + e.Valor)));
            minuto.Interval = 60000;
        }

        // An NX0370 board (-28, under its terminal) is reached on TCP 10380; once its hub reports it on the bus, a
        // ConsultarDatoTerminal to the terminal goes out as a PeticionConsultarDato in COMANDO_FSK frames, and the reply
        // in COMANDO_FSK_LAST frames comes back as RespuestaDatoTerminal.
        [Fact]
        public void NX0370_ConsultaDatoEnTramasCOMANDO_FSKPorTCP10380()
        {
            ConPlacaNX0370("2966", "00-1A-2B-3C-4D-90", (terminal, red, Leer) =>
            {
                byte[] hora;
                while ((hora = Leer()).Length < 13 || hora[1] != 0xE5) { }
                Assert.Equal(DateTime.Now.Year, hora[11] | hora[12] << 8);

                ConsultarDatoTerminal consulta = new ConsultarDatoTerminal { IDTerminal = terminal, Consulta = ConsultarDatoTerminal.TipoConsulta.ALIVE };
                Sonda sonda = Sonda.Escuchar(typeof(RespuestaDatoTerminal));
                Programa.Servidor.EnviarEvento(null, consulta);
                List<byte> trama = new List<byte>();
                for (byte[] m = Leer(); ; m = Leer())
                {
                    if (m[0] != 98 || (m[1] != 0xE0 && m[1] != 0xE1))
                        continue;
                    Assert.Equal(trama.Count, m[2]);
                    trama.AddRange(m.Skip(3));
                    if (m[1] == 0xE1)
                        break;
                }
                Assert.IsType<Protocolo.PeticionConsultarDato>(Protocolo.Trama.Decodificar(trama.Skip(1).Take(trama.Count - 2).ToArray()));

                byte[] respuesta = Protocolo.Trama.Codificar(new Protocolo.RespuestaConsultarDato { Correcto = 1, Resultado = 21 }, false);
                red.Write(new byte[] { (byte)(respuesta.Length + 3), 100, 0xE1, 0 }.Concat(respuesta).ToArray(), 0, respuesta.Length + 4);
                RespuestaDatoTerminal dato = sonda.Esperar<RespuestaDatoTerminal>(r => r.Referencia == consulta.GUID, 10000);
                Assert.NotNull(dato);
                Assert.Equal(RespuestaDatoTerminal.TipoRespuesta.Acked, dato.Respuesta);
                Assert.Equal(21, dato.Valor);
            });
        }

        /// <summary>Plays the hub of a new terminal's NX0370 board (-28) on TCP 10380: the service is started, its
        /// connection accepted and the board reported on the bus; the case gets the terminal, the stream and a reader of
        /// its messages.</summary>
        private void ConPlacaNX0370(string telefono, string mac, Action<int, NetworkStream, Func<byte[]>> caso)
        {
            TcpListener hub = new TcpListener(IPAddress.Loopback, 10380);
            hub.Start();
            try
            {
                int terminal = Crear(-5, new Terminal { TipoTerminal = Terminal.TipoModeloTerminal.Fenbenia, Telefono = telefono }, false);
                Crear(-28, new Dispositivo_IP { IP = "127.0.0.1", Mac = mac }, false, terminal);
                ServicioTelefoniaTests.Iniciar();
                Assert.True(Programa.Esperar(() => hub.Pending(), 15000));
                using (TcpClient placa = hub.AcceptTcpClient())
                {
                    NetworkStream red = placa.GetStream();
                    placa.ReceiveTimeout = 10000;
                    byte[] Leer()
                    {
                        byte[] m = new byte[red.ReadByte()];
                        for (int i = 0; i < m.Length; i++)
                            m[i] = (byte)red.ReadByte();
                        return m;
                    }
                    red.Write(new byte[] { 5, 116, 0xC0, 0, 0, 0 }, 0, 6);
                    caso(terminal, red, Leer);
                }
            }
            finally
            {
                hub.Stop();
            }
        }

        // An NX0370 board takes a firmware update over TCP 10380; its acknowledgement of the image's last frame comes again
        // while the line already asks it to validate the image: the repeat is not taken for one more frame, and the
        // validated image is then updated (Grabar).
        [Fact]
        public void NX0370_ActualizarFirmware_AcuseRepetidoTrasLaUltimaTramaNoLaDesborda()
        {
            TerminalesFSKTests.ConImagen(() => ConPlacaNX0370("2967", "00-1A-2B-3C-4D-91", (terminal, red, Leer) =>
            {
                red.ReadTimeout = 20000;
                void Enviar(object respuesta)
                {
                    byte[] r = Protocolo.Trama.Codificar(respuesta, false);
                    red.Write(new byte[] { (byte)(r.Length + 3), 100, 0xE1, 0 }.Concat(r).ToArray(), 0, r.Length + 4);
                }
                Programa.Servidor.EnviarEvento(null, new ActualizarFirmware { IDTerminales = { terminal } });

                Protocolo.RespuestaEscribirFirmware acuse = new Protocolo.RespuestaEscribirFirmware { Correcto = 1 };
                List<byte> trama = new List<byte>();
                bool grabar = false;
                for (DateTime fin = DateTime.Now.AddSeconds(30); !grabar && DateTime.Now < fin;)
                {
                    byte[] m = Leer();
                    if (m[0] != 98 || (m[1] != 0xE0 && m[1] != 0xE1))
                        continue;
                    trama.AddRange(m.Skip(3));
                    if (m[1] == 0xE0)
                        continue;
                    object peticion = Protocolo.Trama.Decodificar(trama.Skip(1).Take(trama.Count - 2).ToArray());
                    trama.Clear();
                    if (peticion is Protocolo.PeticionEscribirFirmware)
                        Enviar(acuse);
                    else if (peticion is Protocolo.PeticionOperacionFirmware operacion)
                    {
                        grabar = operacion.Operacion == Protocolo.OperacionFirmware.Grabar;
                        if (!grabar)
                        {
                            Enviar(acuse);
                            Enviar(new Protocolo.RespuestaOperacionFirmware { Correcto = 1 });
                        }
                    }
                }
                Assert.True(grabar);
            }));
        }

        internal static ConfiguracionServicioTelefonia.ConfigLinea LineaFenbenia() => new ConfiguracionServicioTelefonia.ConfigLinea
            { GUID = Guid.NewGuid(), Extension = "1200", TipoLinea = "Servicio_Telefonia.Drivers_Lineas.LineaFenbenia" };

        /// <summary>The messages in the FSK frames of a line's log ("FSK hex mark volume").</summary>
        internal static IEnumerable<object> Tramas(string log) => log.Split('\n').Where(l => l.StartsWith("FSK ")).Select(l =>
        {
            string hex = l.Split(' ')[1];
            List<byte> cuerpo = new List<byte>();
            bool escape = false;
            for (int i = 2; i < hex.Length - 2; i += 2)
            {
                byte b = Convert.ToByte(hex.Substring(i, 2), 16);
                if (b == Protocolo.Trama.DLE)
                    escape = true;
                else
                {
                    cuerpo.Add(escape ? (byte)(b ^ 0x20) : b);
                    escape = false;
                }
            }
            return Protocolo.Trama.Decodificar(cuerpo.ToArray());
        }).Where(m => m != null);
    }
}
