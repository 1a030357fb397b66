using System;
using System.Collections.Generic;
using System.Drawing;

namespace PGNucleo
{
    /// <summary>
    /// Base of every service plug-in that the server hosts. The server loads it (Cargar), starts it (Iniciar), hands it
    /// the events it subscribes to (ProcesarEvento), calls its periodic method every second and stops it (Finalizar).
    /// </summary>
    public abstract class PGServicio
    {
        private readonly object _Bloqueo = new object();

        public abstract int IDServicio { get; }

        public abstract string Nombre { get; }

        public abstract string Descripcion { get; }

        public abstract Image Imagen { get; }

        /// <summary>Event classes that the server hands to OnProcesarEvento.</summary>
        public abstract List<Type> ClasesEventoRecepcion { get; }

        public abstract bool RequiereLicencia { get; }

        public virtual List<int> ServiciosCompañerosDeLicencia => new List<int>();

        /// <summary>Seconds the service may take to stop beyond the usual wait.</summary>
        public virtual int TiempoAdicionalFinalizacionServicio => 20;

        protected virtual Type ClaseVentana => null;

        protected virtual Type ClaseConfiguracion => null;

        public PGIContenedorServidor Servidor { get; private set; }

        /// <summary>An instance of ClaseConfiguracion: the one stored in the database, or the class's defaults.</summary>
        public object Configuracion { get; set; }

        private PGVentanaServicio _Ventana;

        /// <summary>The window of ClaseVentana, made on first use (a service's constructor may read it already); Cargar makes its handle on the window's thread.</summary>
        public PGVentanaServicio Ventana
        {
            get
            {
                if (_Ventana == null && ClaseVentana != null)
                {
                    _Ventana = (PGVentanaServicio)Activator.CreateInstance(ClaseVentana);
                    _Ventana.Servicio = this;
                }
                return _Ventana;
            }
        }

        public bool Iniciado { get; private set; }

        protected abstract void OnIniciar();

        protected abstract void OnFinalizar();

        protected abstract void OnProcesarEvento(PGEvento evento);

        /// <summary>What the server calls for each event; a service that handles events asynchronously overrides it.</summary>
        protected virtual System.Threading.Tasks.Task OnProcesarEvento_Async(PGEvento evento)
        {
            OnProcesarEvento(evento);
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public enum TipoEstadoServicio
        {
            Detenido,
            Iniciado,
            SinLicencia
        }

        protected virtual void OnMetodoPeriodico()
        {
        }

        /// <summary>
        /// Joins the service to its server: reads its configuration and creates its window. Runs on the window's thread.
        /// </summary>
        public void Cargar(PGIContenedorServidor servidor)
        {
            Servidor = servidor;
            if (ClaseConfiguracion != null)
            {
                Configuracion = PGConfiguracion.LeerDeBD(ClaseConfiguracion, PGConfiguracion.TipoConfiguracion.Servicio, IDServicio)
                    ?? Activator.CreateInstance(ClaseConfiguracion);
            }
            if (Ventana != null)
            {
                IntPtr handle = Ventana.Handle;
            }
        }

        /// <summary>Whether OnIniciar runs: the periodic events and method that come meanwhile are skipped.</summary>
        private volatile bool _Iniciando;

        public void Iniciar()
        {
            lock (_Bloqueo)
            {
                if (Iniciado)
                    return;
                Iniciado = true;
                _Iniciando = true;
                try
                {
                    OnIniciar();
                }
                finally
                {
                    _Iniciando = false;
                }
            }
            PGLog.LogInfo("Servicio iniciado: " + Nombre);
            Ventana?.ActualizarControles();
        }

        public void Finalizar()
        {
            lock (_Bloqueo)
            {
                if (!Iniciado)
                    return;
                Iniciado = false;
                OnFinalizar();
            }
            PGLog.LogInfo("Servicio finalizado: " + Nombre);
            Ventana?.ActualizarControles();
        }

        public void ProcesarEvento(PGEvento evento)
        {
            if (Iniciado && !(_Iniciando && (evento is Eventos.PGEvento_Timer1s || evento is Eventos.PGEvento_Timer10s || evento is Eventos.PGEvento_Timer1m)))
                OnProcesarEvento_Async(evento).GetAwaiter().GetResult();
        }

        public void MetodoPeriodico()
        {
            if (Iniciado && !_Iniciando)
                OnMetodoPeriodico();
        }

        /// <summary>Stores the current configuration as this service's in the database.</summary>
        protected void EscribirConfiguracionBD()
        {
            (Configuracion as PGConfiguracion)?.EscribirEnBD(PGConfiguracion.TipoConfiguracion.Servicio, IDServicio);
        }
    }
}
