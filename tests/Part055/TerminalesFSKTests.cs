/*
 * Integration tests that drive a Fenbenia terminal over FSK against the telephony service's
 * Fenbenia line: the constructor restarts telephony with that line and stores a zone and a
 * terminal, and Dispose undoes both. Each test moves the SIP side through Remoto (calling in,
 * answering the line's INVITE) and plays the terminal with Contestar, which watches the frames the
 * line has sent and answers each new request with a scripted reply. Outcomes are read from server
 * events caught by the shared Sonda, from the database, or from the frames themselves. Text
 * positions in the sent log, taken before each step, keep one step's traffic apart from earlier
 * traffic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BD;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;
using PAComun.ConfiguracionRecursosXML;
using PAComun.ServicioTelefonia;
using PAServidor.Tests.Part012;
using Xunit;

namespace PAServidor.Tests.Part055
{
    /// <summary>A Fenbenia terminal that talks FSK with a LineaFenbenia, played through the SIP stand-in's far end.</summary>
    [Collection("Part055")]
    public class TerminalesFSKTests : IDisposable
    {
        /// <summary>
        /// Static and lazy, so one Sonda over the two event types the tests wait for is built on
        /// first use and then shared by every test instance of the class.
        /// </summary>
        private static readonly Lazy<Sonda> _Sonda = new Lazy<Sonda>(() => Sonda.Escuchar(typeof(CrearAlarma), typeof(RespuestaDatoTerminal)));
        private const int Puerto = ServicioTelefoniaTests.PuertoBase;
        private int _Zona, _Terminal;

        public TerminalesFSKTests()
        {
            // Telephony is restarted with the Fenbenia line added; Dispose restarts it without the
            // configuration callback.
            ServicioTelefoniaTests.Iniciar(c => c.Lineas.Add(TeleprogramacionTests.LineaFenbenia()));
            _Zona = TerminalesIPTests.Crear(new PLA_Zona { Nombre = "Habitación FSK", IDTipoZona = 1, IDPadre = 1 });
            // Telefono "2970" is the number the tests call in from, the number whose INVITE they
            // wait for, and the IDTerminal and NumSerie that Causa reports.
            _Terminal = TerminalesIPTests.Crear(new REC_Recurso { Nombre = "Terminal FSK", IDTipoRecurso = -5, IDZona = _Zona,
                Configuracion = new Terminal { TipoTerminal = Terminal.TipoModeloTerminal.Fenbenia, Telefono = "2970" }.Serializar() });
        }

        public void Dispose()
        {
            // Drops any firmware update still queued for the terminal before the terminal is
            // deleted.
            Programa.Servidor.EnviarEvento(null, new EliminarActualizacionFirmware { IDTerminales = { _Terminal } });
            Remoto.Remoto_Colgar(Puerto, 3, 0);
            Borrar(_Zona, _Terminal);
            ServicioTelefoniaTests.Iniciar();
        }

        /// <summary>Closes the zone's live notices and deletes the terminal and its zone.</summary>
        internal static void Borrar(int zona, int terminal)
        {
            using (BDDataContext dc = new BDDataContext())
            {
                // Notice triggers go first because their subquery finds the zone's notices; both
                // are closed with Vivo = 0 and not deleted.
                dc.ExecuteCommand("UPDATE SBA_DisparoAvisos SET Vivo = 0 WHERE IDAviso IN (SELECT ID FROM SBA_Avisos WHERE IDZona = {0})", zona);
                dc.ExecuteCommand("UPDATE SBA_Avisos SET Vivo = 0 WHERE IDZona = {0}", zona);
                // The download rows and then the resource are deleted before the zone, so no
                // deleted row is still pointed at by IDRecurso or IDZona.
                dc.ExecuteCommand("DELETE FROM SAT_TerminalUltimaDescargas WHERE IDRecurso = {0}", terminal);
                dc.ExecuteCommand("DELETE FROM REC_Recursos WHERE ID = {0}", terminal);
                dc.ExecuteCommand("DELETE FROM PLA_Zonas WHERE ID = {0}", zona);
            }
        }

        /// <summary>Plays the terminal: answers each new request that the line sends with the reply of its kind (RespuestaX
        /// for PeticionX) until the condition holds; the line's FSK receiver is only on after its first retry.</summary>
        private static bool Contestar(Func<bool> hecho, params object[] respuestas)
        {
            // Maps each request type name to how many of them the line had sent when the last
            // answer went out; only requests beyond that count get an answer.
            Dictionary<string, int> vistas = new Dictionary<string, int>();
            // The request type is found by naming convention alone: RespuestaCausa maps to
            // PeticionCausa.
            string Peticion(object r) => r.GetType().Name.Replace("Respuesta", "Peticion");
            // Parses the whole sent log on every poll and counts frames of that request type.
            int Vistas(object r) => TeleprogramacionTests.Tramas(Remoto.Enviado(Puerto)).Count(m => m.GetType().Name == Peticion(r));
            // The baseline is taken before answering anything, so requests sent earlier, for
            // example in an earlier test, are never answered. If two replies map to the same
            // request, they share one counter and only the first listed one is sent.
            foreach (object r in respuestas)
                vistas[Peticion(r)] = Vistas(r);
            // Polls every 50 ms for up to 25 s.
            for (DateTime fin = DateTime.Now.AddSeconds(25); DateTime.Now < fin; System.Threading.Thread.Sleep(50))
            {
                foreach (object r in respuestas)
                {
                    int n = Vistas(r);
                    // Sends one reply per poll however much the count has grown: with a baseline
                    // of 3 and a count of 5, one reply goes out and the baseline becomes 5.
                    if (n > vistas[Peticion(r)])
                    {
                        vistas[Peticion(r)] = n;
                        byte[] trama = Protocolo.Trama.Codificar(r, true);
                        Remoto.Remoto_FSK(Puerto, trama, trama.Length);
                    }
                }
                // The condition is checked after each answering sweep, so a reply sent in this
                // sweep can already have satisfied it.
                if (hecho())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// An empty event list gives a cause with no events, which is how the session-only call in
        /// the second test is answered.
        /// </summary>
        private static Protocolo.RespuestaCausa Causa(params Protocolo.Evento[] eventos) => new Protocolo.RespuestaCausa
            { IDTerminal = 2970, NumSerie = 2970, VersionTerminal = 0x0109, FechaTerminal = DateTime.Now, Eventos = eventos.ToList() };

        // A terminal calls in; the line asks its cause, the cause carries a button alarm: CrearAlarma goes out for
        // the terminal and its zone, and the terminal's last download is written.
        [Fact]
        public void TerminalLlama_CausaConAlarmaDeBoton_CreaLaAlarmaYAnotaLaDescarga()
        {
            Sonda sonda = _Sonda.Value;
            Remoto.Remoto_Llamar(Puerto, "2970", "sip:1200@127.0.0.1");
            Protocolo.Evento boton = new Protocolo.Evento { Origen = Protocolo.Origen.Evento_Alarma_Boton, Flags = Protocolo.FlagsEvento.Adicion, Fecha = DateTime.Now, DatosEvento = new byte[8] };
            CrearAlarma alarma = null;

            // Each new PeticionCausa is answered with the button event until a CrearAlarma for
            // this terminal arrives, each wait lasting up to 100 ms. The sent log is the assertion
            // message, so it shows on failure.
            Assert.True(Contestar(() => (alarma = sonda.Esperar<CrearAlarma>(a => a.IDTerminalOrigen == _Terminal, 100)) != null, Causa(boton)), Remoto.Enviado(Puerto));
            Assert.Equal(_Zona, alarma.Aviso.IDZona);
            Assert.Equal("2970", alarma.ExtensionOrigen);
            // The download row is written asynchronously, so it is polled for.
            Assert.True(Programa.Esperar(() =>
            {
                using (BDDataContext dc = new BDDataContext())
                    return dc.SAT_TerminalUltimaDescargas.Any(x => x.IDRecurso == _Terminal);
            }));
        }

        // A ConsultarDatoTerminal for a terminal the line last spoke with makes the line dial it and send a
        // PeticionConsultarDato; the terminal's RespuestaConsultarDato comes back as RespuestaDatoTerminal.
        [Fact]
        public void ConsultarDato_LaLineaLlamaAlTerminalYDevuelveLaRespuesta()
        {
            Sonda sonda = _Sonda.Value;
            int visto = Remoto.Enviado(Puerto).Length;
            Remoto.Remoto_Llamar(Puerto, "2970", "sip:1200@127.0.0.1");
            // Answers the whole session until a BYE appears after the marker, which leaves this
            // terminal as the one the line last spoke with.
            Assert.True(Contestar(() => Remoto.Enviado(Puerto).Substring(visto).Contains("BYE"), Causa(), new Protocolo.RespuestaNumEventos(), new Protocolo.RespuestaHora { Hora = DateTime.Now },
                new Protocolo.RespuestaPonerEnHora(), new Protocolo.RespuestaNumPruebas(), new Protocolo.RespuestaFinalizarLlamada()), Remoto.Enviado(Puerto));

            ConsultarDatoTerminal consulta = new ConsultarDatoTerminal { IDTerminal = _Terminal, Consulta = ConsultarDatoTerminal.TipoConsulta.Estado };
            visto = Remoto.Enviado(Puerto).Length;
            Programa.Servidor.EnviarEvento(null, consulta);
            // Only the text sent after the new marker is searched, so the INVITE of the first call
            // cannot match.
            Assert.True(Programa.Esperar(() => Remoto.Enviado(Puerto).Substring(visto).Contains("INVITE sip:2970@127.0.0.1"), 10000), Remoto.Enviado(Puerto));
            // Answering the call is what starts the line's FSK requests.
            Remoto.Remoto_Descolgar(Puerto);
            RespuestaDatoTerminal dato = null;
            // The reply is matched to this query by its Referencia being the query's GUID, and
            // Resultado 33 must come back as Valor.
            Assert.True(Contestar(() => (dato = sonda.Esperar<RespuestaDatoTerminal>(r => r.Referencia == consulta.GUID, 100)) != null,
                new Protocolo.RespuestaConsultarDato { Correcto = 1, Resultado = 33 }), Remoto.Enviado(Puerto));
            Assert.Equal(RespuestaDatoTerminal.TipoRespuesta.Correcto, dato.Respuesta);
            Assert.Equal(33, dato.Valor);
        }

        // ActualizarFirmware queues the terminal's update; the 10 s pass hands it to the free FSK line, which dials
        // the terminal and, once answered, sends the image of its model (SAT_Firmwares) in 128-byte PeticionEscribirFirmware
        // frames from address 0x10000.
        [Fact]
        public void ActualizarFirmware_LaLineaLlamaYEnviaLaImagenPorFSK()
        {
            int tipo = (int)Terminal.TipoModeloTerminal.Fenbenia;
            // A 256-byte ramp is used only when no image is stored for the model. Any stored image
            // is kept and used as the expected data instead.
            byte[] imagen = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();
            bool propia = false;
            using (BDDataContext dc = new BDDataContext())
            {
                SAT_Firmware fw = dc.SAT_Firmwares.FirstOrDefault(x => x.IDTipoTerminal == tipo);
                if (fw != null)
                    imagen = fw.Firmware.ToArray();
                else
                {
                    dc.SAT_Firmwares.InsertOnSubmit(new SAT_Firmware { IDTipoTerminal = tipo, Firmware = imagen });
                    dc.SubmitChanges();
                    // Marks the image as inserted here, so that finally deletes only what this
                    // test added.
                    propia = true;
                }
            }
            try
            {
                int visto = Remoto.Enviado(Puerto).Length;
                Programa.Servidor.EnviarEvento(null, new ActualizarFirmware { IDTerminales = { _Terminal } });
                Assert.True(Programa.Esperar(() => Remoto.Enviado(Puerto).Substring(visto).Contains("INVITE sip:2970@127.0.0.1"), 25000), Remoto.Enviado(Puerto));
                Remoto.Remoto_Descolgar(Puerto);
                Protocolo.PeticionEscribirFirmware trama = null;
                // Waits for the first firmware write frame after the marker and checks its address
                // and its first 128 bytes against the image.
                Assert.True(Programa.Esperar(() => (trama = TeleprogramacionTests.Tramas(Remoto.Enviado(Puerto).Substring(visto)).OfType<Protocolo.PeticionEscribirFirmware>().FirstOrDefault()) != null, 10000), Remoto.Enviado(Puerto));
                Assert.Equal(0x10000u, trama.Direccion);
                Assert.Equal(imagen.Take(128), trama.Datos);
            }
            finally
            {
                if (propia)
                    using (BDDataContext dc = new BDDataContext())
                        dc.ExecuteCommand("DELETE FROM SAT_Firmwares WHERE IDTipoTerminal = {0}", tipo);
            }
        }

        // The terminal acknowledges the image's last frame again while the line already asks it to validate the image:
        // the repeat is not taken for one more frame, and the validated image is then programmed (Grabar).
        [Fact]
        public void ActualizarFirmware_AcuseRepetidoTrasLaUltimaTramaNoLaDesborda()
        {
            ConImagen(() =>
            {
                // Single() holds because the constructor configured exactly one line.
                Servicio_Telefonia.ATLinea linea = ServicioTelefoniaTests.Lineas(Programa.Servicio<Servicio_Telefonia.Servicio_Telefonia>()).Single();
                int visto = Remoto.Enviado(Puerto).Length;
                Programa.Servidor.EnviarEvento(null, new ActualizarFirmware { IDTerminales = { _Terminal } });
                Assert.True(Programa.Esperar(() => Remoto.Enviado(Puerto).Substring(visto).Contains("INVITE sip:2970@127.0.0.1"), 25000), Remoto.Enviado(Puerto));
                Remoto.Remoto_Descolgar(Puerto);
                Protocolo.RespuestaEscribirFirmware acuse = new Protocolo.RespuestaEscribirFirmware { Correcto = 1 };
                // Acknowledges every write frame until the line's state text shows it is waiting
                // for the validation reply.
                Assert.True(Contestar(() => linea.TextoEstado == "RXVALIDARFW", acuse), Remoto.Enviado(Puerto));

                Protocolo.RespuestaOperacionFirmware validado = new Protocolo.RespuestaOperacionFirmware { Correcto = 1 };
                // A second acknowledgement of the last frame and the validation reply are sent
                // back to back, without waiting for a request in between.
                foreach (byte[] trama in new[] { Protocolo.Trama.Codificar(acuse, true), Protocolo.Trama.Codificar(validado, true) })
                    Remoto.Remoto_FSK(Puerto, trama, trama.Length);
                // Validation requests keep being answered until a Grabar operation appears, which
                // shows the repeated acknowledgement did not move the transfer past the image.
                Assert.True(Contestar(() => TeleprogramacionTests.Tramas(Remoto.Enviado(Puerto).Substring(visto)).OfType<Protocolo.PeticionOperacionFirmware>()
                    .Any(p => p.Operacion == Protocolo.OperacionFirmware.Grabar), validado), Remoto.Enviado(Puerto));
            });
        }

        /// <summary>Runs the case with a 128-byte image of the Fenbenia model stored, put there for it (and then removed)
        /// when the model has none.</summary>
        internal static void ConImagen(Action caso)
        {
            // An image inserted here is 128 zero bytes, one write frame. An image already stored
            // for the model is left as it is, whatever its size.
            int tipo = (int)Terminal.TipoModeloTerminal.Fenbenia;
            bool propia = false;
            using (BDDataContext dc = new BDDataContext())
                if (!dc.SAT_Firmwares.Any(x => x.IDTipoTerminal == tipo))
                {
                    dc.SAT_Firmwares.InsertOnSubmit(new SAT_Firmware { IDTipoTerminal = tipo, Firmware = new byte[128] });
                    dc.SubmitChanges();
                    propia = true;
                }
            try
            {
                caso();
            }
            finally
            {
                // Deletion runs even when the case fails, and only for an image this method
                // inserted.
                if (propia)
                    using (BDDataContext dc = new BDDataContext())
                        dc.ExecuteCommand("DELETE FROM SAT_Firmwares WHERE IDTipoTerminal = {0}", tipo);
            }
        }
    }
}
