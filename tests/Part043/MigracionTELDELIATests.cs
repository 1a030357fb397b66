/*
 * Drives the TELDELIA migration service through the server's events and reads what it writes in
 * its window, to check when a run happens and what it logs. Each test takes the program's single
 * service instance, stops it, sets Configuracion and starts it again, then stops it in finally so
 * that the next test finds it idle. Runs are started either by PGEvento_Timer10s ticks, which
 * migrate only once the due time has passed, or by PGEvento_LanzarMigracion with this service's
 * ID, 24, which runs at once. Apart from one check of the configuration saved in the database, the
 * lines in ListaMensajes are the only output the tests look at.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Eventos;
using PAComun.Clases.ServicioMigracion;
using PAServidor.Tests;
using PGNucleo;
using Servicio_MigracionTELDELIA;
using Xunit;

namespace PAServidor.Tests.Part043
{
    /// <summary>
    /// Sharing a collection name keeps these tests from running in parallel with each other.
    /// </summary>
    [Collection("MigracionTELDELIA")]
    public class MigracionTELDELIATests
    {
        // No window: the program always gives the service its window (PGServicio.Ventana), so a
        // notifier without one is met only here, on the internal class itself: the line is dropped.
        [Fact]
        public void Notificador_SinVentana_DejaCaerLaLinea()
        {
            // The type is not public, so it is loaded by name from the service's assembly and
            // created through Activator. The test passes if InsertarMensajeLog returns without
            // throwing.
            object notificador = Activator.CreateInstance(typeof(Servicio_MigracionTELDELIA.Servicio_MigracionTELDELIA).Assembly.GetType("Servicio_MigracionTELDELIA.NotificadorInterfaz"));
            notificador.GetType().GetMethod("InsertarMensajeLog").Invoke(notificador, new object[] { "Línea sin ventana" });
        }

        private static string[] Lineas(PGServicio servicio)
        {
            // Single throws unless the window holds exactly one ListaMensajes control.
            DataGridView lista = (DataGridView)servicio.Ventana.Controls.Find("ListaMensajes", true).Single();
            // Rows are read on the window thread through Programa.EnVentana, and the second cell
            // of each row gives the line's text.
            return Programa.EnVentana(() => lista.Rows.Cast<DataGridViewRow>().Select(f => (string)f.Cells[1].Value).ToArray());
        }

        [Fact]
        public void Migracion_DiezSegundosTrasIniciar_PorLanzamientoDeSuID_ConLineasEnLaVentana()
        {
            Servicio_MigracionTELDELIA.Servicio_MigracionTELDELIA servicio = Programa.Servicio<Servicio_MigracionTELDELIA.Servicio_MigracionTELDELIA>();
            Programa.Servidor.FinalizarServicio(servicio);
            // With five-minute units, the first run is due ten seconds after start.
            servicio.Configuracion = new ConfiguracionServicioMigracionTELDELIA { UnidadesMigracion = TipoUnidadTiempoMigracion.MINUTOS, TiempoMigracion = 5 };
            // Start just after one of the server's ticks, so that its next tick comes before the first run is due.
            Sonda sonda = Sonda.Escuchar(typeof(PGEvento_Timer10s));
            // If a real tick arrives at time t, the service starts at about t+1 s. The next real
            // tick then comes at about t+10 s, roughly 9 s after start and so before the run falls
            // due at start+10 s.
            Assert.NotNull(sonda.Esperar<PGEvento_Timer10s>(ms: 11000));
            Thread.Sleep(1000);
            Programa.Servidor.IniciarServicio(servicio);
            DateTime inicio = DateTime.Now;
            try
            {
                int antes = Lineas(servicio).Length;
                // A tick sent straight after start, well before the due time, must add no lines.
                Programa.Servidor.EnviarEvento(null, new PGEvento_Timer10s());
                Thread.Sleep(500);
                Assert.Equal(antes, Lineas(servicio).Length);

                // Sleeps until 0.3 s past the due time. From here on, launch events rather than
                // ticks start the runs.
                Thread.Sleep(inicio.AddSeconds(10.3) - DateTime.Now);
                // ID 999 is not this service's, so only the launch with 24 runs. The check below
                // for exactly four new lines depends on that.
                Programa.Servidor.EnviarEvento(null, new PGEvento_LanzarMigracion { IDServicioMigracion = 999 });
                Programa.Servidor.EnviarEvento(null, new PGEvento_LanzarMigracion { IDServicioMigracion = 24 });
                // A run writes four lines: start, connection, successful end, and the next date.
                Assert.True(Programa.Esperar(() => Lineas(servicio).Length >= antes + 4, 20000));
                DateTime fin = DateTime.Now;
                string[] nuevas = Lineas(servicio).Skip(antes).ToArray();
                Assert.Equal(new[]
                {
                    "*** Inicio del proceso de migración ***",
                    "Conexión establecida con el origen de la migración",
                    "*** El servicio de migración ha finalizado correctamente ***"
                }, nuevas.Take(3));
                Assert.StartsWith("Fecha de la siguiente migración: ", nuevas[3]);
                DateTime siguiente = DateTime.Parse(nuevas[3].Substring("Fecha de la siguiente migración: ".Length));
                // fin is taken only after the last line has shown, so the next date should be
                // slightly before fin plus five minutes. The range allows 5 s below that and 1 s
                // above it.
                Assert.InRange(siguiente, fin.AddMinutes(5).AddSeconds(-5), fin.AddMinutes(5).AddSeconds(1));

                // The next tick waits for that date; a launch of its ID runs at once.
                Programa.Servidor.EnviarEvento(null, new PGEvento_Timer10s());
                Thread.Sleep(500);
                // The count must stay at four new lines, because a tick before the new date must
                // not start a run.
                Assert.Equal(antes + 4, Lineas(servicio).Length);
                Programa.Servidor.EnviarEvento(null, new PGEvento_LanzarMigracion { IDServicioMigracion = 24 });
                // The second launch adds another four lines, starting at index antes + 4.
                Assert.True(Programa.Esperar(() => Lineas(servicio).Length >= antes + 8, 20000));
                Assert.Equal("*** Inicio del proceso de migración ***", Lineas(servicio)[antes + 4]);
            }
            finally
            {
                Programa.Servidor.FinalizarServicio(servicio);
            }
        }

        [Fact]
        public void Iniciar_SinConfiguracion_GuardaUnaDiariaQueNoMigraAlIniciar()
        {
            Servicio_MigracionTELDELIA.Servicio_MigracionTELDELIA servicio = Programa.Servicio<Servicio_MigracionTELDELIA.Servicio_MigracionTELDELIA>();
            Programa.Servidor.FinalizarServicio(servicio);
            // With no configuration, the service saves a default one, which is read back from the
            // database under service ID 24 as a daily schedule.
            servicio.Configuracion = null;
            Programa.Servidor.IniciarServicio(servicio);
            try
            {
                ConfiguracionServicioMigracionTELDELIA guardada = (ConfiguracionServicioMigracionTELDELIA)PGConfiguracion.LeerDeBD(typeof(ConfiguracionServicioMigracionTELDELIA), PGConfiguracion.TipoConfiguracion.Servicio, 24);
                Assert.NotNull(guardada);
                Assert.Equal(TipoUnidadTiempoMigracion.DIAS, guardada.UnidadesMigracion);

                int antes = Lineas(servicio).Length;
                // A tick right after start adds no lines, so the daily default does not run at
                // start.
                Programa.Servidor.EnviarEvento(null, new PGEvento_Timer10s());
                Thread.Sleep(500);
                Assert.Equal(antes, Lineas(servicio).Length);
            }
            finally
            {
                Programa.Servidor.FinalizarServicio(servicio);
            }
        }


        /// <summary>
        /// Starts the service on minutes (first run ten seconds on), then gives it the configuration; gives the window's
        /// line count and when the run is due.
        /// </summary>
        private static int Iniciar(Servicio_MigracionTELDELIA.Servicio_MigracionTELDELIA servicio, ConfiguracionServicioMigracionTELDELIA configuracion, out DateTime vence)
        {
            Programa.Servidor.FinalizarServicio(servicio);
            // Starting with five-minute units fixes the first run at ten seconds after start. The
            // configuration passed in is swapped in afterwards, so that run uses it to compute its
            // next date.
            servicio.Configuracion = new ConfiguracionServicioMigracionTELDELIA { UnidadesMigracion = TipoUnidadTiempoMigracion.MINUTOS, TiempoMigracion = 5 };
            Programa.Servidor.IniciarServicio(servicio);
            // This is taken just after start, so it can only be slightly later than the service's
            // own due time. Callers sleep until 0.3 s past it.
            vence = DateTime.Now.AddSeconds(10);
            servicio.Configuracion = configuracion;
            return Lineas(servicio).Length;
        }

        private static DateTime SiguienteMigracion(Servicio_MigracionTELDELIA.Servicio_MigracionTELDELIA servicio, ConfiguracionServicioMigracionTELDELIA configuracion)
        {
            int antes = Iniciar(servicio, configuracion, out DateTime vence);
            // The tick must arrive after the due time, or the service would not run.
            Thread.Sleep(vence.AddSeconds(0.3) - DateTime.Now);
            Programa.Servidor.EnviarEvento(null, new PGEvento_Timer10s());
            Assert.True(Programa.Esperar(() => Lineas(servicio).Skip(antes).Any(l => l.StartsWith("Fecha de la siguiente migración")), 10000));
            // The run writes the next-date line last. The text after the label is parsed with the
            // current culture.
            return DateTime.Parse(Lineas(servicio).Last().Substring("Fecha de la siguiente migración: ".Length));
        }

        [Fact]
        public void SiguienteMigracion_PorHorasDesdeElFin_PorDiasALaHoraDesdeHoy()
        {
            Servicio_MigracionTELDELIA.Servicio_MigracionTELDELIA servicio = Programa.Servicio<Servicio_MigracionTELDELIA.Servicio_MigracionTELDELIA>();
            try
            {
                DateTime siguiente = SiguienteMigracion(servicio, new ConfiguracionServicioMigracionTELDELIA { UnidadesMigracion = TipoUnidadTiempoMigracion.HORAS, TiempoMigracion = 2 });
                // In hours, the next date is counted from the end of the run: 2 h after now,
                // within 5 s earlier and 1 s later.
                Assert.InRange(siguiente, DateTime.Now.AddHours(2).AddSeconds(-5), DateTime.Now.AddHours(2).AddSeconds(1));
                siguiente = SiguienteMigracion(servicio, new ConfiguracionServicioMigracionTELDELIA { UnidadesMigracion = TipoUnidadTiempoMigracion.DIAS, HoraMigracion = 3, TiempoMigracion = 2 });
                // In days, the next date is counted from today at HoraMigracion. Here that is
                // exactly two days on at 3:00, whatever time the run happened.
                Assert.Equal(DateTime.Today.AddDays(2).AddHours(3), siguiente);
            }
            finally
            {
                Programa.Servidor.FinalizarServicio(servicio);
            }
        }

        [Fact]
        public void Finalizar_TrasConectar_DesconectaSinMigrarNiNuevaFecha()
        {
            Servicio_MigracionTELDELIA.Servicio_MigracionTELDELIA servicio = Programa.Servicio<Servicio_MigracionTELDELIA.Servicio_MigracionTELDELIA>();
            // Starts unset, and the window's thread blocks on it until Set is called.
            ManualResetEvent soltar = new ManualResetEvent(false);
            try
            {
                int antes = Iniciar(servicio, new ConfiguracionServicioMigracionTELDELIA { UnidadesMigracion = TipoUnidadTiempoMigracion.MINUTOS, TiempoMigracion = 5 }, out DateTime vence);
                // The window's thread is held: the due run waits at its first line while the service is stopped.
                Programa.Ventana.BeginInvoke(new Action(() => soltar.WaitOne()));
                // Sleeps until 0.3 s past the due time, so that the tick below starts the run.
                Thread.Sleep(vence.AddSeconds(0.3) - DateTime.Now);
                // The tick goes to the service directly: the server's one event thread may be waiting meanwhile on another
                // service's call into the held window.
                new Thread(() => servicio.ProcesarEvento(new PGEvento_Timer10s())) { IsBackground = true }.Start();
                // Waits until the service flags that a run is in progress.
                Assert.True(Programa.Esperar(() => servicio.EstaEjecutandoMigracion));
                Thread.Sleep(500);
                // The service is stopped while the run is still inside it, and the window is freed
                // only after that.
                Programa.Servidor.FinalizarServicio(servicio);
                soltar.Set();
                // Once the window is freed, the two lines the run had already queued appear: start
                // and connection.
                Assert.True(Programa.Esperar(() => Lineas(servicio).Length >= antes + 2));
                Thread.Sleep(500);
                // The extra half second gives any further line time to appear. No further line may
                // appear, so stopping ends the run before it migrates or sets a new date.
                Assert.Equal(new[] { "*** Inicio del proceso de migración ***", "Conexión establecida con el origen de la migración" }, Lineas(servicio).Skip(antes));
            }
            finally
            {
                // Set again here so that a failed assertion never leaves the window thread
                // blocked.
                soltar.Set();
                // Cleared by hand so that this shared instance does not carry a run flag into
                // later tests.
                servicio.EstaEjecutandoMigracion = false;
                Programa.Servidor.FinalizarServicio(servicio);
            }
        }
    }
}
