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

        /// <summary>Adds the configuration's own fields (buttons...) to the form gc; true when it did.</summary>
        public virtual bool InicializarConfiguracion(GestorClase gc, bool contextoServidor)
        {
            return false;
        }

        public void EscribirEnBD(TipoConfiguracion tipo, int id)
        {
            int clave = Clave(tipo);
            using (BDDataContext dc = new BDDataContext())
            {
                PGT_Servicio servicio = dc.PGT_Servicios.FirstOrDefault(x => x.ID == id && x.Tipo == clave);
                if (servicio == null)
                {
                    servicio = new PGT_Servicio { ID = id, Tipo = clave };
                    dc.PGT_Servicios.InsertOnSubmit(servicio);
                }
                servicio.EscribirConfiguracion(this);
                dc.SubmitChanges();
            }
        }

        // A private configuration has a row of its own beside the service's; the host's settings are service 0's.
        private static int Clave(TipoConfiguracion tipo) => tipo == TipoConfiguracion.Privada ? (int)tipo : 0;

        /// <summary>The configuration of that type stored for id, or null when none is stored.</summary>
        public static object LeerDeBD(Type clase, TipoConfiguracion tipo, int id)
        {
            int clave = Clave(tipo);
            using (BDDataContext dc = new BDDataContext())
            {
                PGT_Servicio servicio = dc.PGT_Servicios.FirstOrDefault(x => x.ID == id && x.Tipo == clave);
                object r = servicio?.LeerConfiguracion();
                return clase.IsInstanceOfType(r) ? r : null;
            }
        }
    }
}
