/*
 * Runs the scheduled migration as a hosted service. OnIniciar builds the MigradorGaltevia from the
 * saved settings, computes the first run time and starts a migration at once. The migrator reports
 * through EventoLog and through OnEndMigration, which logs the result, sends a change event on
 * success and schedules the next run. The base class fields _FechaSiguienteMigracion and
 * EstaEjecutandoMigracion carry the schedule and busy state between these steps.
 */
using System;
using System.Drawing;

using Servicio_Migracion;
using PAComun;
using PAComun.Clases;
using ServicioMigracion = PAComun.Clases.ServicioMigracion;
using Servicio_MigracionGaltevia.View;
using Servicio_MigracionGaltevia.Service.Configuracion;

namespace Servicio_MigracionGaltevia.Service
{
    public class Servicio_MigracionGaltevia : Servicio_Migracion.Servicio_Migracion
    {
        /// <summary>
        /// The window created by the base class, or null if it is not a FServicioMigracionGaltevia.
        /// Logging skips it when null.
        /// </summary>
        readonly FServicioMigracionGaltevia Vista;
        Cfg_Servicio_MigracionGaltevia currentConfig;

        public Servicio_MigracionGaltevia() : base()
        {
            Vista = Ventana as FServicioMigracionGaltevia;
        }

        public override int IDServicio { get { return 52; } }
        public override string Nombre { get { return Properties.Resources.Servicio_Migracion_Galtevia_NombreServicio; } }
        public override string Descripcion { get { return Properties.Resources.Servicio_Migracion_Galtevia_DescripcionServicio; } }
        public override Image Imagen { get { return PAComun.Properties.Resources.Servicio_Migracion; } }
        public override bool RequiereLicencia { get { return true; } }

        protected override Type ClaseVentana { get { return typeof(FServicioMigracionGaltevia); } }
        protected override Type ClaseConfiguracion { get { return typeof(Cfg_Servicio_MigracionGaltevia); } }

        protected override void OnIniciar()
        {
            // Later code reads the schedule from this field, so OnIniciar has to run before any
            // OnEndMigration call.
            currentConfig = Configuracion as Cfg_Servicio_MigracionGaltevia;

            migrador = new MigradorGaltevia(currentConfig.ApiKey, 10, true)
            {
                MigracionInicial = true,
                OnEndMigration = OnEndMigration
            };

            migrador.EventoLog += Migrador_EventoLog;
            Migrador.ServicioMigracion = this;

            // For daily runs, the first time is today at HoraMigracion if that hour is still
            // ahead, otherwise tomorrow. At 14:00 with HoraMigracion 3 this gives 03:00 tomorrow;
            // at 01:00 it gives 03:00 today.
            if (currentConfig.UnidadesMigracion == ServicioMigracion.TipoUnidadTiempoMigracion.Dias)
            {
                if (DateTime.Now.Hour < currentConfig.HoraMigracion)
                {
                    _FechaSiguienteMigracion = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, currentConfig.HoraMigracion, 0, 0);
                }
                else
                {
                    _FechaSiguienteMigracion = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, currentConfig.HoraMigracion, 0, 0).AddDays(1);
                }
            }
            else
            {
                // For other units the next run is due immediately.
                _FechaSiguienteMigracion = DateTime.Now;
            }
            _Finalizar = false;
            // Starts a migration right away, whatever time was just computed.
            RealizarMigracion();
        }

        /// <summary>
        /// Evento para registrar mensajes de log
        /// </summary>
        public override void Migrador_EventoLog(string mensaje)
        {
            // Invoke runs the message on the window's UI thread, since the migrator may log from
            // another thread. With no window, nothing is shown.
            Vista?.Invoke(new Action(() => { Vista.MensajeLog(mensaje); }));
        }

        /// <summary>
        /// Método que llama al proceso de migración principal
        /// </summary>
        protected override void RealizarMigracion()
        {
            Migrador.CrearDC();
            // The busy flag is set here and cleared only in OnEndMigration.
            EstaEjecutandoMigracion = true;
            Migrador.ServicioMigracion = this;
            try
            {
                Migrador_EventoLog("*** " + Servicio_Migracion.Properties.Resources.Servicio_Migracion_INICIODELPROCESODEMIGRACION + " ***");
                // Exceptions thrown synchronously by the migrator are caught and end the run as a
                // failure, so the schedule still advances.
                migrador?.ProcesoMigracion();
            }
            catch (Exception ex)
            {
                Migrador_EventoLog(ex.Message);
                OnEndMigration(false);
            }
        }

        private void OnEndMigration(bool migratedOK)
        {
            if (migratedOK)
            {
                Migrador_EventoLog("*** " + Servicio_Migracion.Properties.Resources.Servicio_Migracion_PROCESODEMIGRACIONFINALIZADOCORRECTAMENTE + " ***");
                PGNucleo.PGLog.LogInfo("Fin el proceso de migración");
                // Only a successful run sends PGEvento_CambioPlaza to the server.
                base.Servidor.EnviarEvento(this, new PAComun.GestionPlazas.PGEvento_CambioPlaza());
            }
            else
            {
                Migrador_EventoLog("!!! " + Servicio_Migracion.Properties.Resources.Servicio_Migracion_ERRORENELPROCESODEMIGRACION);
                PGNucleo.PGLog.LogInfo("***Error**** en el proceso de migración");
            }
            // The next run is scheduled after either outcome, before the busy flag is cleared.
            ActualizarFechaSiguienteMigracion();
            EstaEjecutandoMigracion = false;
        }

        private void ActualizarFechaSiguienteMigracion()
        {
            switch (currentConfig.UnidadesMigracion)
            {
                case ServicioMigracion.TipoUnidadTiempoMigracion.Dias:
                    // Daily: today's HoraMigracion plus TiempoMigracion days, so HoraMigracion 3
                    // with TiempoMigracion 1 gives 03:00 tomorrow. Hours and minutes are counted
                    // from the end of this run.
                    _FechaSiguienteMigracion = DateTime.Today.AddHours(currentConfig.HoraMigracion).AddDays(currentConfig.TiempoMigracion);
                    break;
                case ServicioMigracion.TipoUnidadTiempoMigracion.Horas:
                    _FechaSiguienteMigracion = DateTime.Now.AddHours(currentConfig.TiempoMigracion);
                    break;
                case ServicioMigracion.TipoUnidadTiempoMigracion.Minutos:
                    _FechaSiguienteMigracion = DateTime.Now.AddMinutes(currentConfig.TiempoMigracion);
                    break;
            }
        }
    }
}
