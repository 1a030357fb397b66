using BD;
using PAComun.ServicioMantenimientoBD;
using PGNucleo;
using System.Collections.Generic;
using System.Drawing;
using System;

namespace Servicio_MantenimientoBD
{
    public class Servicio_MantenimientoBD : PGServicio
    {
        /// <summary>
        /// Holds the moment of the last run. Only its date is used to decide whether today's run is
        /// still pending.
        /// </summary>
        DateTime? _FechaUltimoDisparo;

        /// <summary>
        /// Devuelve la configuración del servicio leída.
        /// </summary>
        public Configuracion_Servicio_MantenimientoBD MiConfiguracion
        {
            get { return this.Configuracion as Configuracion_Servicio_MantenimientoBD; }
        }

        /// <summary>
        /// ID del servicio.
        /// </summary>
        public override int IDServicio
        {
            get { return 8; }
        }

        /// <summary>
        /// Nombre del servicio.
        /// </summary>
        public override string Nombre
        {
            get { return global::Servicio_MantenimientoBD.Properties.Resources.Servicio_MantenimientoBD_ServicioDeMantenimientoDeLaBD; }
        }

        /// <summary>
        /// Descripcion del servicio.
        /// </summary>
        public override string Descripcion
        {
            get { return global::Servicio_MantenimientoBD.Properties.Resources.Servicio_MantenimientoBD_ServicioQueRealizaTareasDeMantenimientoPeriodi_Etc; }
        }

        /// <summary>
        /// Imagen del servicio (Opcional).
        /// </summary>
        public override Image Imagen
        {
            get { return PAComun.Properties.Resources.Seccion_MantenimientoBD; }
        }
        
        /// <summary>
        /// clases de eventos que trata
        /// </summary>
        public override List<Type> ClasesEventoRecepcion
        {
            get { return new List<Type>() { typeof(Eventos.PGEvento_Timer1m) }; }
        }

        /// <summary>
        /// indica si el servicio requiere licencia
        /// </summary>
        public override bool RequiereLicencia
        {
            get { return true; }
        }

        protected override Type ClaseVentana
        {
            get { return null; }
        }

        protected override void OnIniciar()
        {
            //Primero intenta realizar el mantenimiento del día anterior
            _FechaUltimoDisparo = DateTime.Now.AddDays(-1);
            // The time of day is set to the configured hour so the date is yesterday; because of
            // this the first timer tick today can pass the once-a-day check, and the run happens
            // as soon as the configured time has arrived.
            _FechaUltimoDisparo = new DateTime(_FechaUltimoDisparo.Value.Year, _FechaUltimoDisparo.Value.Month,
                                                _FechaUltimoDisparo.Value.Day,MiConfiguracion.HoraEjecucion.Hour,
                                                MiConfiguracion.HoraEjecucion.Minute,0);
        }

        protected override Type ClaseConfiguracion
        {
            get { return typeof(Configuracion_Servicio_MantenimientoBD); }
        }

        protected override void OnFinalizar()
        {

        }

        protected override void OnProcesarEvento(PGNucleo.PGEvento evento)
        {
            if (evento is Eventos.PGEvento_Timer1m)
            {
                // This is called on every one-minute timer tick; the date and time checks keep it
                // to one run per day.
                RealizarMantenimientoBD();
            }
        }

        /// <summary>
        /// realiza el mantenimiento de la bd en función de los parámetros establecidos.
        /// </summary>
        private void RealizarMantenimientoBD() 
        {
            DateTime fechaActual = DateTime.Now;
            
            //Ya se ha realizado, solo se realiza una 
            //ejecución al día
            if ((string.Compare(fechaActual.ToString("yyyyMMdd"),
                    _FechaUltimoDisparo.Value.ToString("yyyyMMdd")) <= 0))
            {
                return;
            }

            // Times are turned into minutes since midnight so hour and minute are compared
            // together. For example, 02:30 becomes 150, and the run waits until minutosActuales is
            // at least 150.
            int minutosActuales = (fechaActual.Hour * 60) + fechaActual.Minute;
            int minutosEjecucion = ((MiConfiguracion.HoraEjecucion.Hour * 60) + MiConfiguracion.HoraEjecucion.Minute);

            //No ha llegado la hora de mantenimiento de la BD. (Se permite modicar la hora)
            if (minutosActuales < minutosEjecucion)
                return;

            //Indicamos que el mantenimiento se ha realizado hoy.
            _FechaUltimoDisparo = fechaActual;
            
            // Each step has its own catch so that a failure is logged and the later steps still
            // run. The backup comes last and runs even if a purge failed.
            using (BDDataContext bd = new BDDataContext())
            {
                try
                {
                    MiConfiguracion.EliminacionDatosAvisos.Ejecutar(bd);
                }
                catch (Exception ex)
                {
                    PGLog.LogError("Servicio " + Nombre + ": Error al eliminar datos de avisos.", ex);
                }

                try
                {
                    MiConfiguracion.EliminacionDatosAccesos.Ejecutar(bd);
                }
                catch (Exception ex)
                {
                    PGLog.LogError("Servicio " + Nombre + ": Error al eliminar datos de accesos.", ex);
                }

                try
                {
                    MiConfiguracion.EliminacionDatosVisitas.Ejecutar(bd);
                }
                catch (Exception ex)
                {
                    PGLog.LogError("Servicio " + Nombre + ": Error al eliminar datos de visitas.", ex);
                }

                try
                {
                    MiConfiguracion.CopiasSeguridadBD.Ejecutar(bd);
                }
                catch (Exception ex)
                {
                    PGLog.LogError("Servicio " + Nombre + ": Error al realizar la copia de seguridad.", ex);
                }
            }
        }
    }
}
