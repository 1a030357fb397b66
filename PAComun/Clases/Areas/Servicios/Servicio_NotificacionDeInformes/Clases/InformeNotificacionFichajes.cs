/*
 * Produces the punches section's two figures. It loads the period's punches in one query, drops
 * the disabled ones, and returns the total and the manual count as Resultado rows.
 */
using System.Collections.Generic;
using System.Linq;
using BD;

namespace PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Clases
{
    /// <summary>The punches section of the summary report: punches of the period, and how many were manual.</summary>
    public class InformeNotificacionFichajes : InformeDeServicioNotificacion
    {
        public override string Titulo => "Fichajes";

        public override List<Resultado> Generar(ParametrosInforme parametros)
        {
            using (BDDataContext dc = new BDDataContext())
            {
                // The range is half-open, so a punch exactly at FechaFin counts in the next
                // period. The Deshabilitado test runs in memory after ToList and keeps rows where
                // it is false or null.
                List<PREA_Fichaje> fichajes = dc.PREA_Fichajes.Where(f => f.Fecha >= parametros.FechaInicio && f.Fecha < parametros.FechaFin).ToList().Where(f => f.Deshabilitado != true).ToList();
                return new List<Resultado>
                {
                    new Resultado { Titulo = "Fichajes", Valor = fichajes.Count.ToString(), Comentario = "Fichajes registrados en el periodo" },
                    new Resultado { Titulo = "Fichajes manuales", Valor = fichajes.Count(f => f.EsFichajeManual).ToString(), Comentario = "Fichajes introducidos a mano" }
                };
            }
        }
    }
}
