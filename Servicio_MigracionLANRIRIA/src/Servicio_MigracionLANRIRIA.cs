/*
 * Runs a licensed migration service on a schedule. Each 10-second timer event calls
 * RealizarMigracion, which does work only once the stored next-run time has passed. A launch event
 * carrying this service's ID forces an immediate run. OnIniciar sets the first run time, and each
 * run connects, migrates and disconnects a MigradorLANRIRIA, then computes the next time from the
 * configured units. Progress goes to PGLog and, through NotificadorInterfaz, to the window, while
 * _Finalizar (set by OnFinalizar) is checked between steps so that a stopping service leaves the
 * run early.
 */
using System;
using System.Collections.Generic;

using BD;
using PGNucleo;
using Eventos;

using PAComun.Clases.ServicioMigracion;

namespace Servicio_MigracionLANRIRIA
{
    public class Servicio_MigracionLANRIRIA : PGServicio
    {
        NotificadorInterfaz _Notificador;        
        bool _Finalizar;
        /// <summary>
        /// The time a run becomes due; it is compared with DateTime.Now on every timer tick and
        /// reset after each run or failed connection.
        /// </summary>
        DateTime _FechaSiguienteMigracion;      
        
        #region Propiedades

        /// <summary>
        /// Set while RealizarMigracion executes; a manual launch is ignored while it is true.
        /// </summary>
        public bool EstaEjecutandoMigracion { get; set; }        
       
        #endregion

        #region Constructor

        public Servicio_MigracionLANRIRIA()
            : base()
        {
            _Notificador = new NotificadorInterfaz();
            // The notifier keeps whatever window the base exposes at this point; if that is null,
            // messages meant for the window are dropped.
            _Notificador.Ventana = Ventana as FServicioMigracionLANRIRIA;
        }

        #endregion

        #region PGServicio
        
        public override int IDServicio
        {
            get { return 21; }
        }

        public override string Nombre
        {
            get { return Properties.Resources.Servicio_MigracionLANRIRIA_ServicioDeMigracionDeLANRIRIA; }
        }

        public override string Descripcion
        {
            get { return Properties.Resources.Servicio_MigracionLANRIRIA_ImportaInformacionDesdeElSistemaSIVSAAQualeto; }
        }

        public override System.Drawing.Image Imagen
        {
            get { return PAComun.Properties.Resources.Servicio_Migracion; }
        }

        protected override Type ClaseVentana
        {
            get { return typeof(FServicioMigracionLANRIRIA); }
        }

        /// <summary>
        /// Builds a new list on each access, holding the two event types this service handles: the
        /// periodic timer and manual launch requests.
        /// </summary>
        public override List<Type> ClasesEventoRecepcion
        {
            get
            {
                List<Type> ClasesEventoRecepcion = new List<Type>();

                ClasesEventoRecepcion.Add(typeof(Eventos.PGEvento_Timer10s));
                ClasesEventoRecepcion.Add(typeof(Eventos.PGEvento_LanzarMigracion));

                return ClasesEventoRecepcion;
            }
        }

        public override bool RequiereLicencia
        {
            get
            {
                return true;
            }
        }

        protected override void OnIniciar()
        {

            // Daily mode targets HoraMigracion:00 today if the current hour is still below it,
            // otherwise tomorrow; at 14:30 with HoraMigracion 3, the first run is tomorrow at
            // 03:00. Other units start about 10 seconds later.
            if (MiConfiguracion.UnidadesMigracion == TipoUnidadTiempoMigracion.Dias)
            {
                if (DateTime.Now.Hour < MiConfiguracion.HoraMigracion)
                    _FechaSiguienteMigracion = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, MiConfiguracion.HoraMigracion, 0, 0);
                else
                    _FechaSiguienteMigracion = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, MiConfiguracion.HoraMigracion, 0, 0).AddDays(1);
            }
            else
                _FechaSiguienteMigracion = DateTime.Now.AddSeconds(10);

            _Finalizar = false;
        }

        protected override void OnFinalizar()
        {
            _Finalizar = true;
        }

        protected override void OnProcesarEvento(PGNucleo.PGEvento evento)
        {
            // Timer events run the migration only if it is due, which RealizarMigracion checks; a
            // launch request must carry this service's ID (21) and arrive while no run is active.
            if ((evento as PGEvento_Timer10s) != null)
                RealizarMigracion();
            else if ((evento as PGEvento_LanzarMigracion) != null && IDServicio == (evento as PGEvento_LanzarMigracion).IDServicioMigracion && !EstaEjecutandoMigracion)
            {
                // Moving the due time to now lets the time check in RealizarMigracion pass.
                _FechaSiguienteMigracion = DateTime.Now;
                RealizarMigracion();
            }
        }

        #endregion //PGServicio
             
        #region Protected

        protected override Type ClaseConfiguracion
        {
            get { return typeof(ConfiguracionServicioMigracionLANRIRIA); }
        }

        #endregion        

        #region Privadas

        /// <summary>
        /// Null when the stored configuration is not the LANRIRIA type, because of the as cast.
        /// </summary>
        PAComun.Clases.ServicioMigracion.ConfiguracionServicioMigracionLANRIRIA MiConfiguracion
        {
            get { return Configuracion as PAComun.Clases.ServicioMigracion.ConfiguracionServicioMigracionLANRIRIA; }
        }

        void Migrador_EventoLog(string mensaje)
        {
            _Notificador.InsertarMensajeLog(mensaje);
        }
        

        void RealizarMigracion()
        {

            // Cleared at the end of the method and after a failed connection, but not on the
            // returns taken when _Finalizar is set.
            EstaEjecutandoMigracion = true;

            if (DateTime.Now >= _FechaSiguienteMigracion)
            {
                int minutos;
                MigradorLANRIRIA Migrador = new MigradorLANRIRIA();
                Migrador.Configuracion = MiConfiguracion;
                // The migrator's log lines reach the window through Migrador_EventoLog and the
                // notifier.
                Migrador.EventoLog += new MigradorLANRIRIA.Delegate_EventoLog(Migrador_EventoLog);

                if (_Finalizar)
                    return;

                try
                {
                    Migrador_EventoLog("*** Inicio del proceso de migración ***");
                    Migrador.Conectar();
                    PGLog.LogInfo("Iniciando el proceso de migración");
                    Migrador_EventoLog("Conexión establecida con el origen de la migración");
                }
                catch
                {
                    Migrador_EventoLog("!!!ERROR realizando la conexión con el origen de la migración. Revise la configuración del servicio");
                    PGLog.LogInfo("No se ha podido establecer conexión con el servidor remoto");
                    // A failed connection skips the normal schedule and retries in 10 minutes,
                    // whatever the configured units.
                    _FechaSiguienteMigracion = DateTime.Now.AddMinutes(10);
                    EstaEjecutandoMigracion = false;
                    return;
                }

                if (_Finalizar)
                {
                    Migrador.Desconectar();
                    return;
                }

                // A migration error is logged and swallowed, so the source is still disconnected
                // and the next run is scheduled as usual.
                try
                {
                    Migrador.Migrar();
                    Migrador_EventoLog("*** El servicio de migración ha finalizado correctamente ***");
                    PGLog.LogInfo("Fin el proceso de migración");
                }
                catch
                {
                    Migrador_EventoLog("!!! ERROR en el proceso de migración");
                    PGLog.LogInfo("***Error**** en el proceso de migración");
                }

                Migrador.Desconectar();

                if (_Finalizar)
                    return;



                // The next run counts from when this run ends. Minutos adds TiempoMigracion
                // minutes, and Horas adds TiempoMigracion × 60 minutes, so 2 gives 120 minutes.
                // Any other unit goes to HoraMigracion:00 today plus TiempoMigracion days, so 2
                // with hour 3 gives 03:00 two days from today.
                switch (MiConfiguracion.UnidadesMigracion)
                {
                    case TipoUnidadTiempoMigracion.Minutos:
                        minutos = 1;
                        _FechaSiguienteMigracion = DateTime.Now.AddMinutes((MiConfiguracion.TiempoMigracion * minutos));
                        break;

                    case TipoUnidadTiempoMigracion.Horas:
                        minutos = 60;
                        _FechaSiguienteMigracion = DateTime.Now.AddMinutes((MiConfiguracion.TiempoMigracion * minutos));
                        break;

                    default:
                        minutos = 24 * 60;
                        _FechaSiguienteMigracion = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, MiConfiguracion.HoraMigracion, 0, 0).AddDays(MiConfiguracion.TiempoMigracion);
                        break;
                }

                Migrador_EventoLog("Fecha de la siguiente migración: " + _FechaSiguienteMigracion.ToString());
            }
           

            EstaEjecutandoMigracion = false;
        }

        #endregion
    }
}
