/*
 * Drives the phone service's staff lines from end to end. Each test starts the service with the
 * lines it needs and plays the calling or called party over the remote link on PuertoBase, or on
 * PuertoBase+60 for the DECT 500 test. It sends the events the voice, coding and terminal services
 * would send, then checks the events the lines raise, caught by Sonda listeners, and the text each
 * line sends to its far end. Marcar stores a per-port offset in the static _Visto table, so Nuevo
 * and HaEnviado only see text sent after it. Tests that need database rows create them first and
 * delete them in a finally block, so later tests start from the same data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BD;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;
using PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert;
using PAComun.ServicioAlarmas;
using PAComun.ServicioTelefonia;
using PAComun.ServicioVoz;
using PAServidor.Tests.Part012;
using VoIP;
using Xunit;
using static PAServidor.Tests.Part055.ServicioTelefoniaTests;
using ATLinea = Servicio_Telefonia.ATLinea;
using Servicio = Servicio_Telefonia.Servicio_Telefonia;

namespace PAServidor.Tests.Part055
{
    /// <summary>
    /// The lines that call staff and answer voice-menu calls. The test plays the far end of each line
    /// (part 012's engine stand-in) and the voice service (056, behind its licence): it answers SVPeticionMensajeVoz.
    /// </summary>
    [Collection("Part055")]
    public class LlamadasPersonalTests
    {
        /// <summary>Starts the service with these lines (ports PuertoBase, PuertoBase+1, ...), all registered.</summary>
        private static List<ATLinea> IniciarCon(Action<ConfiguracionServicioTelefonia> ajustar, params ConfiguracionServicioTelefonia.ConfigLinea[] lineas)
        {
            // The given lines are added before ajustar runs, so ajustar sees them and can change
            // other settings; ajustar may be null. Line i gets port PuertoBase + i, so the first
            // line passed is the one a test reaches on PuertoBase.
            Servicio servicio = Iniciar(c => { c.Lineas.AddRange(lineas); ajustar?.Invoke(c); });
            List<ATLinea> creadas = Lineas(servicio);
            // Waits until the service has built exactly as many lines as were passed and each
            // reports Registrada, since every caller places calls right after this returns.
            Assert.True(Programa.Esperar(() => creadas.Count == lineas.Length && creadas.All(l => l.Registrada)));
            for (int i = 0; i < lineas.Length; i++)
                Remoto.Enviado(PuertoBase + i); // what earlier tests left in the log
            return creadas;
        }

        /// <summary>What the line on that port has sent since the last read (Remoto.Enviado keeps all).</summary>
        private static readonly Dictionary<int, int> _Visto = new Dictionary<int, int>();
        /// <summary>
        /// Returns the part of the port's log past the offset Marcar stored; a port never marked
        /// has offset 0 and yields the whole log. Example: a 120-character log with offset 80 gives
        /// its last 40 characters; a log shorter than the offset is returned whole instead of
        /// making Substring throw.
        /// </summary>
        private static string Nuevo(int puerto)
        {
            string todo = Remoto.Enviado(puerto);
            _Visto.TryGetValue(puerto, out int desde);
            return todo.Length >= desde ? todo.Substring(desde) : todo;
        }
        /// <summary>
        /// Stores the log's current length as the port's offset. _Visto is static, so an offset
        /// outlives the test that set it; each test here that reads Nuevo or HaEnviado calls Marcar
        /// after IniciarCon, so it starts from its own text.
        /// </summary>
        private static void Marcar(int puerto) => _Visto[puerto] = Remoto.Enviado(puerto).Length;
        /// <summary>
        /// Polls Nuevo until it contains texto or ms milliseconds pass (5000 by default) and
        /// returns Programa.Esperar's result, so callers can assert on it or pass a longer wait.
        /// </summary>
        private static bool HaEnviado(int puerto, string texto, int ms = 5000) => Programa.Esperar(() => Nuevo(puerto).Contains(texto), ms);

        /// <summary>The voice service's answer: the audio (n bytes of 8 kHz 16-bit PCM) of a request.</summary>
        private static void Responder(SVPeticionMensajeVoz p, int n) =>
            Programa.Servidor.EnviarEvento(null, new SVRespuestaAudioGenerado
            {
                Referencia = p.GUID, Encolar = p.Encolar, Repetir = p.Repetir, Texto = p.Mensaje,
                Audio = new MensajeAudio { Formato = new FormatoAudio(8000, false, 16), Datos = new byte[n] }
            });

        // Asked for the prerecorded prompts, the service answers with every line type's prompts.
        [Fact]
        public void SolicitarMensajesPregrabados_RespondeConLosDeCadaTipoDeLinea()
        {
            Iniciar();
            Sonda sonda = Sonda.Escuchar(typeof(SVRespuestaMensajesPregrabados));

            Programa.Servidor.EnviarEvento(null, new SVSolicitarMensajesPregrabados());

            // Waits for an answer holding prompt 9999, passing over any other
            // SVRespuestaMensajesPregrabados the listener catches.
            SVRespuestaMensajesPregrabados r = sonda.Esperar<SVRespuestaMensajesPregrabados>(e => e.Mensajes.Any(m => m.IDMensaje == 9999));
            Assert.NotNull(r);
            Assert.Equal("Mensaje de prueba de sonido", r.Mensajes.First(m => m.IDMensaje == 9999).Texto);
            // More than five distinct IDs shows the answer holds prompts beyond the test prompt,
            // gathered from several line types.
            Assert.True(r.Mensajes.Select(m => m.IDMensaje).Distinct().Count() > 5);
        }

        // LineaTest says its Mensaje on answer; audio for a request it no longer awaits is not
        // played; '#' is answered with DTMF 1.
        [Fact]
        public void LineaTest_DiceSuMensajeYRespondeAlaAlmohadilla()
        {
            IniciarCon(null, Linea("LineaTest", "1991"));
            Sonda voz = Sonda.Escuchar(typeof(SVPeticionMensajeVoz));
            // Marked after IniciarCon, so the checks for 200 OK and AUDIO below see only this
            // call's output.
            Marcar(PuertoBase);

            // Extension 2958 calls the line's SIP address; answering, the line asks the voice
            // service to speak its message.
            Remoto.Remoto_Llamar(PuertoBase, "2958", "sip:1991@127.0.0.1");

            SVPeticionMensajeVoz p = voz.Esperar<SVPeticionMensajeVoz>(e => e.Mensaje == "Prueba de llamada");
            Assert.NotNull(p);
            Assert.True(HaEnviado(PuertoBase, "200 OK"));
            // Sent before the real answer, so by the time AUDIO 320 shows up, this audio would
            // already have been played if the line accepted it; 160 bytes differ from 320, so the
            // two can be told apart in the log.
            Responder(new SVPeticionMensajeVoz { Mensaje = "otra" }, 160); // a request the line never made
            Responder(p, 320);
            // A SILENCIO 500 command is expected right before the audio's byte count; 320 bytes at
            // 8000 samples of 2 bytes per second is 20 ms.
            Assert.True(HaEnviado(PuertoBase, "SILENCIO 500\nAUDIO 320\n"));
            // Nuevo is still measured from Marcar, so this covers everything the line sent during
            // the call.
            Assert.DoesNotContain("AUDIO 160", Nuevo(PuertoBase));

            Remoto.Remoto_DTMF(PuertoBase, (byte)'#', 80);
            Assert.True(HaEnviado(PuertoBase, "DTMF 1 2000"));
            // Ends the call from the far side; nothing is checked after it.
            Remoto.Remoto_Colgar(PuertoBase, (int)LineaVoIP.CallEndReason.EndedByRemoteUser, 0);
        }

        // A free LineaLlamar dials sip:<PrefijoSaliente><ext>@<IPCentral> with the call text as caller ID and
        // answers Correcto; answered, it reports Descolgada and says the long text; key 1 accepts the alarm and bridges to
        // the calling line (ConversacionIniciada); hung up by line, the conversation ends.
        [Fact]
        public void EfectuarLlamada_LlamaDiceElTextoYConElUnoAceptaYConecta()
        {
            // MensajeAlarma and PrefijoSaliente are set on top of the two lines: LineaLlamar on
            // PuertoBase dials out, and LineaTest on PuertoBase+1 only serves as the call's
            // LineaOrigen.
            List<ATLinea> lineas = IniciarCon(c => { c.MensajeAlarma = true; c.PrefijoSaliente = "0"; }, Linea("LineaLlamar", "1111"), Linea("LineaTest", "1991"));
            ATLinea terminal = lineas[1];
            // The bridged conversation reports this value as ExtensionTerminal, because the call
            // names this line as LineaOrigen.
            terminal.UltimoTelefono = "2050";
            Sonda respuestas = Sonda.Escuchar(typeof(RespuestaLlamada)), progreso = Sonda.Escuchar(typeof(ProgresoLlamada)),
                voz = Sonda.Escuchar(typeof(SVPeticionMensajeVoz)), aceptacion = Sonda.Escuchar(typeof(GenerarAceptacion)),
                conversacion = Sonda.Escuchar(typeof(ConversacionIniciada), typeof(ConversacionFinalizada));
            // Only the dialing line's port is read below.
            Marcar(PuertoBase);
            Guid id = Guid.NewGuid();

            Programa.Servidor.EnviarEvento(null, new EfectuarLlamada
            {
                Extensiones = { new EfectuarLlamada.ExtensionLlamada("2961", false) }, IDLlamada = id, IDAviso = 55001, LineaOrigen = terminal.GUID,
                TextoLlamada = "Hab 12", TextoLargo = "Alarma en la habitación 12", Tipo = EfectuarLlamada.TipoLlamada.Simple
            });

            // Correcto, together with the LineaLlamar's GUID as IDLinea, shows the free line took
            // the call at once instead of queuing it.
            RespuestaLlamada r = respuestas.Esperar<RespuestaLlamada>(e => e.IDLlamada == id);
            Assert.Equal(RespuestaLlamada.ResultadoLlamada.Correcto, r.Resultado);
            Assert.Equal(lineas[0].GUID, r.IDLinea);
            // PrefijoSaliente "0" plus extension "2961" gives the user 02961; TextoLlamada "Hab
            // 12" fills both De: and Texto:.
            Assert.True(HaEnviado(PuertoBase, "INVITE sip:02961@127.0.0.1 De:Hab 12 Texto:Hab 12"));

            // Answering on the far end makes the line report Descolgada with the call's IDAviso
            // and ask for TextoLargo to be spoken, not TextoLlamada.
            Remoto.Remoto_Descolgar(PuertoBase);
            Assert.NotNull(progreso.Esperar<ProgresoLlamada>(e => e.IDLinea == lineas[0].GUID && e.Accion == ProgresoLlamada.TipoAccion.Descolgada && e.IDAviso == 55001));
            SVPeticionMensajeVoz p = voz.Esperar<SVPeticionMensajeVoz>(e => e.Mensaje == "Alarma en la habitación 12");
            Assert.NotNull(p);
            // 160000 bytes at 16000 bytes per second (8000 samples of 2 bytes) gives the 5 s.
            Responder(p, 160000); // 5 s
            Assert.True(HaEnviado(PuertoBase, "AUDIO 160000"));

            // Key 1 is the acceptance: it raises GenerarAceptacion for aviso 55001 and bridges
            // DECT extension 2961 with the origin line's 2050.
            Remoto.Remoto_DTMF(PuertoBase, (byte)'1', 80);
            GenerarAceptacion a = aceptacion.Esperar<GenerarAceptacion>(e => e.Aceptacion.IDAviso == 55001);
            Assert.NotNull(a);
            ConversacionIniciada ci = conversacion.Esperar<ConversacionIniciada>(e => e.IDAviso == 55001);
            Assert.Equal("2961", ci.ExtensionDECT);
            Assert.Equal("2050", ci.ExtensionTerminal);

            // Hanging up by IDLinea, not IDLlamada, must both send BYE to the far end and end the
            // conversation for the same aviso.
            Programa.Servidor.EnviarEvento(null, new ColgarLlamada { IDLinea = lineas[0].GUID });
            Assert.True(HaEnviado(PuertoBase, "BYE"));
            Assert.Equal("2961", conversacion.Esperar<ConversacionFinalizada>(e => e.IDAviso == 55001)?.ExtensionDECT);
        }

        // Queue: with the only line busy, a call is answered En_cola; hanging up the first by call ID
        // while it rings frees the line, and the 5 s timer dials the queued one.
        [Fact]
        public void ColgarLlamada_PorIDLlamadaCuelgaYLaEncoladaSeMarca()
        {
            // A single LineaLlamar, so a second call finds no free line.
            IniciarCon(null, Linea("LineaLlamar", "1111"));
            Sonda respuestas = Sonda.Escuchar(typeof(RespuestaLlamada));
            Marcar(PuertoBase);
            Guid primera = Guid.NewGuid(), segunda = Guid.NewGuid();

            Programa.Servidor.EnviarEvento(null, new EfectuarLlamada { Extensiones = { new EfectuarLlamada.ExtensionLlamada("2962", false) }, IDLlamada = primera, TextoLlamada = "Hab 1" });
            Assert.Equal(RespuestaLlamada.ResultadoLlamada.Correcto, respuestas.Esperar<RespuestaLlamada>(e => e.IDLlamada == primera)?.Resultado);
            // No PrefijoSaliente is set in this test, so the extension is dialed as it is.
            Assert.True(HaEnviado(PuertoBase, "INVITE sip:2962@127.0.0.1"));
            Programa.Servidor.EnviarEvento(null, new EfectuarLlamada { Extensiones = { new EfectuarLlamada.ExtensionLlamada("2963", false) }, IDLlamada = segunda, TextoLlamada = "Hab 2" });
            // While the first call is still ringing, the second is answered En_cola instead of
            // Correcto.
            Assert.Equal(RespuestaLlamada.ResultadoLlamada.En_cola, respuestas.Esperar<RespuestaLlamada>(e => e.IDLlamada == segunda)?.Resultado);

            // Hanging up by IDLlamada has to find the ringing call on its line and free that line.
            Programa.Servidor.EnviarEvento(null, new ColgarLlamada { IDLlamada = primera });
            Assert.True(HaEnviado(PuertoBase, "BYE"));
            // The 12 s wait leaves room for the 5 s queue timer before the queued call's INVITE.
            Assert.True(HaEnviado(PuertoBase, "INVITE sip:2963@127.0.0.1", 12000));
            Programa.Servidor.EnviarEvento(null, new ColgarLlamada { IDLlamada = segunda });
            // Counts log lines equal to BYE since Marcar: one for each call, the first and the
            // dequeued second.
            Assert.True(Programa.Esperar(() => Nuevo(PuertoBase).Split('\n').Count(x => x == "BYE") == 2));
        }

        // A DECT calls LineaAsignar and keys a worker's personal code: the handset is assigned to them; called again,
        // '*' asks for their pending codings (there are: it says so) and '#' confirms: the handset is freed.
        [Fact]
        public void LineaAsignar_AsignaElDECTAlCodigoYLoLibera()
        {
            // A person with PIN 5570 and a handset whose NSerie 2970 is the extension that calls;
            // both IDs are deleted in finally.
            int persona = TerminalesIPTests.Crear(new PAC_Persona { NombreCompleto = "Auxiliar 2970", PIN = "5570" });
            int dect = TerminalesIPTests.Crear(new REC_Recurso { Nombre = "DECT 2970", IDTipoRecurso = -1, NSerie = "2970" });
            // Reads IDPersona through a new context on each call, so every check sees the current
            // row rather than an entity cached by an earlier context.
            int? Asignada() { using (BDDataContext dc = new BDDataContext()) return dc.REC_Recursos.Single(x => x.ID == dect).IDPersona; }
            try
            {
                List<ATLinea> lineas = IniciarCon(null, Linea("LineaAsignar", "1555"));
                Sonda voz = Sonda.Escuchar(typeof(SVPeticionMensajePregrabado)), consulta = Sonda.Escuchar(typeof(ConsultarCodificacionPendientePersona));

                // The call comes from 2970, the handset's NSerie, which lets the line tell which
                // resource to assign.
                Remoto.Remoto_Llamar(PuertoBase, "2970", "sip:1555@127.0.0.1");
                Assert.NotNull(voz.Esperar<SVPeticionMensajePregrabado>(e => e.IDMensaje == 1001)); // key your code
                // Keying the PIN 5570 picks the person to assign.
                foreach (char c in "5570")
                    Remoto.Remoto_DTMF(PuertoBase, (byte)c, 80);
                Assert.NotNull(voz.Esperar<SVPeticionMensajePregrabado>(e => e.IDMensaje == 1003)); // assigned
                Assert.Equal(persona, Asignada());
                Remoto.Remoto_Colgar(PuertoBase, (int)LineaVoIP.CallEndReason.EndedByRemoteUser, 0);
                // Waits for SIP_REPOSO before calling again, so the second call meets an idle line
                // rather than the first call still ending.
                Assert.True(Programa.Esperar(() => lineas[0].Estado == LineaVoIP.EstadoLinea.SIP_REPOSO));

                Remoto.Remoto_Llamar(PuertoBase, "2970", "sip:1555@127.0.0.1");
                Assert.NotNull(voz.Esperar<SVPeticionMensajePregrabado>(e => e.IDMensaje == 1001));
                // Star asks for the assigned person's pending codings; the query names that person
                // as IDPersonal.
                Remoto.Remoto_DTMF(PuertoBase, (byte)'*', 80);
                ConsultarCodificacionPendientePersona c1 = consulta.Esperar<ConsultarCodificacionPendientePersona>(e => e.IDPersonal == persona);
                Assert.NotNull(c1);
                // The reply is matched to the query by Referencia = c1.GUID; CodificacionPendiente
                // leads to prompt 1007 and leaves the handset assigned until '#' is keyed.
                Programa.Servidor.EnviarEvento(null, new RespuestaConsultaCodificacion { Referencia = c1.GUID, Resultado = RespuestaConsultaCodificacion.ResultadoConsulta.CodificacionPendiente });
                Assert.NotNull(voz.Esperar<SVPeticionMensajePregrabado>(e => e.IDMensaje == 1007)); // pending codings: '#' confirms
                Assert.Equal(persona, Asignada());
                Remoto.Remoto_DTMF(PuertoBase, (byte)'#', 80);
                Assert.NotNull(voz.Esperar<SVPeticionMensajePregrabado>(e => e.IDMensaje == 1004)); // freed
                Assert.Null(Asignada());
                Remoto.Remoto_Colgar(PuertoBase, (int)LineaVoIP.CallEndReason.EndedByRemoteUser, 0);
            }
            finally
            {
                // The resource row holds the person's ID in IDPersona, so it is deleted before the
                // person.
                using (BDDataContext dc = new BDDataContext())
                {
                    dc.ExecuteCommand("DELETE FROM REC_Recursos WHERE ID = {0}", dect);
                    dc.ExecuteCommand("DELETE FROM PAC_Personas WHERE ID = {0}", persona);
                }
            }
        }

        // LineaConsulta offers what the licence allows (none here: only the temperature, 4); 4 and a room's
        // extension ask the room's terminal its temperature (ConsultarDatoTerminal), the answer is said, then it hangs up.
        [Fact]
        public void LineaConsulta_DiceLaTemperaturaDeLaHabitacion()
        {
            // The terminal's configuration is serialized from a Terminal object whose Telefono
            // 2972 is the room number keyed later.
            int terminal = TerminalesIPTests.Crear(new REC_Recurso { Nombre = "Terminal 2972", IDTipoRecurso = -5,
                Configuracion = new PAComun.ConfiguracionRecursosXML.Terminal { TipoTerminal = PAComun.ConfiguracionRecursosXML.Terminal.TipoModeloTerminal.FENBENIA, Telefono = "2972" }.Serializar() });
            try
            {
                IniciarCon(null, Linea("LineaConsulta", "1666"));
                Sonda voz = Sonda.Escuchar(typeof(SVPeticionMensajeVoz)), consulta = Sonda.Escuchar(typeof(ConsultarDatoTerminal));
                Marcar(PuertoBase);

                // The caller 2973 is not the terminal's number; it only opens the menu.
                Remoto.Remoto_Llamar(PuertoBase, "2973", "sip:1666@127.0.0.1");
                SVPeticionMensajeVoz opciones = voz.Esperar<SVPeticionMensajeVoz>();
                // The spoken menu must name the temperature and, compared in lower case, offer no
                // clocking option.
                Assert.Contains("temperatura", opciones.Mensaje);
                Assert.DoesNotContain("fichar", opciones.Mensaje.ToLower());
                Remoto.Remoto_DTMF(PuertoBase, (byte)'4', 80);
                Assert.NotNull(voz.Esperar<SVPeticionMensajeVoz>(e => e.Mensaje == "Teclee el npmero de habitacion"));
                // Keying 2972 is expected to find the terminal by its Telefono and send
                // ConsultarDatoTerminal with its ID.
                foreach (char c in "2972")
                    Remoto.Remoto_DTMF(PuertoBase, (byte)c, 80);
                ConsultarDatoTerminal c1 = consulta.Esperar<ConsultarDatoTerminal>(e => e.IDTerminal == terminal);
                Assert.Equal(ConsultarDatoTerminal.TipoConsulta.TemperaturaAmbiente, c1.Consulta);

                // The reply carries 44 * 128 = 5632, and the spoken text must start with
                // Temperatura 22, so this raw value is said as 22.
                Programa.Servidor.EnviarEvento(null, new RespuestaDatoTerminal { Referencia = c1.GUID, Respuesta = RespuestaDatoTerminal.TipoRespuesta.Correcto, Valor = 44 * 128 });
                SVPeticionMensajeVoz dicho = voz.Esperar<SVPeticionMensajeVoz>(e => e.Mensaje.StartsWith("Temperatura 22"));
                Assert.NotNull(dicho);
                // Once the audio for the result is delivered, the line is expected to hang up on
                // its own with BYE.
                Responder(dicho, 320);
                Assert.True(HaEnviado(PuertoBase, "BYE"));
            }
            finally
            {
                using (BDDataContext dc = new BDDataContext())
                    dc.ExecuteCommand("DELETE FROM REC_Recursos WHERE ID = {0}", terminal);
            }
        }

        // A worker's DECT calls LineaConsulta and is served the worked-hours query (3, behind the licence: started here
        // as the line starts it): today's hours (1 minute) are said as today's, not the year's (4 h more).
        [Fact]
        public void LineaConsulta_HorasTrabajadasDiceLasDeHoyComoDeHoy()
        {
            int persona = TerminalesIPTests.Crear(new PAC_Persona { NombreCompleto = "Auxiliar 2974" });
            // Today's punches from midnight; the year's others on 1 January (next year's, counted nowhere, on that day).
            DateTime n = DateTime.Now, enero = new DateTime(n.Year + (n.DayOfYear == 1 ? 1 : 0), 1, 1);
            using (BDDataContext dc = new BDDataContext())
            {
                // The worker row uses the person's ID as IDPersona, and the punches below use that
                // same ID as IDTrabajador.
                dc.TRA_Trabajadors.InsertOnSubmit(new TRA_Trabajador { IDPersona = persona, NombreCompleto = "Auxiliar 2974" });
                // Worked example: on 15 March, enero is 1 January of this year; punches at 08:00
                // and 12:00 on it make 4 h for the year, and 00:00 and 00:01 today make 1 minute
                // for today.
                foreach (DateTime fecha in new[] { enero.AddHours(8), enero.AddHours(12), n.Date, n.Date.AddMinutes(1) })
                    dc.PREA_Fichajes.InsertOnSubmit(new PREA_Fichaje { IDTrabajador = persona, Fecha = fecha, Deshabilitado = false });
                dc.SubmitChanges();
            }
            // The handset 2974 belongs to the person through IDPersona, so a call from 2974
            // identifies the worker.
            int dect = TerminalesIPTests.Crear(new REC_Recurso { Nombre = "DECT 2974", IDTipoRecurso = -1, NSerie = "2974", IDPersona = persona });
            try
            {
                List<ATLinea> lineas = IniciarCon(null, Linea("LineaConsulta", "1666"));
                Sonda voz = Sonda.Escuchar(typeof(SVPeticionMensajeVoz));
                Marcar(PuertoBase);

                Remoto.Remoto_Llamar(PuertoBase, "2974", "sip:1666@127.0.0.1");
                // The menu prompt confirms the line is in its menu before the hours query is
                // started through reflection.
                Assert.NotNull(voz.Esperar<SVPeticionMensajeVoz>(e => e.Mensaje.Contains("temperatura")));
                // ConsultorHorasTrabajadas is a non-public type nested in the line's class; a new
                // instance receives the line through OnIniciar. No keys are pressed afterwards, so
                // the line's own state fields are not set here.
                Type consultor = lineas[0].GetType().GetNestedType("ConsultorHorasTrabajadas", System.Reflection.BindingFlags.NonPublic);
                consultor.GetMethod("OnIniciar").Invoke(Activator.CreateInstance(consultor), new object[] { lineas[0] });
                SVPeticionMensajeVoz dicho = voz.Esperar<SVPeticionMensajeVoz>(e => e.Mensaje.StartsWith("Trabajador Auxiliar 2974"));
                Assert.NotNull(dicho);
                // Expects today's 1 minute, not the year's 4 h 1 min, within the spoken text; the
                // message is shown on failure.
                Assert.True(dicho.Mensaje.Contains("hoy 0 horas y 1 minutos"), dicho.Mensaje);
                Responder(dicho, 320);
                Assert.True(HaEnviado(PuertoBase, "BYE"));
            }
            finally
            {
                using (BDDataContext dc = new BDDataContext())
                {
                    dc.ExecuteCommand("DELETE FROM REC_Recursos WHERE ID = {0}", dect);
                    // Rows go handset, punches, worker, then the person whose ID they all hold.
                    dc.ExecuteCommand("DELETE FROM PREA_Fichaje WHERE IDTrabajador = {0}", persona);
                    dc.ExecuteCommand("DELETE FROM TRA_Trabajador WHERE IDPersona = {0}", persona);
                    dc.ExecuteCommand("DELETE FROM PAC_Personas WHERE ID = {0}", persona);
                }
            }
        }

        // A worker calls LineaConsulta to clock in (5, behind the licence: started here as the line starts it), keys
        // their code and an incidence's, and confirms with '*': one clock-in is recorded; a '*' again while the
        // confirmation is said records no other.
        [Fact]
        public void LineaConsulta_FichajeConfirmadoSeGuardaUnaVez()
        {
            int persona = TerminalesIPTests.Crear(new PAC_Persona { NombreCompleto = "Auxiliar 2975", PIN = "5975" });
            int incidencia = TerminalesIPTests.Crear(new PREA_TipoIncidencia { Descripcion = "Entrada 2975", Nombre = "Entrada 2975", Codigo = "75", IDTipoAccion = 1 });
            // Counts punches for this worker and incidence type through a fresh context, so each
            // count sees the current rows.
            int Fichajes() { using (BDDataContext dc = new BDDataContext()) return dc.PREA_Fichajes.Count(x => x.IDTrabajador == persona && x.IDTipoIncidencia == incidencia); }
            try
            {
                ATLinea linea = IniciarCon(null, Linea("LineaConsulta", "1666"))[0];
                Sonda voz = Sonda.Escuchar(typeof(SVPeticionMensajeVoz));

                Remoto.Remoto_Llamar(PuertoBase, "2975", "sip:1666@127.0.0.1");
                Assert.NotNull(voz.Esperar<SVPeticionMensajeVoz>(e => e.Mensaje.Contains("temperatura")));
                // This query takes keys, so unlike the hours test, the line's private
                // _EstadoGeneral is set to CONSULTANDO and _Consultor to the new instance before
                // OnIniciar. The keys below are then expected to reach this consultor.
                const System.Reflection.BindingFlags privado = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
                object consultor = Activator.CreateInstance(linea.GetType().GetNestedType("ConsultorFichaje", System.Reflection.BindingFlags.NonPublic));
                System.Reflection.FieldInfo general = linea.GetType().GetField("_EstadoGeneral", privado);
                // Enum.Parse on the field's own type sets the value by its name.
                general.SetValue(linea, Enum.Parse(general.FieldType, "CONSULTANDO"));
                linea.GetType().GetField("_Consultor", privado).SetValue(linea, consultor);
                consultor.GetType().GetMethod("OnIniciar").Invoke(consultor, new object[] { linea });
                Assert.NotNull(voz.Esperar<SVPeticionMensajeVoz>(e => e.Mensaje == "Teclee el codigo de personal"));
                // 5975 is the person's PIN and 75 the incidence type's Codigo, keyed in that order
                // after each prompt.
                foreach (char c in "5975")
                    Remoto.Remoto_DTMF(PuertoBase, (byte)c, 80);
                Assert.NotNull(voz.Esperar<SVPeticionMensajeVoz>(e => e.Mensaje == "Teclee el codigo de incidencia"));
                foreach (char c in "75")
                    Remoto.Remoto_DTMF(PuertoBase, (byte)c, 80);
                // With both codes accepted, the confirmation names the incidence type Entrada
                // 2975.
                Assert.NotNull(voz.Esperar<SVPeticionMensajeVoz>(e => e.Mensaje.StartsWith("Se va a introducir un fichaje de tipo Entrada 2975")));

                Remoto.Remoto_DTMF(PuertoBase, (byte)'*', 80);
                Assert.NotNull(voz.Esperar<SVPeticionMensajeVoz>(e => e.Mensaje == "El fichaje se ha introducido correctamente"));
                // A second star arrives while the success message is being said. Fichajes() > 1
                // must stay false for 3 s, so a duplicate row fails here, and the count must then
                // be exactly one.
                Remoto.Remoto_DTMF(PuertoBase, (byte)'*', 80);
                Assert.False(Programa.Esperar(() => Fichajes() > 1, 3000));
                Assert.Equal(1, Fichajes());
                Remoto.Remoto_Colgar(PuertoBase, (int)LineaVoIP.CallEndReason.EndedByRemoteUser, 0);
            }
            finally
            {
                using (BDDataContext dc = new BDDataContext())
                {
                    dc.ExecuteCommand("DELETE FROM PREA_Fichaje WHERE IDTrabajador = {0}", persona);
                    dc.ExecuteCommand("DELETE FROM PREA_TipoIncidencia WHERE ID = {0}", incidencia);
                    dc.ExecuteCommand("DELETE FROM PAC_Personas WHERE ID = {0}", persona);
                }
            }
        }

        // A worker's DECT calls LineaAtencionLocalizacion and keys a 6-digit tag: the tag's pending alarms are asked
        // for (ConsultarAlarmasPendientesLocalizacion) and said; the worker (known by the DECT's PIN) keys an action code
        // and the alarm is coded (GenerarCodificacion); the answer is said.
        [Fact]
        public void LineaAtencionLocalizacion_DiceLasAlarmasDelTagYLasCodifica()
        {
            int persona = TerminalesIPTests.Crear(new PAC_Persona { NombreCompleto = "Enfermera 2974", PIN = "5574" });
            // The handset's IDPersona makes calls from 2974 belong to this person, who is expected
            // as the coding's IDPersona.
            int dect = TerminalesIPTests.Crear(new REC_Recurso { Nombre = "DECT 2974", IDTipoRecurso = -1, NSerie = "2974", IDPersona = persona });
            int motivo;
            using (BDDataContext dc = new BDDataContext())
            {
                // An action motive is added by SQL, its ID is read back as the highest with that
                // name, and it is linked to action code 57, the two keys sent later.
                dc.ExecuteCommand("INSERT INTO SBA_TipoMotivoAccions (Nombre, Activo, IDTipoAccion) VALUES ('Atendida 2974', 1, 5)");
                motivo = dc.ExecuteQuery<int>("SELECT MAX(ID) FROM SBA_TipoMotivoAccions WHERE Nombre = 'Atendida 2974'").Single();
                dc.ExecuteCommand("INSERT INTO SAT_TipoMotivoAccions (IDTipoMotivoAccion, Codigo) VALUES ({0}, '57')", motivo);
            }
            try
            {
                IniciarCon(null, Linea("LineaAtencionLocalizacion", "1777"));
                Sonda voz = Sonda.Escuchar(typeof(SVPeticionMensajeVoz), typeof(SVPeticionMensajePregrabado)),
                    consulta = Sonda.Escuchar(typeof(ConsultarAlarmasPendientesLocalizacion)), codificacion = Sonda.Escuchar(typeof(GenerarCodificacion));

                Remoto.Remoto_Llamar(PuertoBase, "2974", "sip:1777@127.0.0.1");
                // Waits for the line's first spoken message before keying the tag.
                Assert.NotNull(voz.Esperar<SVPeticionMensajeVoz>());
                // Six digits; the pending-alarm query is expected to carry them as CodigoTag.
                foreach (char c in "123456")
                    Remoto.Remoto_DTMF(PuertoBase, (byte)c, 80);
                ConsultarAlarmasPendientesLocalizacion c1 = consulta.Esperar<ConsultarAlarmasPendientesLocalizacion>(e => e.CodigoTag == "123456");
                Assert.NotNull(c1);
                // One pending alarm with the person as IDCliente and IDZona 1; the spoken text
                // must hold the person's name, and IDZona comes back as the coding's IDHabitacion.
                Programa.Servidor.EnviarEvento(null, new RespuestaAlarmasPendientesLocalizacion
                {
                    Referencia = c1.GUID,
                    AlarmasPendientesLocalizacion = { new RespuestaAlarmasPendientesLocalizacion.AlarmaPendienteLocalizacion { IDAviso = 55071, IDCliente = persona, IDZona = 1 } }
                });
                Assert.Contains("Enfermera 2974", voz.Esperar<SVPeticionMensajeVoz>(e => e.Mensaje.Contains("Centro"))?.Mensaje);
                Assert.NotNull(voz.Esperar<SVPeticionMensajePregrabado>(e => e.IDMensaje == 2004)); // key the action

                // Keys 5 and 7 form code 57, which SAT_TipoMotivoAccions maps to the motive, whose
                // ID is expected as IDAccion.
                Remoto.Remoto_DTMF(PuertoBase, (byte)'5', 80);
                Remoto.Remoto_DTMF(PuertoBase, (byte)'7', 80);
                GenerarCodificacion g = codificacion.Esperar<GenerarCodificacion>(e => e.Codificacion.IDAviso == 55071);
                Assert.NotNull(g);
                Assert.Equal(motivo, g.Codificacion.IDAccion);
                // IDPersona and IDRecursoMedio come from the calling handset's owner and the
                // handset itself.
                Assert.Equal(persona, g.Codificacion.IDPersona);
                Assert.Equal(dect, g.Codificacion.IDRecursoMedio);
                Assert.Equal(1, g.Codificacion.IDHabitacion);
                Programa.Servidor.EnviarEvento(null, new RespuestaCodificacion { Referencia = g.GUID, Resultado = RespuestaCodificacion.ResultadoCodificacion.OK });
                Assert.NotNull(voz.Esperar<SVPeticionMensajePregrabado>(e => e.IDMensaje == 2011)); // coded
                Remoto.Remoto_Colgar(PuertoBase, (int)LineaVoIP.CallEndReason.EndedByRemoteUser, 0);
            }
            finally
            {
                using (BDDataContext dc = new BDDataContext())
                {
                    // The SAT row refers to the motive's ID, so it is deleted first.
                    dc.ExecuteCommand("DELETE FROM SAT_TipoMotivoAccions WHERE IDTipoMotivoAccion = {0}", motivo);
                    dc.ExecuteCommand("DELETE FROM SBA_TipoMotivoAccions WHERE ID = {0}", motivo);
                    dc.ExecuteCommand("DELETE FROM REC_Recursos WHERE ID = {0}", dect);
                    dc.ExecuteCommand("DELETE FROM PAC_Personas WHERE ID = {0}", persona);
                }
            }
        }

        // A call from a light's extension records an attention of all its room's alarms and is not answered.
        [Fact]
        public void LineaAtencionTronic_AtiendeLaHabitacionDeLaLuzYRechaza()
        {
            int luz;
            using (BDDataContext dc = new BDDataContext())
            {
                // A resource with NSerie LUZ_2214 in zone 1; the call comes from 2214, and the
                // attention's IDHabitacion is expected to be that IDZona.
                REC_Recurso r = new REC_Recurso { Nombre = "Luz 55", IDTipoRecurso = -161, IDZona = 1, NSerie = "LUZ_2214" };
                dc.REC_Recursos.InsertOnSubmit(r);
                dc.SubmitChanges();
                // SubmitChanges fills in the new row's ID, which the finally uses.
                luz = r.ID;
            }
            try
            {
                IniciarCon(null, Linea("LineaAtencionTronic", "1444"));
                Sonda sonda = Sonda.Escuchar(typeof(GenerarAtencion));
                Marcar(PuertoBase);

                Remoto.Remoto_Llamar(PuertoBase, "2214", "sip:1444@127.0.0.1");

                GenerarAtencion g = sonda.Esperar<GenerarAtencion>(e => e.Atencion.IDHabitacion == 1);
                Assert.NotNull(g);
                Assert.True(g.Atencion.AtenderTodo);
                // The call is refused with 603 Decline, and no 200 OK since Marcar shows it was
                // never answered before that.
                Assert.True(HaEnviado(PuertoBase, "603 Decline"));
                Assert.DoesNotContain("200 OK", Nuevo(PuertoBase));
            }
            finally
            {
                using (BDDataContext dc = new BDDataContext())
                    dc.ExecuteCommand("DELETE FROM REC_Recursos WHERE ID = {0}", luz);
            }
        }

        // A DECT 500 dials 1333 and its data (three antenna/level groups, flags: SOS pressed); the line sends the
        // position request and holds the alarm until the answer gives its zone; unanswered, it goes after 2 s unzoned.
        [Fact]
        public void LineaDECT500_PideLaPosicionYEnviaLaAlarmaConSuZona()
        {
            // SaltoEnSIP is switched on for this line type; the DECT 500 is a separate LineaPrueba
            // on PuertoBase+60 with extension 2965.
            IniciarCon(c => c.SaltoEnSIP = true, Linea("LineaDECT500", "1333"));
            Sonda posicion = Sonda.Escuchar(typeof(NotificarPosicionRecurso)), alarmas = Sonda.Escuchar(typeof(CrearAlarma));
            LineaPrueba dect = new LineaPrueba(PuertoBase + 60, "2965");
            try
            {
                // The digits after 1333 carry the handset's data, and the asserts below fix what
                // this string must yield: three groups and a first distance of 6.11 * 30 m, to
                // three decimals.
                Assert.True(dect.Llamar("sip:1333" + "0003" + "0015" + "0027" + "00010" + "@127.0.0.1", "DECT"));
                NotificarPosicionRecurso n = posicion.Esperar<NotificarPosicionRecurso>();
                Assert.NotNull(n);
                Assert.Equal(3, n.Potencias.Count);
                Assert.Equal(6.11f * 30, n.Potencias[0].DistanciaEnMetros, 3);
                // The alarm waits for this reply; IDZona 1 lets it go out with zone 1.
                Programa.Servidor.EnviarEvento(null, new RespuestaPosicionRecurso { Referencia = n.GUID, IDZona = 1 });
                CrearAlarma a = alarmas.Esperar<CrearAlarma>(e => e.ExtensionOrigen == "2965");
                Assert.Equal("Alarma de botón", a.Aviso.Texto);
                Assert.Equal(1, a.Aviso.IDZona);
                Assert.True(dect.Tiene("Colgar EndedByRemoteUser 0")); // the line hangs up 2 s after answering

                // Fall detected (function flag, type 1), no position answer.
                Assert.True(Programa.Esperar(() => dect.Estado == LineaVoIP.EstadoLinea.SIP_REPOSO && Lineas(Programa.Servicio<Servicio>())[0].Estado == LineaVoIP.EstadoLinea.SIP_REPOSO));
                // Taken before dialing, so the elapsed time covers the whole unanswered wait.
                DateTime antes = DateTime.Now;
                Assert.True(dect.Llamar("sip:1333" + "0003" + "2560" + "2560" + "01001" + "@127.0.0.1", "DECT"));
                // This position request is not answered, so the alarm only goes after the line's
                // own wait: without a zone and at least 2 s after dialing.
                Assert.Single(posicion.Esperar<NotificarPosicionRecurso>().Potencias);
                a = alarmas.Esperar<CrearAlarma>(e => e.ExtensionOrigen == "2965");
                Assert.Equal("Alarma de caída", a.Aviso.Texto);
                Assert.Null(a.Aviso.IDZona);
                Assert.True((DateTime.Now - antes).TotalSeconds >= 2);
            }
            finally
            {
                // Runs whatever the outcome, so the extra line on PuertoBase+60 is finished before
                // the next test.
                dect.Finalizar();
            }
        }
    }
}
