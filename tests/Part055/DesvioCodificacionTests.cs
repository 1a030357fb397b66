/*
 * Tests two telephony flows end to end against the running service and database: diverting an
 * alarm call to another extension, and the coding line that attends and codes alarms. Each test
 * seeds rows, starts the service with Iniciar, plays the far end of the lines with Remoto calls,
 * raises bus events through Programa.Servidor.EnviarEvento, and waits for the outcome in a line's
 * log or a Sonda probe. Every log check reads only what came after a recorded length, so traffic
 * already on that port cannot satisfy it. The finally blocks remove or restore each seeded row, so
 * a failing test still leaves the shared database as it found it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BD;
using PAComun.ConfiguracionRecursosXML;
using PAComun.ServicioAlarmas;
using PAComun.ServicioIntegracionDravavio;
using PAComun.ServicioTelefonia;
using PAComun.ServicioVoz;
using PAServidor.Tests.Part012;
using PGNucleo;
using VoIP;
using Xunit;
using static PAServidor.Tests.Part055.ServicioTelefoniaTests;
using ATLinea = Servicio_Telefonia.ATLinea;
using Servicio = Servicio_Telefonia.Servicio_Telefonia;

namespace PAServidor.Tests.Part055
{
    /// <summary>
    /// The alarm diversion line and the coding line. The test plays the far end of each line
    /// (part 012's engine stand-in), the alarm service (it answers the coding queries) and the boards.
    /// </summary>
    [Collection("Part055")]
    public class DesvioCodificacionTests
    {
        /// <summary>Whether the line on that port sends the text (after the first 'desde' characters of its log).</summary>
        private static bool HaEnviado(int puerto, int desde, string texto, int ms = 5000) =>
            Programa.Esperar(() => Remoto.Enviado(puerto).Substring(desde).Contains(texto), ms);


        /// <summary>
        /// Runs one raw SQL command in a context of its own. The {0}-style placeholders are filled
        /// from p, which is how the cleanup code passes IDs and the saved configuration text back
        /// in.
        /// </summary>
        private static void Sql(string sql, params object[] p)
        {
            using (BDDataContext dc = new BDDataContext())
                dc.ExecuteCommand(sql, p);
        }

        // Alarm calls for a MEDIP terminal (-200, at the Dravavio gateway's SIP address) and a Norlador (-50, at
        // IPCentral) go out on the diversion line. An alarm being called through (the terminal's alarm line and the staff call
        // of the same notice, joined) is diverted: the line dials sip:<ExtensionDestino>@<IPDestino> and, answered, takes
        // the staff call over from the alarm line.
        [Fact]
        public void DesviarAlarma_LlamaAlDestinoYSeUneALaLlamada_YLlamaATerminalesMEDIPyNorlador()
        {
            // The terminal gets Telefono 2984, so its alarm call is expected later as "INVITE
            // 2984" on the alarm line.
            int terminal = TerminalesIPTests.Crear(new REC_Recurso { Nombre = "Terminal 2984", IDTipoRecurso = -5,
                Configuracion = new Terminal { TipoTerminal = Terminal.TipoModeloTerminal.FENBENIA, Telefono = "2984" }.Serializar() });
            int medip = TerminalesIPTests.Crear(new REC_Recurso { Nombre = "MEDIP 2981", IDTipoRecurso = -200, Configuracion = new TerminalMEDIP { ExtensionSIP = "2981" }.Serializar() });
            int norlador = TerminalesIPTests.Crear(new REC_Recurso { Nombre = "Norlador 2982", IDTipoRecurso = -50, Configuracion = new Terminal_Norlador { Telefono = "2982" }.Serializar() });
            // Keeps service 16's raw configuration text, or null when it has no row, so the
            // finally block can put back exactly what was there.
            string dravavio;
            using (BDDataContext dc = new BDDataContext())
                dravavio = dc.PGT_Servicios.FirstOrDefault(x => x.ID == 16 && x.Tipo == 0)?.Configuracion;
            // When service 16 has no stored configuration, this falls back to a new default
            // object, so the write below always has something to store.
            ConfiguracionServicioDravavio cfg = PGConfiguracion.LeerDeBD(typeof(ConfiguracionServicioDravavio), PGConfiguracion.TipoConfiguracion.Servicio, 16) as ConfiguracionServicioDravavio ?? new ConfiguracionServicioDravavio();
            cfg.IPSIPDravavio = "127.0.0.1";
            cfg.EscribirEnBD(PGConfiguracion.TipoConfiguracion.Servicio, 16);
            try
            {
                // The lines are created in this order on consecutive ports, which the port mapping
                // below depends on.
                Servicio servicio = Iniciar(c => c.Lineas.AddRange(new[] { Linea("LineaLlamar", "1111"), Linea("LineaVozNX0015", "1334"), Linea("LineaDesvioAlarma", "1800") }));
                List<ATLinea> lineas = Lineas(servicio);
                Assert.True(Programa.Esperar(() => lineas.Count == 3 && lineas.All(l => l.Registrada)));
                // Port PuertoBase + i belongs to the i-th configured line: 0 is LineaLlamar, 1 is
                // the alarm line and 2 is the diversion line.
                int llamar = PuertoBase, alarma = PuertoBase + 1, desvio = PuertoBase + 2;
                // One starting offset per port. desde[i] is the part of that port's log to skip,
                // so every later check sees only this test's traffic.
                int[] desde = { Remoto.Enviado(llamar).Length, Remoto.Enviado(alarma).Length, Remoto.Enviado(desvio).Length };

                // Both terminals' alarm calls have to go out on the diversion line (port desvio),
                // each one to its own URI.
                foreach ((int id, string uri) in new[] { (medip, "sip:2981@127.0.0.1"), (norlador, "sip:2982@127.0.0.1") })
                {
                    Programa.Servidor.EnviarEvento(null, new EfectuarLlamadaAlarma { IDAviso = 55300, IDLlamada = Guid.NewGuid(), IDTerminalesLlamada = { id } });
                    Assert.True(HaEnviado(desvio, desde[2], "INVITE " + uri + " De:1800 Texto:Alarma"));
                    // The far end hangs up and the test waits for the line to go idle, so the next
                    // terminal's call finds it free.
                    Remoto.Remoto_Colgar(desvio, (int)LineaVoIP.CallEndReason.EndedByRemoteUser, 0);
                    Assert.True(EnReposo(lineas[2]));
                    // Moves the offset past this call's traffic, so the next search on the
                    // diversion line starts clean.
                    desde[2] = Remoto.Enviado(desvio).Length;
                }

                // The terminal's alarm call, answered; the staff call of the same notice, answered, joins it.
                Programa.Servidor.EnviarEvento(null, new EfectuarLlamadaAlarma { IDAviso = 55301, IDLlamada = Guid.NewGuid(), IDTerminalesLlamada = { terminal } });
                // The terminal's alarm call goes out on the alarm line (1334) to the terminal's
                // own number, not on the diversion line.
                Assert.True(HaEnviado(alarma, desde[1], "INVITE 2984 De:1334 Texto:ALARMA"));
                Remoto.Remoto_Descolgar(alarma);
                // Uses the same IDAviso, 55301, as the alarm call, which is what lets the service
                // join the staff call to that alarm line.
                Programa.Servidor.EnviarEvento(null, new EfectuarLlamada { Extensiones = { new EfectuarLlamada.ExtensionLlamada("2985", false) }, IDLlamada = Guid.NewGuid(),
                    IDAviso = 55301, LineaOrigen = lineas[1].GUID, TextoLlamada = "Hab 2984", Tipo = EfectuarLlamada.TipoLlamada.Simple });
                Assert.True(HaEnviado(llamar, desde[0], "INVITE sip:2985@127.0.0.1"));
                Remoto.Remoto_Descolgar(llamar);
                // Keeps feeding 160-byte frames into the staff call until one reaches the alarm
                // line. This proves the two calls are joined before the diversion starts.
                Assert.True(Programa.Esperar(() => { Remoto.Remoto_Audio(llamar, new byte[160], 160); return Remoto.Enviado(alarma).Substring(desde[1]).Contains("AUDIO 160"); }));

                // The diversion names the notice, 55301, so it applies to the joined pair set up
                // above. It dials ExtensionDestino at IPDestino.
                Programa.Servidor.EnviarEvento(null, new DesviarAlarma { IDAviso = 55301, ExtensionDestino = "2986", IPDestino = "127.0.0.1" });
                Assert.True(HaEnviado(desvio, desde[2], "INVITE sip:2986@127.0.0.1 De:1800"));
                Remoto.Remoto_Descolgar(desvio);
                // Waits for the diversion line's _EnConexion flag, so the audio check below runs
                // only once the takeover is in place.
                Assert.True(Programa.Esperar(() => (bool)Campo(lineas[2], "_EnConexion")));
                // Restarts the alarm line's offset here, so the next check covers only the audio
                // sent after the takeover.
                desde[1] = Remoto.Enviado(alarma).Length;
                // A 320-byte frame tells the new audio apart from the 160-byte frames sent
                // earlier. It must reach the diversion line and not the alarm line.
                Remoto.Remoto_Audio(llamar, new byte[320], 320);
                Assert.True(HaEnviado(desvio, desde[2], "AUDIO 320"));
                Assert.DoesNotContain("AUDIO", Remoto.Enviado(alarma).Substring(desde[1]));

                // The far end hangs up all three calls, so every line returns to idle before the
                // cleanup runs.
                foreach (int puerto in new[] { desvio, llamar, alarma })
                    Remoto.Remoto_Colgar(puerto, (int)LineaVoIP.CallEndReason.EndedByRemoteUser, 0);
                Assert.True(lineas.All(EnReposo));
            }
            finally
            {
                // Deletes the row when it did not exist before, and otherwise puts back the saved
                // configuration text unchanged.
                if (dravavio == null)
                    Sql("DELETE FROM PGT_Servicios WHERE ID = 16 AND Tipo = 0");
                else
                    Sql("UPDATE PGT_Servicios SET Configuracion = {0} WHERE ID = 16 AND Tipo = 0", dravavio);
                // Removes the three resources that were created. Their IDs were already assigned
                // before the try block, so this runs even when the test fails early.
                Sql("DELETE FROM REC_Recursos WHERE ID IN ({0}, {1}, {2})", terminal, medip, norlador);
            }
        }

        // A call to LineaCodificar (1900 among the default lines) from a room's attention phone (-61 under a board)
        // attends all the board's alarms (GenerarAtencion). The board's CODIFICARONLINE makes a free LineaCodificar call the
        // board, which, answered, asks for the pending codings of the zone and person given. A worker's DECT keys the room:
        // the pending codings are asked for (ConsultarCodificacionPendiente); with an alarm pending, the bed and action keyed
        // code it (GenerarCodificacion).
        [Fact]
        public void LineaCodificar_LlamaALaPlacaAtiendeYCodificaLoTecleado()
        {
            // The worker's PIN, 5587, and the DECT's NSerie, 2987, match the digits and the
            // calling extension used later in this test.
            int persona = TerminalesIPTests.Crear(new PAC_Persona { NombreCompleto = "Auxiliar 2987", PIN = "5587" });
            int dect = TerminalesIPTests.Crear(new REC_Recurso { Nombre = "DECT 2987", IDTipoRecurso = -1, NSerie = "2987", IDPersona = persona });
            int habitacion = TerminalesIPTests.Crear(new PLA_Zona { Nombre = "Habitación 5587", IDTipoZona = 1, IDPadre = 1 });
            // telefono is created only inside the board's using block, so it starts at 0 to give
            // the finally block a definite value.
            int motivo, telefono = 0;
            using (BDDataContext dc = new BDDataContext())
            {
                // Inserts the action reason with code '58'. MAX(ID) picks the newest row with this
                // name, which is the one just inserted.
                dc.ExecuteCommand("INSERT INTO SBA_TipoMotivoAccions (Nombre, Activo, IDTipoAccion) VALUES ('Atendida 2987', 1, 5)");
                motivo = dc.ExecuteQuery<int>("SELECT MAX(ID) FROM SBA_TipoMotivoAccions WHERE Nombre = 'Atendida 2987'").Single();
                // Code '58' is what the DTMF keys '5' then '8' spell later. GenerarCodificacion
                // must then carry motivo as its IDAccion.
                dc.ExecuteCommand("INSERT INTO SAT_TipoMotivoAccions (IDTipoMotivoAccion, Codigo) VALUES ({0}, '58')", motivo);
            }
            try
            {
                // Starts the service with its default lines. The probes below are set up only
                // after that.
                Iniciar();
                Sonda consultas = Sonda.Escuchar(typeof(ConsultarCodificacionPendiente)), codificaciones = Sonda.Escuchar(typeof(GenerarCodificacion), typeof(GenerarAtencion)),
                    voz = Sonda.Escuchar(typeof(SVPeticionMensajePregrabado));
                // The coding line is the 13th default line, index 12, so it sits on PuertoBase +
                // 12. desde skips whatever that port already logged.
                int linea = PuertoBase + 12, desde = Remoto.Enviado(linea).Length;
                using (PlacaNX0015 placa = TerminalesIPTests.Conectar())
                {
                    Assert.NotNull(placa.Recibir("PONER_HORA"));
                    List<ATLinea> lineas = Lineas(Programa.Servicio<Servicio>()); // the board's first connection restarts the service
                    REC_Recurso tablero;
                    using (BDDataContext dc = new BDDataContext())
                        tablero = dc.REC_Recursos.Single(x => x.Nombre == "Placa 55" && x.IDTipoRecurso == -44);
                    Assert.True(Programa.Esperar(() => lineas.Count == 16 && lineas[12].Registrada));

                    // An attention phone (-61) under the board with extension 2988. A call from
                    // 2988 to 1900 is then tied to this board.
                    telefono = TerminalesIPTests.Crear(new REC_Recurso { Nombre = "Teléfono 2988", IDTipoRecurso = -61, IDRecursoPadre = tablero.ID, Configuracion = new TelefonoAtencion { Extension = "2988" }.Serializar() });
                    Remoto.Remoto_Llamar(linea, "2988", "sip:1900@127.0.0.1");
                    GenerarAtencion atencion = codificaciones.Esperar<GenerarAtencion>();
                    Assert.True(atencion.Atencion.AtenderTodo);
                    // The attention carries the board as its terminal and the board's zone as its
                    // room.
                    Assert.Equal(new int?[] { tablero.ID, tablero.IDZona }, new int?[] { atencion.Atencion.IDTerminal, atencion.Atencion.IDHabitacion });
                    // The line's pick-up ends with a prompt: each call is hung up only then, or its pick-up would run into the next call's.
                    Assert.NotNull(voz.Esperar<SVPeticionMensajePregrabado>());
                    Remoto.Remoto_Colgar(linea, (int)LineaVoIP.CallEndReason.EndedByRemoteUser, 0);
                    Assert.True(EnReposo(lineas[12]));

                    // The board asks for online coding for person and zone. The line then has to
                    // call out, because it is free after the hang-up above.
                    placa.Enviar("CODIFICARONLINE", ("IDAviso", 55401), ("IDPersona", persona), ("IDZona", tablero.IDZona));
                    Assert.True(HaEnviado(linea, desde, "INVITE sip:2055@127.0.0.1 De:1900 Texto:CODIFICAR"));
                    Remoto.Remoto_Descolgar(linea);
                    // Once the outgoing call is answered, the pending-codings query must carry the
                    // person and zone the board sent.
                    Assert.NotNull(consultas.Esperar<ConsultarCodificacionPendiente>(e => e.IDPersona == persona && e.IDZona == tablero.IDZona));
                    Assert.NotNull(voz.Esperar<SVPeticionMensajePregrabado>());
                    Remoto.Remoto_Colgar(linea, (int)LineaVoIP.CallEndReason.EndedByRemoteUser, 0);
                    Assert.True(EnReposo(lineas[12]));
                }

                // The DECT's extension, 2987, matches its NSerie, which is how the DECT is later
                // reported as IDRecursoMedio.
                Remoto.Remoto_Llamar(linea, "2987", "sip:1900@127.0.0.1");
                Assert.NotNull(voz.Esperar<SVPeticionMensajePregrabado>(e => e.IDMensaje == 2001)); // the room
                // Each char is cast to its character code and sent as one DTMF key.
                foreach (char c in "5587")
                    Remoto.Remoto_DTMF(linea, (byte)c, 80);
                ConsultarCodificacionPendiente consulta = consultas.Esperar<ConsultarCodificacionPendiente>(e => e.IDPersona == persona);
                // The keyed digits must lead to the room created above, not to the board's zone.
                Assert.Equal(habitacion, consulta.IDZona);
                // Replying to consulta.GUID with CodificacionPendiente is what moves the call on
                // to the bed prompt. Any other result would not reach 2002.
                Programa.Servidor.EnviarEvento(null, new RespuestaConsultaCodificacion { Referencia = consulta.GUID, Resultado = RespuestaConsultaCodificacion.ResultadoConsulta.CodificacionPendiente });
                Assert.NotNull(voz.Esperar<SVPeticionMensajePregrabado>(e => e.IDMensaje == 2002)); // the bed
                // Key '1' becomes Cama = 1 in the coding checked below.
                Remoto.Remoto_DTMF(linea, (byte)'1', 80);
                Assert.NotNull(voz.Esperar<SVPeticionMensajePregrabado>(e => e.IDMensaje == 2004)); // the action
                Remoto.Remoto_DTMF(linea, (byte)'5', 80);
                Remoto.Remoto_DTMF(linea, (byte)'8', 80);
                GenerarCodificacion g = codificaciones.Esperar<GenerarCodificacion>();
                // Expected values in order: persona, motivo (from keys 5, 8), the room, bed 1 and
                // the DECT that made the call.
                Assert.Equal(new int?[] { persona, motivo, habitacion, 1, dect }, new int?[] { g.Codificacion.IDPersona, g.Codificacion.IDAccion, g.Codificacion.IDHabitacion, g.Codificacion.Cama, g.Codificacion.IDRecursoMedio });
                Programa.Servidor.EnviarEvento(null, new RespuestaCodificacion { Referencia = g.GUID, Resultado = RespuestaCodificacion.ResultadoCodificacion.OK });
                Assert.NotNull(voz.Esperar<SVPeticionMensajePregrabado>(e => e.IDMensaje == 2010)); // coded
                Remoto.Remoto_Colgar(linea, (int)LineaVoIP.CallEndReason.EndedByRemoteUser, 0);
            }
            finally
            {
                // Deletes the SAT row that points at motivo before the SBA row itself.
                Sql("DELETE FROM SAT_TipoMotivoAccions WHERE IDTipoMotivoAccion = {0}", motivo);
                Sql("DELETE FROM SBA_TipoMotivoAccions WHERE ID = {0}", motivo);
                // The DECT goes before the person its IDPersona points at.
                Sql("DELETE FROM REC_Recursos WHERE ID IN ({0}, {1})", dect, telefono);
                Sql("DELETE FROM PLA_Zonas WHERE ID = {0}", habitacion);
                Sql("DELETE FROM PAC_Personas WHERE ID = {0}", persona);
            }
        }
    }
}
