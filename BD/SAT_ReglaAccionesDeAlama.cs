using System;
using System.Collections.Generic;
using System.Linq;

namespace BD
{
    /// <summary>A row of SAT_ReglaAccionesDeAlama: an alarm rule that applies, its order and its actions (XML).</summary>
    public partial class SAT_ReglaAccionesDeAlamaResult
    {
        public int ID { get; set; }

        public int Orden { get; set; }

        public string Configuracion { get; set; }
    }

    public partial class BDDataContext
    {
        /// <summary>
        /// Stored procedure: the rules (SAT_ReglaAlarmas) that apply today to an alarm of type idTipoAlarma raised by the
        /// resource idRecurso in the zone idZona. A rule applies when each of its conditions is empty or met: its alarm
        /// type, its resource or resource type, its zone being the alarm's zone or one above it, and today being a day of
        /// its calendar.
        /// </summary>
        public IEnumerable<SAT_ReglaAccionesDeAlamaResult> SAT_ReglaAccionesDeAlama(int? idRecurso, int? idZona, int? idTipoAlarma)
        {
            int? idTipoRecurso = REC_Recursos.Where(r => r.ID == idRecurso).Select(r => (int?)r.IDTipoRecurso).FirstOrDefault();
            List<int> zonas = new List<int>();
            for (int? z = idZona; z.HasValue && !zonas.Contains(z.Value); z = PLA_Zonas.Where(x => x.ID == z.Value).Select(x => x.IDPadre).FirstOrDefault())
                zonas.Add(z.Value);
            DateTime hoy = DateTime.Now;
            return SAT_ReglaAlarmas.ToList()
                .Where(r => (r.IDTipoAlarma == null || r.IDTipoAlarma == idTipoAlarma)
                    && (r.IDRecurso == null || r.IDRecurso == idRecurso)
                    && (r.IDTipoRecurso == null || r.IDTipoRecurso == idTipoRecurso)
                    && (r.IDZona == null || zonas.Contains(r.IDZona.Value))
                    && (r.IDCalendario == null || PAC_EsDiaDeCalendario(r.IDCalendario, hoy) == true))
                .Select(r => new SAT_ReglaAccionesDeAlamaResult { ID = r.ID, Orden = r.Orden, Configuracion = r.Configuracion })
                .ToList();
        }
    }
}
