/*
 * Runs a licensed background service that connects to a migration source, runs a MigradorTELDELIA
 * and disconnects, logging progress to the window and to PGLog. OnIniciar creates and stores a
 * default configuration if none exists, then sets the first run time. Every 10-second timer event
 * calls RealizarMigracion, which does nothing until _FechaSiguienteMigracion is reached. A
 * PGEvento_LanzarMigracion carrying this service's ID makes the run immediate. After each run the
 * next time is computed from the configured unit, and OnFinalizar sets a flag that the run checks
 * between its phases.
 */
using Eventos;
using PAComun.Clases.ServicioMigracion;
using PGNucleo;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Servicio_MigracionTELDELIA
{
    public class Servicio_MigracionTELDELIA : PGServicio
    {
        
        /// <summary>
        /// Built in the constructor from the window the base class exposes at that moment. If that
        /// window is not an FServicioMigracionTELDELIA, the cast gives null and window log lines
        /// are dropped.
        /// </summary>
        NotificadorInterfaz _Notificador = null;
        /// <summary>
        /// Set by OnFinalizar and cleared by OnIniciar. RealizarMigracion checks it before
        /// connecting, after connecting and after migrating, so a stop request ends the run between
        /// phases.
        /// </summary>
        bool _Finalizar = false;

        /// <summary>
        /// When the next run is due; RealizarMigracion compares it with DateTime.Now on every call.
        /// </summary>
        DateTime _FechaSiguienteMigracion;

        /// <summary>
        /// True while RealizarMigracion is running; a manual launch event is ignored while it is
        /// set.
        /// </summary>
        public Boolean EstaEjecutandoMigracion
        { get; set; }

        public Servicio_MigracionTELDELIA():base()
        {
            _Notificador = new NotificadorInterfaz();            
            _Notificador.Ventana = Ventana as FServicioMigracionTELDELIA;
        }

        public override int IDServicio
        {
            get { return 24; }
        }

        public override String Nombre
        {
            get
            {
                return global::Servicio_MigracionTELDELIA.Properties.Resources.Servicio_MigracionTELDELIA_ServicioDeMigracionDeTELDELIA;                
            }
        }

        public override String Descripcion
        {
            get { return global::Servicio_MigracionTELDELIA.Properties.Resources.Servicio_MigracionTELDELIA_ImportaInformacionDesdeMAZAQualeto; }
        }

        public override Image Imagen
        {
            get { return PAComun.Properties.Resources.Servicio_Migracion; }
        }

        override protected Type ClaseVentana
        {
            get { return typeof(FServicioMigracionTELDELIA); }
        }
        
		public override List<Type> ClasesEventoRecepcion
        {
            get
            {
                // The 10-second timer drives the schedule check; LanzarMigracion requests a manual
                // run.
                return new List<Type>() {typeof(PGEvento_Timer10s),
                                         typeof(PGEvento_LanzarMigracion)
                                        };
            }
        }

        public override bool RequiereLicencia
        {
            get
            {
                return true;
            }
        }
        
        override protected void OnIniciar()
        {
            // With no configuration, a default one is created and written to the database before
            // its fields are read below.
            if (null == MiConfiguracion) 
            {
                Configuracion = new ConfiguracionServicioMigracionTELDELIA();
                EscribirConfiguracionBD();
            }
            
            
            // Daily mode schedules the first run at HoraMigracion. With HoraMigracion 8, a start
            // at 06:30 gives today 08:00, while a start at 08:10 or 09:15 gives tomorrow 08:00.
            if (MiConfiguracion.UnidadesMigracion == TipoUnidadTiempoMigracion.DIAS)
            {               
                DateTime ahora = DateTime.Now;

                if (ahora.Hour < MiConfiguracion.HoraMigracion)
                    _FechaSiguienteMigracion = new DateTime(ahora.Year, ahora.Month, ahora.Day, MiConfiguracion.HoraMigracion, 0, 0);
                else
                    _FechaSiguienteMigracion = (new DateTime(ahora.Year, ahora.Month, ahora.Day, MiConfiguracion.HoraMigracion, 0, 0)).AddDays(1);
            }
            else
            {
                // Other units first run on the first timer tick at least 10 seconds after start.
                _FechaSiguienteMigracion = DateTime.Now.AddSeconds(10);
            }

            _Finalizar = false;
        }

        protected override void OnFinalizar()
        {
            _Finalizar = true;
        }

        protected override void OnProcesarEvento(PGEvento evento)
        {
            if (evento is PGEvento_Timer10s)
            {
                RealizarMigracion();
            }
            else if ((evento is PGEvento_LanzarMigracion) && (!EstaEjecutandoMigracion))
            {
                // Launch events aimed at other migration services are ignored.
                if (this.IDServicio == ((PGEvento_LanzarMigracion)evento).IDServicioMigracion)
                {
                    _FechaSiguienteMigracion = DateTime.Now;
                    RealizarMigracion();
                }
            }
        }

        protected override Type ClaseConfiguracion
        {
        	get { return typeof(ConfiguracionServicioMigracionTELDELIA); }
        }

        /// <summary>
        /// Typed view of the base Configuration; null when Configuration is null or of another
        /// type.
        /// </summary>
        ConfiguracionServicioMigracionTELDELIA MiConfiguracion
        {
            get { return Configuracion as ConfiguracionServicioMigracionTELDELIA; }
        }
        
        void Migrador_EventoLog(String mensaje)
        {
            _Notificador.InsertarMensajeLog(mensaje);
        }

        void RealizarMigracion()
        {
            EstaEjecutandoMigracion = true;

            // A manual launch sets the next run time to now, so it runs at once.
            if (DateTime.Now >= _FechaSiguienteMigracion)
            {
                // Each run gets a new migrator that takes the current configuration and reports
                // its log lines through Migrador_EventoLog.
                MigradorTELDELIA migrador = new MigradorTELDELIA();
                migrador.Configuracion = MiConfiguracion;
                migrador.EventoLog += new MigradorTELDELIA.Delegate_EventoLog(Migrador_EventoLog);

                if (_Finalizar)
                    return;

                try
                {
                    Migrador_EventoLog("*** Inicio del proceso de migración ***");
                    migrador.Conectar();
                    PGLog.LogInfo("Iniciando el proceso de migración");
                    Migrador_EventoLog("Conexión establecida con el origen de la migración");
                }
                catch
                {
                    // A failed connection skips the migration and clears the running flag. The
                    // retry time below ignores the configured unit.
                    Migrador_EventoLog("!!!ERROR realizando la conexión con el origen de la migración. Revise la configuración del servicio");
                    PGLog.LogInfo("No se ha podido establecer conexión con el servidor remoto");

                    //Ponemos la migración en 10 minutos
                    _FechaSiguienteMigracion = DateTime.Now.AddMinutes(10);
                    EstaEjecutandoMigracion = false;
                    return;
                }

                if (_Finalizar)
                {
                    // A stop request that arrives after connecting still disconnects before
                    // leaving.
                    migrador.Desconectar();
                    return;
                }

                try
                {
                    // A migration failure is only logged; the disconnect and rescheduling below
                    // still run.
                    migrador.Migrar();
                    Migrador_EventoLog("*** El servicio de migración ha finalizado correctamente ***");
                    PGLog.LogInfo("Fin el proceso de migración");
                }
                catch
                {
                    Migrador_EventoLog("!!! ERROR en el proceso de migración");
                    PGLog.LogInfo("***Error**** en el proceso de migración");
                }
                
                migrador.Desconectar();

                if (_Finalizar)
                    return;


                int iFactor = 1;

                // The next time counts from the end of this run. With TiempoMigracion 3, MINUTOS
                // gives now plus 3 minutes and HORAS gives now plus 180 minutes.
                switch (MiConfiguracion.UnidadesMigracion)
                {
                    case TipoUnidadTiempoMigracion.MINUTOS:
                        iFactor = 1;
                        _FechaSiguienteMigracion = DateTime.Now.AddMinutes(MiConfiguracion.TiempoMigracion * iFactor);
                        break;

                    case TipoUnidadTiempoMigracion.HORAS:
                        iFactor = 60;
                        _FechaSiguienteMigracion = DateTime.Now.AddMinutes(MiConfiguracion.TiempoMigracion * iFactor);
                        break;
                    default:
                        //Se migra siempre "tal" día a la tal hora
                        iFactor = 24 * 60;
                        // With HoraMigracion 8 and TiempoMigracion 2, a run finishing on any day
                        // schedules 08:00 two days later.
                        _FechaSiguienteMigracion = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, MiConfiguracion.HoraMigracion, 0, 0);
                        _FechaSiguienteMigracion = _FechaSiguienteMigracion.AddDays(MiConfiguracion.TiempoMigracion);
                        break;
                }

                Migrador_EventoLog("Fecha de la siguiente migración: " + _FechaSiguienteMigracion.ToString());
            }

            // Also reached when the run was not yet due, so a timer tick that does nothing still
            // leaves the flag cleared.
            EstaEjecutandoMigracion = false;
        }
    }
}
