using System;
using System.Drawing;
using PGNucleo;

namespace Servicio_MigracionMIRERIX
{
    /// <summary>
    /// Two-way migration with the MIRERIX care web API (MigradorMIRERIX): the first run starts at the first timer tick
    /// after the start, the next ones on the configured schedule or on a launch; what the migrator says is listed in the
    /// window.
    /// </summary>
    public class Servicio_MigracionMIRERIX : global::Servicio_Migracion.Servicio_Migracion
    {
        public override int IDServicio => 89;

        public override string Nombre => Properties.Resources.Servicio_Migracion_MIRERIX_NombreServicio;

        public override string Descripcion => string.Format(Properties.Resources.Servicio_Migracion_MIRERIX_DescripcionServicio, GetType().Assembly.GetName().Version);

        public override Image Imagen => PAComun.Properties.Resources.Servicio_Migracion;

        protected override Type ClaseVentana => typeof(FServicioMigracionMIRERIX);

        protected override Type ClaseConfiguracion => typeof(ConfiguracionServicio_MigracionMIRERIX);

        protected override void OnIniciar()
        {
            global::Servicio_Migracion.Migrador.ServicioMigracion = this;
            migrador = new MigradorMIRERIX((ConfiguracionServicio_MigracionMIRERIX)Configuracion);
            migrador.EventoLog += Migrador_EventoLog;
            _FechaSiguienteMigracion = DateTime.Now;
            _Finalizar = false;
        }

        public override void Migrador_EventoLog(string mensaje)
        {
            base.Migrador_EventoLog(mensaje);
            if (Ventana is FServicioMigracionMIRERIX ventana)
            {
                if (ventana.IsHandleCreated)
                    ventana.BeginInvoke(new Action(() => ventana.MensajeLog(mensaje)));
                else
                    ventana.MensajeLog(mensaje);
            }
        }
    }
}
