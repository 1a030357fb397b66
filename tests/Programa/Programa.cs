using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PGNucleo;

namespace PAServidor.Tests
{
    /// <summary>
    /// The program as PAServidor.exe starts it: one server over every service beside the tests, in its main window on
    /// a window thread of its own. Started once for all tests.
    /// </summary>
    public static class Programa
    {
        private static readonly Lazy<PGServidor> _Servidor = new Lazy<PGServidor>(Arrancar);

        public static PGServidor Servidor => _Servidor.Value;

        public static PGFContenedorServidor Ventana { get; private set; }

        public static T Servicio<T>() where T : PGServicio => Servidor.Servicios.OfType<T>().Single();

        /// <summary>Runs f on the main window's thread; a thread that doesn't answer in a minute fails the test, not the run.</summary>
        public static R EnVentana<R>(Func<R> f)
        {
            IAsyncResult r = Ventana.BeginInvoke(f);
            if (!r.AsyncWaitHandle.WaitOne(60000))
                throw new TimeoutException("The window's thread did not answer in 60 s");
            return (R)Ventana.EndInvoke(r);
        }

        /// <summary>Waits up to ms for the condition.</summary>
        public static bool Esperar(Func<bool> condicion, int ms = 5000)
        {
            for (int t = 0; t < ms; t += 50)
            {
                if (condicion())
                    return true;
                Thread.Sleep(50);
            }
            return condicion();
        }

        /// <summary>Waits up to ms until every event sent so far has been handed to every service (a marker sent now comes through).</summary>
        public static bool EsperarEventos(int ms = 5000)
        {
            Sonda sonda = Sonda.Escuchar(typeof(PGEvento));
            PGEvento marca = new PGEvento();
            Servidor.EnviarEvento(null, marca);
            bool pasada = sonda.Esperar<PGEvento>(e => e.GUID == marca.GUID, ms) != null;
            Servidor.FinalizarServicio(sonda);
            return pasada;
        }

        private static PGServidor Arrancar()
        {
            // Each run starts on a new database, made from BD.sql.
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PAServidor.db"));
            PGServidor servidor = new PGServidor(AppDomain.CurrentDomain.BaseDirectory);
            ManualResetEvent mostrada = new ManualResetEvent(false);
            Thread hilo = new Thread(() =>
            {
                Ventana = new PGFContenedorServidor(servidor);
                Ventana.Shown += (s, e) => mostrada.Set();
                // Mono's X11 loop may sleep through a call that another thread posts until its next event: a tick wakes it.
                new System.Windows.Forms.Timer { Interval = 250, Enabled = true };
                Application.Run(Ventana);
            }) { IsBackground = true, Name = "Ventana principal" };
            hilo.SetApartmentState(ApartmentState.STA);
            hilo.Start();
            mostrada.WaitOne(60000);
            // As when the program ends, its window closes and stops every service: before the test domain unloads and aborts
            // their threads, which could then wait on the window forever.
            AppDomain.CurrentDomain.DomainUnload += (s, e) => Ventana.Invoke((Action)Ventana.Close);
            servidor.Arrancado.WaitOne(60000);
            return servidor;
        }
    }
}
