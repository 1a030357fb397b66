using System;
using System.Linq;
using System.Xml.Linq;
using BD;
using PAComun;

namespace PGNucleo
{
    /// <summary>
    /// Base of the configurations stored in the database: a service's in its PGT_Servicios row.
    /// </summary>
    public class PGConfiguracion : PGObjetoSerializableXML
    {
        public enum TipoConfiguracion
        {
            Servicio,
            Privada,
            Host
        }

        /// <summary>Throws when a value is not valid.</summary>
        public virtual void Validar()
        {
        }

        public void EscribirEnBD(TipoConfiguracion tipo, int id)
        {
            using (BDDataContext dc = new BDDataContext())
            {
                PGT_Servicio servicio = dc.PGT_Servicios.FirstOrDefault(x => x.ID == id);
                if (servicio == null)
                {
                    servicio = new PGT_Servicio { ID = id };
                    dc.PGT_Servicios.InsertOnSubmit(servicio);
                }
                servicio.EscribirConfiguracion(this);
                dc.SubmitChanges();
            }
        }

        /// <summary>The configuration of that type stored for id, or null when none is stored.</summary>
        public static object LeerDeBD(Type clase, TipoConfiguracion tipo, int id)
        {
            using (BDDataContext dc = new BDDataContext())
            {
                PGT_Servicio servicio = dc.PGT_Servicios.FirstOrDefault(x => x.ID == id);
                object r = servicio?.LeerConfiguracion();
                return clase.IsInstanceOfType(r) ? r : null;
            }
        }
    }
}
