using System.Linq;
using BD;

namespace Servicio_Migracion
{
    public abstract partial class Servicio_MigracionBase
    {
        /// <summary>
        /// Gives the migrated users' cards access on the VIRDI readers (and the Bravero terminals) that part 030 drives:
        /// each user of the last processed table who holds a card and has no settings there gets card clocking
        /// (VIR_Personas, KIM_Personas).
        /// </summary>
        protected void AsociarPermisosTarjetaLectoresVirdiBravero()
        {
            using (BDDataContext dc = new BDDataContext())
            {
                var ids = dc.MIG_Migracions.Where(m => m.Tabla == MUsuario).Select(m => m.IDQualeto).ToList()
                    .Where(id => dc.REC_Recursos.Any(r => r.IDPersona == id)).ToList();
                int n = 0;
                foreach (int id in ids)
                {
                    if (!dc.VIR_Personas.Any(v => v.IDPersona == id))
                    {
                        dc.VIR_Personas.InsertOnSubmit(new VIR_Persona { IDPersona = id, FichajeConTarjeta = true });
                        n++;
                    }
                    if (!dc.KIM_Personas.Any(k => k.IDPersona == id))
                        dc.KIM_Personas.InsertOnSubmit(new KIM_Persona { IDPersona = id });
                }
                dc.SubmitChanges();
                Migrador_EventoLog("Permisos de tarjeta en los lectores VIRDI: " + n + " usuarios nuevos");
            }
        }
    }
}
