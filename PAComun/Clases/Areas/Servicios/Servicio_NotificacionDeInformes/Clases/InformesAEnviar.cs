using System;
using System.Collections.Generic;
using PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Enum;

namespace PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Clases
{
    /// <summary>A saved report (PGT_Informe) sent by e-mail on its periodicity, and maybe saved as CSV.</summary>
    public class InformesAEnviar
    {
        public int IdInformeAEnviar { get; set; }

        /// <summary>The report's name, for the log.</summary>
        public string InformeAEnviar { get; set; }

        public TipoPeriodicidad Periodicidad { get; set; }

        /// <summary>Hour of the day (0-23) from which it is sent.</summary>
        public int HoraEnvio { get; set; }

        public List<DestinoInforme> Destinos { get; set; } = new List<DestinoInforme>();

        /// <summary>Folder and name where the CSV is also saved; the name may carry a date format after the separator.</summary>
        public string RutaFichero { get; set; }

        public string NombreFichero { get; set; }

        public DateTime UltimaNotificacionInforme { get; set; }
    }

    /// <summary>An address that receives a saved report.</summary>
    public class DestinoInforme
    {
        public string Destinatario { get; set; }
    }
}
