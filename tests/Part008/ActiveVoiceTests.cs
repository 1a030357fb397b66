/*
 * Covers two uses of the voice control's interop. The first test builds the `_DirectSSEvents`
 * event provider over a connection point made by the test. It checks that each added handler is
 * advised as its own sink with its own cookie, and that removing a handler unadvises only that
 * sink. The second test restarts the voice service with its SAPI4 voice active and sends a spoken
 * message request through the server. It then waits on a probe for the generated-audio response
 * and checks its format and byte length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using ACTIVEVOICEPROJECTLib;
using PAComun.ServicioVoz;
using PAServidor.Tests;
using PAServidor.Tests.Part056;
using Servicio_VozYSonido;
using Xunit;

namespace PAServidor.Tests.Part008
{
    /// <summary>
    /// Tests in the "ServicioVoz" collection are not run in parallel with one another, so the
    /// shared voice service is restarted by one test at a time.
    /// </summary>
    [Collection("ServicioVoz")]
    public class ActiveVoiceTests
    {
        /// <summary>A connection point (and its container) made by the test, recording what is advised on it.</summary>
        private class PuntoConexion : IConnectionPointContainer, IConnectionPoint
        {
            /// <summary>
            /// Advised sinks keyed by the cookie handed out for them.
            /// </summary>
            public Dictionary<int, _DirectSSEvents> Sumideros { get; } = new Dictionary<int, _DirectSSEvents>();
            /// <summary>
            /// Cookies passed to `Unadvise`, in order.
            /// </summary>
            public List<int> Bajas { get; } = new List<int>();
            /// <summary>
            /// Counter for cookies; it is pre-incremented, so the first sink advised gets 101.
            /// </summary>
            private int _Cookie = 100;

            public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
            {
                // Only `_DirectSSEvents` is offered; any other id fails with the HRESULT the
                // message names.
                if (riid != typeof(_DirectSSEvents).GUID) throw new COMException("CONNECT_E_NOCONNECTION", unchecked((int)0x80040200));
                ppCP = this;
            }
            /// <summary>
            /// The sink must implement `_DirectSSEvents` or the cast throws.
            /// </summary>
            public void Advise(object pUnkSink, out int pdwCookie) { pdwCookie = ++_Cookie; Sumideros.Add(pdwCookie, (_DirectSSEvents)pUnkSink); }
            /// <summary>
            /// The cookie is recorded even if it was never advised; removing an absent key is a
            /// no-op.
            /// </summary>
            public void Unadvise(int dwCookie) { Bajas.Add(dwCookie); Sumideros.Remove(dwCookie); }
            public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) { throw new NotSupportedException(); }
            public void GetConnectionInterface(out Guid pIID) { pIID = typeof(_DirectSSEvents).GUID; }
            public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) { ppCPC = this; }
            public void EnumConnections(out IEnumConnections ppEnum) { throw new NotSupportedException(); }
        }

        // Each handler added gets its own sink helper advised on the _DirectSSEvents connection point; the
        // sink calls it; removing it unadvises that sink only.
        [Fact]
        public void Eventos_CadaManejadorTieneSuSumideroYLaBajaLoDesconecta()
        {
            PuntoConexion punto = new PuntoConexion();
            ComEventInterfaceAttribute atributo = (ComEventInterfaceAttribute)Attribute.GetCustomAttribute(typeof(_DirectSSEvents_Event), typeof(ComEventInterfaceAttribute));
            // The provider is given the connection point object as its container; no connection is
            // made until a handler is added.
            _DirectSSEvents_Event eventos = (_DirectSSEvents_Event)Activator.CreateInstance(atributo.EventProvider, punto);
            List<string> recibidos = new List<string>();
            // The delegate is kept in a variable so the same instance can be removed at the later
            // `-=`.
            _DirectSSEvents_ClickInEventHandler click = (x, y) => recibidos.Add("click " + x + "," + y);
            eventos.ClickIn += click;
            eventos.warning += (w, d, m) => recibidos.Add("aviso " + w + " " + m);

            // Both sinks receive both events. Each sink forwards only to the handler it was
            // advised for, so exactly one "click" and one "aviso" entry result. The list is a
            // copy, so the dictionary is not enumerated directly.
            foreach (_DirectSSEvents s in punto.Sumideros.Values.ToList())
            {
                s.ClickIn(3, 4);
                s.warning(7, "detalle", "mensaje");
            }
            eventos.ClickIn -= click;
            // After the removal only the warning sink remains, and its forwarding of `ClickIn`
            // reaches no handler, so "click 5,6" never appears.
            foreach (_DirectSSEvents s in punto.Sumideros.Values.ToList())
                s.ClickIn(5, 6);

            Assert.Equal(new[] { "click 3,4", "aviso 7 mensaje" }, recibidos);
            // `ClickIn` was added first and so holds cookie 101; the warning handler's sink (102)
            // stays advised.
            Assert.Equal(new[] { 101 }, punto.Bajas);
            Assert.Single(punto.Sumideros);
        }

        // 056's start lists the SAPI4 voice of the control, and with it active a spoken message is
        // audio made through Sapi4Voz.Speech.Generar (the stand-in's silence, 60 ms a character at 11025 Hz).
        [Fact]
        public void VozSAPI4_SeListaYGeneraElAudioDeLaRespuesta()
        {
            // The first start uses the default configuration only to read the voice list; the
            // second start makes the SAPI4 voice the active one.
            ServicioVozTests.Iniciar();
            // `Single` throws unless exactly one voice in the configuration is SAPI4.
            ConfiguracionServicioVoz.Voz sapi4 = Programa.Servicio<ServicioVoz>().MiConfiguracion.Voces.Single(v => v.TipoSapi == ConfiguracionServicioVoz.TipoSAPI.SAPI4);
            ServicioVozTests.Iniciar(sapi4);
            // The probe listens before the request is sent, so the response cannot arrive
            // unobserved.
            Sonda sonda = Sonda.Escuchar(typeof(SVRespuestaAudioGenerado));
            // The message is "Hola " plus 5 hex characters, always 10 characters long. The random
            // part keeps each run's text distinct.
            SVPeticionMensajeVoz peticion = new SVPeticionMensajeVoz { Mensaje = "Hola " + Guid.NewGuid().ToString("N").Substring(0, 5), Cacheable = false, Origen = "127.0.0.1" };

            Programa.Servidor.EnviarEvento(null, peticion);

            // The response is matched to this request by `Referencia` equal to the request's
            // `GUID`.
            SVRespuestaAudioGenerado r = sonda.Esperar<SVRespuestaAudioGenerado>(x => x.Referencia == peticion.GUID);
            Assert.NotNull(r);
            Assert.Equal(new FormatoAudio(11025, false, 16), r.Audio.Formato);
            // 10 characters × 60 ms = 600 ms; 600 × 11025 / 1000 = 6615 samples; × 2 bytes per
            // 16-bit sample = 13230 bytes.
            Assert.Equal(peticion.Mensaje.Length * 60 * 11025 / 1000 * 2, r.Audio.Datos.Length);
        }
    }
}
