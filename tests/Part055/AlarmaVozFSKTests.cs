/*
 * Tests a Fenbenia FSK terminal's calls through the telephony service. The test plays the terminal
 * at the remote SIP end on Puerto, and the carer on Puerto + 1 where needed, and listens to
 * service events through Sonda. Each test creates its own room zone and terminal resource, then
 * restarts telephony with a Fenbenia line plus any extra lines. It answers the line's FSK requests
 * with Contestar, which finds them by re-decoding everything sent since an offset. Dispose hangs
 * up both ends, runs the queued deletes, removes the zone and terminal, and restarts telephony.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BD;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;
using PAComun.ConfiguracionRecursosXML;
using PAComun.ServicioAlarmas;
using PAComun.ServicioTelefonia;
using PAServidor.Tests.Part012;
using Xunit;
using Accesos = PAComun.ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.EstadoConfiguracionAccesos;

namespace PAServidor.Tests.Part055
{
    /// <summary>A FSK terminal's voice alarm bridged to a LineaLlamar, its keypad menu's codings, its
    /// access tables. The test plays the terminal at the SIP stand-in's far end and the alarm service (016).</summary>
    [Collection("Part055")]
    public class AlarmaVozFSKTests : IDisposable
    {
        private const int Puerto = ServicioTelefoniaTests.PuertoBase;
        /// <summary>
        /// The terminal's number: the calls come from it, and parsed as a number it serves as the
        /// terminal ID and serial in every cause reply.
        /// </summary>
        private const string Telefono = "2972";
        private readonly int _Zona, _Terminal;
        /// <summary>
        /// SQL cleanup that tests add for the rows they create; Dispose runs it in order.
        /// </summary>
        private readonly List<string> _Borrar = new List<string>();

        public AlarmaVozFSKTests()
        {
            _Zona = TerminalesIPTests.Crear(new PLA_Zona { Nombre = "Habitación 5572", IDTipoZona = 1, IDPadre = 1 });
            // The terminal is stored with the Fenbenia model and number 2972, the caller ID that
            // Remoto_Llamar uses in the tests.
            _Terminal = TerminalesIPTests.Crear(new REC_Recurso { Nombre = "Terminal FSK 2", IDTipoRecurso = -5, IDZona = _Zona,
                Configuracion = new Terminal { TipoTerminal = Terminal.TipoModeloTerminal.Fenbenia, Telefono = Telefono }.Serializar() });
        }

        public void Dispose()
        {
            Programa.Servidor.EnviarEvento(null, new EliminarActualizacionFirmware { IDTerminales = { _Terminal } });
            Remoto.Remoto_Colgar(Puerto, 3, 0);
            Remoto.Remoto_Colgar(Puerto + 1, 3, 0);
            using (BDDataContext dc = new BDDataContext())
                foreach (string sql in _Borrar)
                    dc.ExecuteCommand(sql);
            TerminalesFSKTests.Borrar(_Zona, _Terminal);
            ServicioTelefoniaTests.Iniciar();
        }

        private static List<Servicio_Telefonia.ATLinea> Iniciar(params string[] otras)
        {
            Servicio_Telefonia.Servicio_Telefonia servicio = ServicioTelefoniaTests.Iniciar(c =>
            {
                c.Lineas.Add(TeleprogramacionTests.LineaFenbenia());
                foreach (string tipo in otras)
                    c.Lineas.Add(ServicioTelefoniaTests.Linea(tipo, "1111"));
            });
            List<Servicio_Telefonia.ATLinea> lineas = ServicioTelefoniaTests.Lineas(servicio);
            // Waits until the service lists the Fenbenia line plus one line per extra type, all
            // registered, before any call is placed.
            Assert.True(Programa.Esperar(() => lineas.Count == 1 + otras.Length && lineas.All(l => l.Registrada)));
            return lineas;
        }

        /// <summary>
        /// Enviado holds everything sent to the remote end so far. Cutting it at desde and decoding
        /// it yields this test's frames only, in order.
        /// </summary>
        private static List<object> Tramas(int desde) => TeleprogramacionTests.Tramas(Remoto.Enviado(Puerto).Substring(desde)).ToList();

        /// <summary>Plays the terminal: each new request of the line (since desde) gets the reply of its kind (RespuestaX for
        /// PeticionX), until the condition holds (60 s at most).</summary>
        private static bool Contestar(int desde, Func<bool> hecho, params object[] respuestas)
        {
            // Counts the frames already considered. Tramas re-decodes from desde on every pass, so
            // without this count each request would be answered again every 50 ms.
            int vistas = 0;
            for (DateTime fin = DateTime.Now.AddSeconds(60); DateTime.Now < fin; System.Threading.Thread.Sleep(50))
            {
                List<object> tramas = Tramas(desde);
                for (; vistas < tramas.Count; vistas++)
                {
                    // Picks the reply whose type name is the request's with Peticion changed to
                    // Respuesta; for example, PeticionHora gets the given RespuestaHora. Requests
                    // with no such reply are skipped but still counted.
                    object r = respuestas.FirstOrDefault(x => x.GetType().Name == tramas[vistas].GetType().Name.Replace("Peticion", "Respuesta"));
                    if (r == null)
                        continue;
                    // Encodes the reply into a frame and plays it into the call as FSK from the
                    // remote end.
                    byte[] trama = Protocolo.Trama.Codificar(r, true);
                    Remoto.Remoto_FSK(Puerto, trama, trama.Length);
                }
                // The condition is checked after each round of replies, so replies sent in this
                // pass can already satisfy it.
                if (hecho())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A one-event cause reply, dated now, with eight zero bytes of event data; causa defaults
        /// to no flags.
        /// </summary>
        private static Protocolo.RespuestaCausa Causa(Protocolo.Origen origen, Protocolo.FlagsEvento flags, Protocolo.FlagsCausa causa = Protocolo.FlagsCausa.Nada) => new Protocolo.RespuestaCausa
        {
            Flags = causa, IDTerminal = uint.Parse(Telefono), NumSerie = uint.Parse(Telefono), VersionTerminal = 0x0109, FechaTerminal = DateTime.Now,
            Eventos = new List<Protocolo.Evento> { new Protocolo.Evento { Origen = origen, Flags = flags, Fecha = DateTime.Now, DatosEvento = new byte[8] } }
        };

        // A button alarm asking for audio (ReqConf) keeps the terminal's call waiting; the alarm service's EfectuarLlamada (LineaOrigen: the
        // FSK line) makes the LineaLlamar dial the carer; answered, it bridges both calls and the FSK line tells the
        // terminal to connect its audio.
        [Fact]
        public void AlarmaDeVoz_LaLineaLlamarLaPuenteaConElTerminal()
        {
            Iniciar("LineaLlamar");
            Sonda sonda = Sonda.Escuchar(typeof(CrearAlarma), typeof(ConversacionIniciada));
            // Length of Enviado before the call, which is the offset from which this test's frames
            // are read.
            int visto = Remoto.Enviado(Puerto).Length;
            Remoto.Remoto_Llamar(Puerto, Telefono, "sip:1200@127.0.0.1");
            CrearAlarma alarma = null;
            // Keeps answering with the button-alarm cause until a CrearAlarma for this terminal
            // appears. Each check waits only 100 ms so the loop keeps serving requests.
            Assert.True(Contestar(visto, () => (alarma = sonda.Esperar<CrearAlarma>(a => a.IDTerminalOrigen == _Terminal, 100)) != null,
                Causa(Protocolo.Origen.Evento_Alarma_Boton, Protocolo.FlagsEvento.Adicion, Protocolo.FlagsCausa.ReqConf)), Remoto.Enviado(Puerto));
            // Because ReqConf was set, the alarm must carry audio.
            Assert.False(alarma.SinAudio);

            int vistoLlamar = Remoto.Enviado(Puerto + 1).Length;
            // LineaOrigen from the alarm ties the outgoing call to the terminal's waiting FSK
            // call; extension 2962 is dialled on Puerto + 1.
            Programa.Servidor.EnviarEvento(null, new EfectuarLlamada
            {
                Extensiones = { new EfectuarLlamada.ExtensionLlamada("2962", false) }, IDLlamada = Guid.NewGuid(), IDAviso = 55072,
                LineaOrigen = alarma.LineaOrigen, TextoLlamada = "Hab 5572", TextoLargo = "Alarma en la habitación 5572", Tipo = EfectuarLlamada.TipoLlamada.Simple
            });
            Assert.True(Programa.Esperar(() => Remoto.Enviado(Puerto + 1).Substring(vistoLlamar).Contains("INVITE sip:2962@127.0.0.1"), 10000), Remoto.Enviado(Puerto + 1));
            Remoto.Remoto_Descolgar(Puerto + 1);

            ConversacionIniciada conversacion = sonda.Esperar<ConversacionIniciada>(e => e.IDAviso == 55072);
            Assert.NotNull(conversacion);
            Assert.Equal(_Terminal, conversacion.IDTerminal);
            // After the bridge the terminal is sent a PeticionControlAudio, and the last such
            // request must say Conectar.
            Assert.True(Contestar(visto, () => Tramas(visto).OfType<Protocolo.PeticionControlAudio>().Any(), new Protocolo.RespuestaControlAudio()), Remoto.Enviado(Puerto));
            Assert.Equal(Protocolo.ControlAudio.Conectar, Tramas(visto).OfType<Protocolo.PeticionControlAudio>().Last().Control);
        }

        // A cause frame with two alarm events (button, then help) raises both alarms, not only the first.
        [Fact]
        public void CausaConDosAlarmas_CreaLasDos()
        {
            Iniciar();
            Sonda sonda = Sonda.Escuchar(typeof(CrearAlarma));
            int visto = Remoto.Enviado(Puerto).Length;
            Remoto.Remoto_Llamar(Puerto, Telefono, "sip:1200@127.0.0.1");
            // The second event is added to the same frame, so both events arrive in one cause
            // reply.
            Protocolo.RespuestaCausa causa = Causa(Protocolo.Origen.Evento_Alarma_Boton, Protocolo.FlagsEvento.Adicion);
            causa.Eventos.Add(new Protocolo.Evento { Origen = Protocolo.Origen.Evento_Alarma_Ayuda, Flags = Protocolo.FlagsEvento.Adicion, Fecha = DateTime.Now, DatosEvento = new byte[8] });
            Assert.True(Contestar(visto, () => sonda.Esperar<CrearAlarma>(a => a.IDTerminalOrigen == _Terminal, 100) != null, causa), Remoto.Enviado(Puerto));
            // A further wait for the terminal's CrearAlarma; the test expects the help event to
            // raise an alarm too.
            Assert.NotNull(sonda.Esperar<CrearAlarma>(a => a.IDTerminalOrigen == _Terminal));
        }

        // A terminal whose call ends its keypad programming (FinProgramacion) is put in coding mode; its menu's coding
        // (PeticionEjecutarCodificacion: action code, carer's PIN) goes out as GenerarCodificacion for its room.
        [Fact]
        public void MenuDelTeclado_EnviaGenerarCodificacion()
        {
            // Action reason with a SAT code '72', inserted below, that matches Codigo 72 in the
            // terminal's request.
            int motivo = TerminalesIPTests.Crear(new SBA_TipoMotivoAccion { Nombre = "Caída 5572", Activo = true, IDTipoAccion = 5 });
            // The carer's PIN 5572 matches Pin 0x5572 in the request, whose hex digits spell the
            // PIN.
            int persona = TerminalesIPTests.Crear(new PAC_Persona { NombreCompleto = "Auxiliar 5572", PIN = "5572", Activo = true });
            using (BDDataContext dc = new BDDataContext())
                dc.ExecuteCommand("INSERT INTO SAT_TipoMotivoAccions (IDTipoMotivoAccion, Codigo) VALUES ({0}, '72')", motivo);
            // Queued for Dispose so that the reason, its code and the person are removed even if
            // an assertion fails.
            _Borrar.AddRange(new[] { "DELETE FROM SAT_TipoMotivoAccions WHERE IDTipoMotivoAccion = " + motivo,
                "DELETE FROM SBA_TipoMotivoAccions WHERE ID = " + motivo, "DELETE FROM PAC_Personas WHERE ID = " + persona });
            Iniciar();
            Sonda sonda = Sonda.Escuchar(typeof(GenerarCodificacion));
            int visto = Remoto.Enviado(Puerto).Length;
            Remoto.Remoto_Llamar(Puerto, Telefono, "sip:1200@127.0.0.1");
            // Supplies replies for the event count, clock reading, clock setting, test count and
            // coding-mode activation, and stops once coding mode has been requested.
            Assert.True(Contestar(visto, () => Tramas(visto).OfType<Protocolo.PeticionActivarModoCodificar>().Any(), Causa(Protocolo.Origen.FinProgramacion, Protocolo.FlagsEvento.Nada),
                new Protocolo.RespuestaNumEventos(), new Protocolo.RespuestaHora { Hora = DateTime.Now }, new Protocolo.RespuestaPonerEnHora(),
                new Protocolo.RespuestaNumPruebas(), new Protocolo.RespuestaActivarModoCodificar()), Remoto.Enviado(Puerto));
            // Leaves time for the RespuestaActivarModoCodificar sent in the last pass to reach the
            // line before the coding request.
            System.Threading.Thread.Sleep(500);

            // The terminal's coding request: node 1, bed 1, action code 72, using PIN 0x5572, with
            // a blank five-byte tag.
            byte[] trama = Protocolo.Trama.Codificar(new Protocolo.PeticionEjecutarCodificacion { Nodo = 1, Tipo = 0, Cama = 1, Codigo = 72, UsarPin = 1, Pin = 0x5572, Tag = new byte[5] }, true);
            Remoto.Remoto_FSK(Puerto, trama, trama.Length);

            // Waits up to 10000 ms for the coding whose medium is this terminal; on failure, the
            // frames since visto are shown.
            GenerarCodificacion codificacion = sonda.Esperar<GenerarCodificacion>(e => e.Codificacion.IDRecursoMedio == _Terminal, 10000);
            Assert.True(codificacion != null, Remoto.Enviado(Puerto).Substring(visto));
            Assert.Equal(motivo, codificacion.Codificacion.IDAccion);
            Assert.Equal(persona, codificacion.Codificacion.IDPersona);
            Assert.Equal(_Zona, codificacion.Codificacion.IDHabitacion);
            // The terminal must also receive a RespuestaEjecutarCodificacion with Resultado 1.
            Assert.True(Programa.Esperar(() => Tramas(visto).OfType<Protocolo.RespuestaEjecutarCodificacion>().Any(r => r.Resultado == 1)), Remoto.Enviado(Puerto));
        }

        // TeleprogramarParametros 9003 queues the access programming; the line dials the terminal and writes each table
        // that has elements (begin, elements, commit); at the end the applied tables are stored as the terminal's.
        [Fact]
        public void Parametro9003_EscribeLasTablasDeAccesoYLasGuarda()
        {
            // Two six-byte tags are stored as AccesosAAplicar in the terminal's configuration,
            // which is what parameter 9003 will send.
            Accesos nuevas = new Accesos { Tags = new Accesos.TablaAcceso(new List<byte[]> { new byte[] { 1, 2, 3, 4, 5, 6 }, new byte[] { 7, 8, 9, 10, 11, 12 } }) };
            using (BDDataContext dc = new BDDataContext())
                dc.ExecuteCommand("UPDATE REC_Recursos SET Configuracion = {0} WHERE ID = {1}", new Terminal { TipoTerminal = Terminal.TipoModeloTerminal.Fenbenia, Telefono = Telefono,
                    ConfiguracionTerminal = new ConfiguracionTerminalFenbenia { ConfiguracionAccesos = { AccesosAAplicar = nuevas } } }.Serializar(), _Terminal);
            Iniciar();
            int visto = Remoto.Enviado(Puerto).Length;

            Programa.Servidor.EnviarEvento(null, new TeleprogramarParametros { IDTerminal = _Terminal,
                ListaParametros = { new TeleprogramarParametros.ParametroTeleprogramacion { IDParametro = 9003, Valor = "" } } });
            // The service has to dial the terminal itself; the 25000 ms wait covers the time for
            // the queued programming to start.
            Assert.True(Programa.Esperar(() => Remoto.Enviado(Puerto).Substring(visto).Contains("INVITE sip:" + Telefono + "@127.0.0.1"), 25000), Remoto.Enviado(Puerto));
            Remoto.Remoto_Descolgar(Puerto);
            ConfiguracionTerminalFenbenia guardada = null;
            // Replies ready-to-transmit with checksum 0x5572 to each table request, 1 to element
            // writes, and to the event count. It stops once the stored configuration shows
            // AccesosAAplicar cleared.
            Assert.True(Contestar(visto, () =>
            {
                using (BDDataContext dc = new BDDataContext())
                    guardada = (ConfiguracionTerminalFenbenia)((Terminal)PAComun.ExtensionBD.LeerConfiguracion(dc.REC_Recursos.Single(x => x.ID == _Terminal))).ConfiguracionTerminal;
                return guardada.ConfiguracionAccesos.AccesosAAplicar == null;
            }, new Protocolo.RespuestaTablaAccesos { Resultado = Protocolo.ResultadoOperacionTablaAccesos.ListoParaTransmitir, ChecksumActual = 0x5572 },
                new Protocolo.RespuestaEscribirElementoAccesos { Resultado = 1 }, new Protocolo.RespuestaNumEventos()), Remoto.Enviado(Puerto));

            // Both tags go out in a single element-write request; Single fails if they were split
            // or repeated.
            Protocolo.PeticionEscribirElementoAccesos escritos = Tramas(visto).OfType<Protocolo.PeticionEscribirElementoAccesos>().Single();
            Assert.Equal(new byte[] { 7, 8, 9, 10, 11, 12 }, escritos.Elementos[1].Datos);
            Assert.Contains(Tramas(visto).OfType<Protocolo.PeticionTablaAccesos>(), p => p.Operacion == Protocolo.OperacionTablaAccesos.CommitWrite && (int)p.Tabla == 4);
            // The checksum the terminal reported is kept with the tables that are now stored as
            // the previous ones.
            Assert.Equal(0x5572, guardada.ConfiguracionAccesos.AccesosAnterior.Tags.Checksum);
        }
    }
}
