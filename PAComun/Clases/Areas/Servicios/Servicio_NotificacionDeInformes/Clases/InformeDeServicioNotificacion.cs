using System;
using System.Collections.Generic;

namespace PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Clases
{
    /// <summary>One section of the summary report: each subclass gives its results for a period.</summary>
    public abstract class InformeDeServicioNotificacion
    {
        /// <summary>The period [FechaInicio, FechaFin) of the report.</summary>
        public class ParametrosInforme
        {
            public DateTime FechaInicio { get; set; }

            public DateTime FechaFin { get; set; }
        }

        /// <summary>One line of a section: its title, value and comment.</summary>
        public class Resultado
        {
            public string Titulo { get; set; }

            public string Valor { get; set; }

            public string Comentario { get; set; }
        }

        public abstract string Titulo { get; }

        public abstract List<Resultado> Generar(ParametrosInforme parametros);
    }
}
