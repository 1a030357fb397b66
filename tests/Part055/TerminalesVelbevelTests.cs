using System;
using System.Linq;
using BD;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;
using PAComun.ConfiguracionRecursosXML;
using PAComun.ServicioTelefonia;
using PAServidor.Tests.Part012;
using Xunit;

namespace PAServidor.Tests.Part055
{
    /// <summary>A Velbevel terminal that talks DTMF with a LineaVelbevel, played through the SIP stand-in's far end.</summary>
    [Collection("Part055")]
    public class TerminalesVelbevelTests : IDisposable
    {
        private const int Puerto = ServicioTelefoniaTests.PuertoBase;
        private const string Tonos = "D1234567890*#ABC";
        private readonly int _Zona, _Terminal;

        public TerminalesVelbevelTests()
        {
            ServicioTelefoniaTests.Iniciar(c => c.Lineas.Add(ServicioTelefoniaTests.Linea("LineaVelbevel", "1300")));
            _Zona = TerminalesIPTests.Crear(new PLA_Zona { Nombre = "Habitación Velbevel", IDTipoZona = 1, IDPadre = 1 });
            _Terminal = TerminalesIPTests.Crear(new REC_Recurso { Nombre = "Terminal Velbevel", IDTipoRecurso = -5, IDZona = _Zona,
                Configuracion = new Terminal { TipoTerminal = Terminal.TipoModeloTerminal.CenterComM, Telefono = "2971" }.Serializar() });
        }

        public void Dispose()
        {
            Remoto.Remoto_Colgar(Puerto, 3, 0);
            TerminalesFSKTests.Borrar(_Zona, _Terminal);
            ServicioTelefoniaTests.Iniciar();
        }

        /// <summary>A frame with its two checksum digits (the sum of the tones' values, '*' and '#' 13, as the terminal counts it).</summary>
        private static string Trama(string tonos, int inicial = 0)
        {
            int ch = inicial + tonos.Sum(c => c == '*' || c == '#' ? 13 : Tonos.IndexOf(c));
            ch = (324 - ch % 100) % 100;
            return tonos + (ch % 10 == 0 ? (ch + 90) % 100 : ch).ToString("D2");
        }

        private static string Hex(params byte[] datos) => string.Concat(datos.Select(b => "" + Tonos[b >> 4] + Tonos[b & 15]));

        /// <summary>Waits until the line has sent the tones of a request after those already answered, then answers it.</summary>
        private static void Contestar(ref int vistos, string peticion, int largo, string respuesta)
        {
            string tonos = "";
            int desde = vistos;
            Assert.True(Programa.Esperar(() =>
            {
                tonos = string.Concat(Remoto.Enviado(Puerto).Split('\n').Where(l => l.StartsWith("DTMF ")).Select(l => l[5]));
                int i = tonos.IndexOf(peticion, desde);
                return i >= 0 && tonos.Length >= i + largo;
            }, 15000), peticion + " not seen in " + tonos);
            vistos = tonos.Length;
            foreach (char c in respuesta)
                Remoto.Remoto_DTMF(Puerto, (byte)c, 80);
        }

        // A Velbevel terminal calls; the line asks its CIU, the log's occupancy and its records, then clears the log
        // (minutes since reset); ATVelbevelProcesarDatos gives each record to the line, and a button record raises the
        // room's alarm for the terminal.
        [Fact]
        public void TerminalLlama_DescargaElLogYUnBotonCreaLaAlarma()
        {
            Sonda sonda = Sonda.Escuchar(typeof(CrearAlarma));
            string antes = Remoto.Enviado(Puerto);
            int vistos = antes.Split('\n').Count(l => l.StartsWith("DTMF "));
            Remoto.Remoto_Llamar(Puerto, "2971", "sip:1300@127.0.0.1");

            Contestar(ref vistos, "D0", 2, Trama("D#111129712222", 1));
            Contestar(ref vistos, "D#3", 9, Trama("D*" + Hex(7)));
            Contestar(ref vistos, "D#3", 9, Trama("D*" + Hex(0xFF, 0, 0, 0, 0, 0, 5)));
            Contestar(ref vistos, "D#3", 9, Trama("D*" + Hex(0, 10)));

            CrearAlarma alarma = sonda.Esperar<CrearAlarma>(a => a.IDTerminalOrigen == _Terminal, 15000);
            Assert.NotNull(alarma);
            Assert.Equal(_Zona, alarma.Aviso.IDZona);
            Assert.InRange(alarma.Aviso.FechaCreacion, DateTime.Now.AddMinutes(-6), DateTime.Now.AddMinutes(-4));
            Assert.True(Programa.Esperar(() => Remoto.Enviado(Puerto).Substring(antes.Length).Contains("BYE"), 15000));
        }
    }
}
