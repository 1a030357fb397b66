/*
 * Drives the IP-terminal configuration service end to end. Each test builds a fresh
 * EntornoTerminalIP on the injected terminal database, sends server events, and checks what the
 * simulated terminal receives, what it is sent over HTTP, which notices a Sonda catches and what
 * the service window shows. Most tests call EsperarReposo before sending an event, so the event is
 * handled from "Reposo" and not during start-up. Database changes a test makes are shared with
 * later tests, which is why the table rename is undone in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BD;
using NewServicioConfiguracionIPLib;
using PAComun.ServicioTelefonia;
using PAComun.NewServicioConfiguracionIP;
using Xunit;

namespace PAServidor.Tests.Part018
{
    /// <summary>The IP terminals' network and firmware over UDP and HTTP, the events and the window.</summary>
    [Collection("NewServicioConfiguracionIP")]
    public class ConfiguracionIPTests : IDisposable
    {
        private readonly BaseDatosTerminal _Nex;
        /// <summary>
        /// Created by each test, not by the constructor; Dispose uses ?. so a test that fails
        /// before creating it does not throw again on disposal.
        /// </summary>
        private EntornoTerminalIP _E;

        public ConfiguracionIPTests(BaseDatosTerminal nex)
        {
            _Nex = nex;
        }

        public void Dispose() => _E?.Dispose();

        /// <summary>
        /// Targets only the current test's terminal. minutos goes into Tiempo and stays 0 unless a
        /// test passes a value, as the tracking test does with 5.
        /// </summary>
        private void Enviar(EventoConfiguracionIP.TipoAccion accion, int minutos = 0) =>
            Programa.Servidor.EnviarEvento(null, new EventoConfiguracionIP { Accion = accion, IdTerminales = new List<int> { _E.IDTerminal }, Tiempo = minutos });

        [Fact]
        public void AlIniciar_CargaElTerminalDeLaZona_YAlReleerLoSueltaSiYaNoEstaEnBD()
        {
            Assert.NotNull(Programa.Servidor);
            // The probe listens before the environment exists, so the state notice sent while the
            // terminal is first loaded cannot be missed.
            Sonda sonda = Sonda.Escuchar(typeof(NotificarEstadoConfiguracionTerminalIP), typeof(NotificarEliminarConfiguracionTerminalIP));
            _E = new EntornoTerminalIP(_Nex);
            Assert.NotNull(sonda.Esperar<NotificarEstadoConfiguracionTerminalIP>(x => x.IdTerminal == _E.IDTerminal && x.DireccionMAC == EntornoTerminalIP.MACTrama));

            using (BDDataContext dc = new BDDataContext())
            {
                // Removing the terminal's resource row before asking for a refresh is what makes
                // the service drop it; the assertion waits for the delete notice with this ID.
                dc.REC_Recursos.DeleteOnSubmit(dc.REC_Recursos.First(x => x.ID == _E.IDTerminal));
                dc.SubmitChanges();
            }
            Enviar(EventoConfiguracionIP.TipoAccion.ActualizarSiCambios);
            Assert.NotNull(sonda.Esperar<NotificarEliminarConfiguracionTerminalIP>(x => x.idTerminal == _E.IDTerminal));
        }

        [Fact]
        public void EstadoInicial_PideLaVersionPorUDP_YGuardaModeloYFirmware()
        {
            _E = new EntornoTerminalIP(_Nex);
            // The test waits for "06" to reach the terminal and then for rest, so that model and
            // firmware are already in the window row when it is read.
            Assert.True(_E.Recibida("06"));
            _E.EsperarReposo();
            FServicioConfiguracionIP ventana = (FServicioConfiguracionIP)_E.Servicio.Ventana;
            // Grid 0 is read on the window thread; column 0 holds the terminal ID as text, and
            // columns 3 and 4 hold the model and firmware.
            string[] fila = Programa.EnVentana(() => ventana.Filas(0).Single(f => f[0] == _E.IDTerminal.ToString()));
            Assert.Equal(new[] { "NX0015", "01.02" }, new[] { fila[3], fila[4] });
        }

        [Fact]
        public void ParametrosRed_DistintosDeBD_SeEnvianYSeReiniciaElTerminal()
        {
            _E = new EntornoTerminalIP(_Nex);
            _E.IP = "10.1.1.9";
            _E.EsperarReposo();
            Enviar(EventoConfiguracionIP.TipoAccion.GestionarParamentrosRed);
            Assert.True(_E.Recibida("03"));
            Assert.True(_E.Recibida("01"));
            Assert.True(_E.Recibida("00"));
            Assert.Equal("127.0.0.1", _E.IP);
        }

        [Fact]
        public void VersionFirmware_DistintaDeLaDeBD_SeEnviaLaImagenPorHTTP()
        {
            // An S19 image whose S0 header says 01.03 (the terminal has 01.02).
            string cabecera = "0000" + BitConverter.ToString(Encoding.ASCII.GetBytes("NX0015 01.03")).Replace("-", "");
            // Count byte traced: cabecera is 4 + 24 hex digits, or 14 bytes; adding 1 for the
            // checksum gives 15, written "0F".
            byte[] imagen = Encoding.ASCII.GetBytes($"S0{cabecera.Length / 2 + 1:X2}{cabecera}00\nS1050000AABBCC\nS9030000FC\n");
            using (BDDataContext dc = new BDDataContext())
            {
                // Earlier firmware rows for type -44 are deleted first, so the service finds only
                // this image.
                dc.SAT_Firmwares.DeleteAllOnSubmit(dc.SAT_Firmwares.Where(x => x.IDTipoTerminal == -44));
                dc.SAT_Firmwares.InsertOnSubmit(new SAT_Firmware { IDTipoTerminal = -44, Firmware = imagen });
                dc.SubmitChanges();
            }
            _E = new EntornoTerminalIP(_Nex);
            _E.EsperarReposo();
            Programa.Servidor.EnviarEvento(null, new PAComun.ServicioTelefonia.ActualizarFirmware { IDTerminales = new List<int> { _E.IDTerminal } });
            Assert.True(_E.Recibida("06"));
            Assert.True(_E.Http.TryTake(out string ruta, 30000));
            Assert.Equal("/firmware", ruta);
            // Cuerpos is read under a lock because it is filled while the service posts; the last
            // body must equal the image byte for byte.
            lock (_E.Cuerpos) Assert.Equal(imagen, _E.Cuerpos.Last());
        }

        [Fact]
        public void Eventos_ReiniciarYReconfiguracionForzada()
        {
            _E = new EntornoTerminalIP(_Nex);
            _E.EsperarReposo();
            Enviar(EventoConfiguracionIP.TipoAccion.Reiniciar);
            Assert.True(_E.Recibida("00"));
            // Waiting for rest after the restart lets the forced reconfiguration start from
            // "Reposo"; the only effect checked is the factory-configuration HTTP command.
            _E.EsperarReposo();
            Enviar(EventoConfiguracionIP.TipoAccion.RealizarReconfiguracionForzada);
            Assert.True(_E.Http.TryTake(out string ruta, 30000));
            Assert.Equal("/comando?comando=configFabrica", ruta);
        }

        [Fact]
        public void EstadoError_TrasUnFallo_EsperaYSaleCuandoElTerminalRespondeAlPing()
        {
            _E = new EntornoTerminalIP(_Nex);
            _E.EsperarReposo();
            _Nex.Sql("RENAME TABLE TER_ConfiguracionDefecto TO TER_ConfiguracionDefecto_"); // without its factory values the configuration fails
            try
            {
                Enviar(EventoConfiguracionIP.TipoAccion.GestionarConfiguracion);
                // The service must pass through "Error" and then return to "Reposo" once the
                // terminal answers again; the 100 s timeout covers the time the error state waits
                // before leaving.
                _E.EsperarReposo("Error");
                _E.EsperarReposo("Reposo", 100000);
            }
            finally
            {
                // Runs even when an assertion fails, so every later test finds the table under its
                // usual name.
                _Nex.Sql("RENAME TABLE TER_ConfiguracionDefecto_ TO TER_ConfiguracionDefecto");
            }
        }

        [Fact]
        public void ConsultarEstado_NotificaLosTerminales_YTeleprogramarSueltaElQueYaNoEsta()
        {
            _E = new EntornoTerminalIP(_Nex);
            _E.EsperarReposo();
            // The probe listens only after rest, but a notice from an earlier state can still
            // arrive; this is why the wait filters on Estado.
            Sonda sonda = Sonda.Escuchar(typeof(NotificarEstadoConfiguracionTerminalIP), typeof(NotificarEliminarConfiguracionTerminalIP));
            Programa.Servidor.EnviarEvento(null, new ConsultarEstadoTeleprogramacion());
            // A notice of the terminal's earlier state may still be on its way: the answer is the one in "Reposo".
            Assert.NotNull(sonda.Esperar<NotificarEstadoConfiguracionTerminalIP>(x => x.IdTerminal == _E.IDTerminal && x.Estado == "Reposo"));

            using (BDDataContext dc = new BDDataContext())
            {
                dc.REC_Recursos.DeleteOnSubmit(dc.REC_Recursos.First(x => x.ID == _E.IDTerminal));
                dc.SubmitChanges();
            }
            // As in the first test, the row is gone before the event, so teleprogramming this
            // terminal makes the service drop it.
            Programa.Servidor.EnviarEvento(null, new TeleprogramarParametros { IDTerminal = _E.IDTerminal });
            Assert.NotNull(sonda.Esperar<NotificarEliminarConfiguracionTerminalIP>(x => x.idTerminal == _E.IDTerminal));
        }

        [Fact]
        public void Ventana_MuestraElTerminal_YCopiaLosMensajesAFicheroDuranteElSeguimiento()
        {
            string fichero = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", "SeguimientoConfiguracionIP.log");
            // Deleted first so that text from an earlier run cannot satisfy the wait; File.Delete
            // does not throw when the file is absent.
            File.Delete(fichero);
            _E = new EntornoTerminalIP(_Nex);
            _E.EsperarReposo();
            // Tracking to file is switched on for 5 minutes before the restart, so the restart's
            // "Enviado RESET" message is copied to the log.
            Enviar(EventoConfiguracionIP.TipoAccion.ActivarSeguimientoTerminalFichero, 5);
            Enviar(EventoConfiguracionIP.TipoAccion.Reiniciar);
            Assert.True(_E.Recibida("00"));
            // Read as a log viewer does, sharing the file with the window's appends: a plain read holding it would make an append fail.
            Assert.True(Programa.Esperar(() =>
            {
                if (!File.Exists(fichero))
                    return false;
                using (StreamReader lector = new StreamReader(new FileStream(fichero, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    return lector.ReadToEnd().Contains("Enviado RESET");
            }, 20000));
            FServicioConfiguracionIP ventana = (FServicioConfiguracionIP)_E.Servicio.Ventana;
            // Grid 2 lists the messages; column 6 holds the same text the file must contain.
            Assert.Contains(Programa.EnVentana(() => ventana.Filas(2)), f => f[6] == "Enviado RESET");
        }
    }
}
