using System;
using System.Collections.Generic;
using PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Clases;
using PGNucleo;

namespace PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.ConfiguracionServicio
{
    /// <summary>
    /// Configuration of the report notification service (part 049): the summary reports (periods, hour, groups),
    /// the incidence notifications (start hour, intervals, last dates) and the saved reports sent on their own.
    /// </summary>
    public class Configuracion_Servicio_NotificacionDeInformes : PGConfiguracion
    {
        public bool Activo { get; set; }

        public bool EnvioDiario { get; set; }

        public bool EnvioSemanal { get; set; }

        public bool EnvioMensual { get; set; }

        public bool EnvioAnual { get; set; }

        /// <summary>The summaries go out from this time of day (its date is not used).</summary>
        public DateTime HoraEnvio { get; set; } = DateTime.Today.AddHours(8);

        /// <summary>The profiles (IDPerfil) of the users whose workers receive the summaries.</summary>
        public List<int> GruposEnvio { get; set; } = new List<int>();

        /// <summary>The incidence notifications start at this time of day.</summary>
        public DateTime HoraInicioEnvioNotificaciones { get; set; } = DateTime.Today;

        /// <summary>Hours between two incidence e-mails.</summary>
        public int IntervaloNotificacionEMail { get; set; } = 24;

        /// <summary>Hours between two incidence SMS.</summary>
        public int IntervaloNotificacionSMS { get; set; } = 24;

        public DateTime? UltimaFechaNotificacionEmail { get; set; }

        public DateTime? UltimaFechaNotificacionSMS { get; set; }

        public bool ActivarEnvioAutomaticoInformes { get; set; }

        public List<InformesAEnviar> ListaInformesEnviar { get; set; } = new List<InformesAEnviar>();
    }
}
