using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Eventos;

namespace PGNucleo
{
    /// <summary>
    /// The server: hosts the services, starts those that the licence allows, raises the periodic events and hands each
    /// event sent with EnviarEvento to every started service that subscribes to its class.
    /// </summary>
    public class PGServidor : PGIContenedorServidor
    {
        private readonly BlockingCollection<PGEvento> _Cola = new BlockingCollection<PGEvento>();
        private readonly ConcurrentDictionary<PGServicio, List<Type>> _Suscripciones = new ConcurrentDictionary<PGServicio, List<Type>>();
        private Thread _Despachador;
        private Thread _Temporizador;
        private volatile bool _Salir;

        public List<PGServicio> Servicios { get; } = new List<PGServicio>();

        public PGLicencia Licencia { get; }

        public PGConfiguracionNucleo ConfiguracionNucleo { get; }

        /// <summary>Set once every service has been loaded and the allowed ones started.</summary>
        public ManualResetEvent Arrancado { get; } = new ManualResetEvent(false);

        public PGServidor(string carpetaServicios)
        {
            PGFContenedorServidor.IContenedorServidor = this;
            Licencia = PGLicencia.DeBD(true, true);
            ConfiguracionNucleo = PGConfiguracionNucleo.DeBD();
            Servicios.AddRange(CrearServicios(carpetaServicios));
        }

        /// <summary>One instance of every service class in the assemblies of that folder.</summary>
        private static IEnumerable<PGServicio> CrearServicios(string carpeta)
        {
            List<PGServicio> r = new List<PGServicio>();
            foreach (string fichero in Directory.GetFiles(carpeta, "*.dll").Concat(Directory.GetFiles(carpeta, "*.exe")).OrderBy(f => f))
            {
                Type[] tipos;
                try
                {
                    tipos = Assembly.LoadFrom(fichero).GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    tipos = e.Types.Where(t => t != null).ToArray();
                }
                catch
                {
                    continue;
                }
                foreach (Type tipo in tipos.Where(EsServicio))
                {
                    try
                    {
                        r.Add((PGServicio)Activator.CreateInstance(tipo));
                    }
                    catch (Exception e)
                    {
                        PGLog.LogError("No se puede crear el servicio " + tipo.FullName, e);
                    }
                }
            }
            return r.OrderBy(s => s.IDServicio);
        }

        /// <summary>A class of service that can be created; false for a type whose fields need an assembly not beside the program.</summary>
        private static bool EsServicio(Type t)
        {
            try
            {
                return typeof(PGServicio).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>A service that needs a licence runs only when the licence allows it.</summary>
        public bool PermitidoPorLicencia(PGServicio servicio)
        {
            return !servicio.RequiereLicencia || Licencia.ServicioLicenciado(servicio.IDServicio);
        }

        /// <summary>Loads every service on the calling (window) thread, then starts the allowed ones in the background.</summary>
        public void Iniciar()
        {
            foreach (PGServicio servicio in Servicios.ToList())
            {
                try
                {
                    CargarServicio(servicio);
                }
                catch (Exception e)
                {
                    PGLog.LogError("No se puede cargar el servicio " + servicio.GetType().FullName, e);
                    lock (Servicios)
                        Servicios.Remove(servicio);
                }
            }
            _Despachador = new Thread(Despachar) { IsBackground = true, Name = "Despachador de eventos" };
            _Despachador.Start();
            _Temporizador = new Thread(Temporizar) { IsBackground = true, Name = "Eventos periódicos" };
            _Temporizador.Start();
            new Thread(() =>
            {
                Task[] arranques = Servicios.Where(PermitidoPorLicencia).Select(s => Task.Run(() => IniciarServicio(s))).ToArray();
                Task.WaitAll(arranques, 60000);
                Arrancado.Set();
            }) { IsBackground = true, Name = "Arranque" }.Start();
        }

        /// <summary>Joins a service to the server: loads it and subscribes it to its event classes.</summary>
        public void CargarServicio(PGServicio servicio)
        {
            servicio.Cargar(this);
            _Suscripciones[servicio] = servicio.ClasesEventoRecepcion ?? new List<Type>();
            lock (Servicios)
            {
                if (!Servicios.Contains(servicio))
                    Servicios.Add(servicio);
            }
        }

        public void IniciarServicio(PGServicio servicio)
        {
            try
            {
                servicio.Iniciar();
            }
            catch (Exception e)
            {
                PGLog.LogError("Error al iniciar el servicio " + servicio.Nombre, e);
            }
        }

        public void FinalizarServicio(PGServicio servicio)
        {
            try
            {
                servicio.Finalizar();
            }
            catch (Exception e)
            {
                PGLog.LogError("Error al finalizar el servicio " + servicio.Nombre, e);
            }
        }

        public void Finalizar()
        {
            _Salir = true;
            _Cola.CompleteAdding();
            foreach (PGServicio servicio in Servicios)
                FinalizarServicio(servicio);
        }

        public void EnviarEvento(PGServicio origen, PGEvento evento)
        {
            if (origen != null)
                evento.IDServicioOrigen = origen.IDServicio;
            // The event as it is sent: the sender may change the same object and send it again.
            if (!_Cola.IsAddingCompleted)
                _Cola.Add(evento.Copiar());
        }

        private void Despachar()
        {
            foreach (PGEvento evento in _Cola.GetConsumingEnumerable())
            {
                try
                {
                    Despachar(evento);
                }
                catch (Exception e)
                {
                    // A service's fault, or an abort of this thread, must not end the server's event thread.
                    if (e is ThreadAbortException)
                        Thread.ResetAbort();
                    PGLog.LogError("Error al despachar " + evento.GetType().Name, e);
                }
            }
        }

        private void Despachar(PGEvento evento)
        {
            // The list as it is now: the window's thread may load a service meanwhile.
            PGServicio[] servicios;
            lock (Servicios)
                servicios = Servicios.ToArray();
            if (evento is PGEvento_FinalizarServicio finalizar)
            {
                foreach (PGServicio servicio in servicios.Where(s => s.IDServicio == finalizar.IDServicio))
                    FinalizarServicio(servicio);
            }
            if (evento is PGEvento_ReiniciarServicio reiniciar)
            {
                foreach (PGServicio servicio in servicios.Where(s => s.IDServicio == reiniciar.IDServicio && s.Iniciado))
                {
                    FinalizarServicio(servicio);
                    IniciarServicio(servicio);
                }
            }
            // ToArray takes the dictionary whole; a list copied from it fails when a service subscribes meanwhile.
            foreach (var suscripcion in _Suscripciones.ToArray())
            {
                if (!suscripcion.Key.Iniciado || !suscripcion.Value.Any(t => t.IsInstanceOfType(evento)))
                    continue;
                try
                {
                    suscripcion.Key.ProcesarEvento(evento);
                }
                catch (Exception e)
                {
                    PGLog.LogError("Error al procesar " + evento.GetType().Name + " en " + suscripcion.Key.Nombre, e);
                }
            }
        }

        private void Temporizar()
        {
            for (long segundo = 1; !_Salir; segundo++)
            {
                Thread.Sleep(1000);
                EnviarEvento(null, new PGEvento_Timer1s());
                if (segundo % 10 == 0)
                    EnviarEvento(null, new PGEvento_Timer10s());
                if (segundo % 60 == 0)
                    EnviarEvento(null, new PGEvento_Timer1m());
                PGServicio[] servicios;
                lock (Servicios)
                    servicios = Servicios.ToArray();
                foreach (PGServicio servicio in servicios)
                {
                    try
                    {
                        servicio.MetodoPeriodico();
                    }
                    catch (Exception e)
                    {
                        PGLog.LogError("Error en el método periódico de " + servicio.Nombre, e);
                    }
                }
            }
        }
    }
}
