using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using PAComun.Clases.Areas.Servicios.Servicio_IntegracionNX1071.ConfiguracionServicio;
using System.Windows.Forms;
using System.Xml.Linq;
using PAComun.Clases.NewSistemaCodificaciones.Eventos;
using PAComun.SistemaAvisos;
using Xunit;

namespace PAServidor.Tests.Part034
{
    [Collection("NX1071")]
    public class IntegracionNX1071Tests
    {
        private readonly EntornoNX1071 _E;

        public IntegracionNX1071Tests(EntornoNX1071 entorno)
        {
            _E = entorno;
            if (_E.Consola.Cerrada)
                _E.AceptarConsola();
            _E.Consola.Vaciar();
        }

        private DataGridView Rejilla(string nombre) => (DataGridView)_E.Servicio.Ventana.Controls.Find(nombre, true).Single();

        /// <summary>The console's row of the window: column name → text.</summary>
        private string Celda(string columna) => Programa.EnVentana(() => Rejilla("_DGVConsolas").Rows.Cast<DataGridViewRow>()
            .Where(f => (f.Tag as int?) == _E.IDConsola).Select(f => f.Cells[columna].Value as string).FirstOrDefault());

        private string[] Log() => Programa.EnVentana(() => Rejilla("_DGVEventos").Rows.Cast<DataGridViewRow>()
            .Select(f => f.Cells["_CEVentoMensaje"].Value as string).ToArray());

        private static string Valor(XElement x, string nombre) => x?.Descendants(nombre).Select(e => e.Value).FirstOrDefault();

        [Fact]
        public void Inicio_UnaFilaPorConsolaMenos94_YLogIniciadoCorrectamente()
        {
            Assert.True(Programa.Esperar(() => Celda("_CConsolaEstado") != null));
            Assert.Equal(new[] { "Consola 1071", "127.0.0.1", EntornoNX1071.MAC, "Habitación 1071" },
                new[] { Celda("_CConsolaNombre"), Celda("_CConsolaIP"), Celda("_CConsolaMAC"), Celda("_CConsolaZona") });
            Assert.Contains("Servicio de integracion con consolas NX1071 iniciado correctamente", Log());
        }

        [Fact]
        public void InfoConsola_ClaveDeLaMAC_PingYConfigConsolaCifrados_YTipoEnLaRejilla()
        {
            _E.Consola.Enviar("<INFO_CONSOLA><Mac>" + EntornoNX1071.MACSinSeparar + "</Mac><Hard_refTxt>NX1071-B</Hard_refTxt><Version>258</Version></INFO_CONSOLA>");
            Assert.NotNull(_E.Consola.Esperar("PING"));
            Assert.Equal("1", Valor(_E.Consola.Esperar("CONFIG_CONSOLA"), "FinTransmision"));
            Assert.True(Programa.Esperar(() => Celda("_CConsolaTipo") == "NX1071-B"));
        }

        [Fact]
        public void Peticiones_RecibenConexionesPersonalYMotivos_YLaDesconocidaSeAnota()
        {
            _E.Consola.Enviar("<GET_CONEXIONES/>");
            Assert.NotNull(_E.Consola.Esperar("CONFIG_CONEXIONES", x => x.Descendants().Any(e => e.Value == "127.0.0.2")));
            _E.Consola.Enviar("<GET_PERSONAL/>");
            XElement personal = _E.Consola.Esperar("CONFIG_PERSONAL");
            Assert.Contains("Enfermera 1071", personal.Descendants().Select(e => e.Value));
            _E.Consola.Enviar("<GET_MOTIVOS_CODIFICACION/>");
            Assert.Contains("Atendida 1071", _E.Consola.Esperar("MOTIVOS_CODIFICACION").Descendants().Select(e => e.Value));
            _E.Consola.Enviar("<GET_NADA/>");
            Assert.True(Programa.Esperar(() => Log().Any(m => m != null && m.StartsWith("Recibido mensaje Desconocido") && m.Contains("GET_NADA"))));
        }

        private void RenombrarConsola(string nombre)
        {
            using (global::BD.BDDataContext dc = new global::BD.BDDataContext())
                dc.ExecuteCommand("UPDATE REC_Recursos SET Nombre = {0} WHERE ID = {1}", nombre, _E.IDConsola);
            Programa.Servidor.EnviarEvento(null, new PAComun.Clases.PAEvento_RecursoModificado { IDRecurso = _E.IDConsola, IDTipoRecurso = -94, AccionRealizada = PAComun.Clases.PAEvento_RecursoModificado.TipoAccion.Actualizado });
            Assert.True(Programa.Esperar(() => _E.Consola.Cerrada));
            _E.AceptarConsola();
        }

        [Fact]
        public void ConsolaModificada_SeReconectaConSuNuevoNombre()
        {
            RenombrarConsola("Consola 1071 B");
            try
            {
                Assert.True(Programa.Esperar(() => Celda("_CConsolaNombre") == "Consola 1071 B"));
            }
            finally
            {
                RenombrarConsola("Consola 1071");
            }
        }

        [Fact]
        public void InicioSesion_MuestraAlTrabajadorYSusTareas_FinSesionLoQuita()
        {
            _E.Consola.Enviar("<INICIO_SESION_CONSOLA><IDEmpleado>" + _E.IDTrabajador + "</IDEmpleado></INICIO_SESION_CONSOLA>");
            Assert.NotNull(_E.Consola.Esperar("LISTA_TAREAS"));
            Assert.True(Programa.Esperar(() => Celda("_CConsolaLogin") == "Enfermera 1071"));
            _E.Consola.Enviar("<FIN_SESION_CONSOLA/>");
            Assert.True(Programa.Esperar(() => Celda("_CConsolaLogin") == ""));
        }

        [Fact]
        public void Ventana_LogDe200Filas_YAlDetenerSeCierraTodo()
        {
            for (int i = 0; i < 210; i++)
                _E.Servicio.LogEventos.MensajeAtencion("", "", "evento " + i, "0x0");
            Assert.True(Programa.Esperar(() => Log().Length == 200 && Log().Contains("evento 209")));

            Programa.Servidor.FinalizarServicio(_E.Servicio);
            try
            {
                Assert.True(Programa.Esperar(() => _E.Consola.Cerrada));
            }
            finally
            {
                Programa.Servidor.IniciarServicio(_E.Servicio);
                _E.AceptarConsola();
            }
        }
    
        [Fact]
        public void DeteccionUDP_PideConsolas_CambiaSuIPYLaReinicia_YLuegoConectaPorTCP()
        {
            using (UdpClient red = new UdpClient(new IPEndPoint(IPAddress.Loopback, 10378)))
            {
                Programa.Servidor.FinalizarServicio(_E.Servicio);
                _E.Servicio.Configuracion = new ServicioIntegracionNX1071 { Puerto = EntornoNX1071.Puerto, PuertoUDP = 10391, HabilitarDeteccionUDP = true, DireccionBroadcast = "127.0.0.1" };
                Programa.Servidor.IniciarServicio(_E.Servicio);
                try
                {
                    IPEndPoint servidor = null;
                    string Recibir(string comando)
                    {
                        for (int i = 0; i < 100; i++)
                        {
                            Programa.Servidor.EnviarEvento(null, new Eventos.PGEvento_Timer1s());
                            if (red.Available > 0)
                            {
                                string trama = Encoding.ASCII.GetString(red.Receive(ref servidor));
                                if (trama.StartsWith(comando + EntornoNX1071.MACSinSeparar))
                                    return trama;
                            }
                            System.Threading.Thread.Sleep(100);
                        }
                        return null;
                    }
                    void Responder(string comando, string ip)
                    {
                        byte[] trama = new byte[108];
                        Encoding.ASCII.GetBytes(comando + EntornoNX1071.MACSinSeparar + "OK" + ip.PadRight(16) + "255.0.0.0".PadRight(16) + "127.0.0.1".PadRight(16)).CopyTo(trama, 0);
                        red.Send(trama, trama.Length, servidor);
                    }
                    Assert.NotNull(Recibir("03"));
                    Responder("03", "10.0.0.5");
                    Assert.Equal("127.0.0.1", Recibir("01")?.Substring(14, 16).Trim());
                    Responder("01", "");
                    Assert.NotNull(Recibir("00"));
                    Responder("03", "127.0.0.1");
                    for (int i = 0; i < 20; i++)
                        Programa.Servidor.EnviarEvento(null, new Eventos.PGEvento_Timer1s());
                    _E.AceptarConsola();
                }
                finally
                {
                    Programa.Servidor.FinalizarServicio(_E.Servicio);
                    _E.Servicio.Configuracion = new ServicioIntegracionNX1071 { Puerto = EntornoNX1071.Puerto, DireccionBroadcast = "127.0.0.1", MostrarMensajesDebug = true };
                    Programa.Servidor.IniciarServicio(_E.Servicio);
                    _E.AceptarConsola();
                }
            }
        }
    }
}
