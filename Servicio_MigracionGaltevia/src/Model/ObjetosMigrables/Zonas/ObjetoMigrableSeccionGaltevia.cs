/*
 * Defines the section zone type, whose TablaMigracion is "Seccion". Validation resolves its parent
 * from a source floor ID to a local ID, or throws.
 */
using Servicio_Migracion.Clases.ObjetosMigrables;
using static Servicio_Migracion.Migrador;
using Servicio_MigracionGaltevia.Properties;
using System;

namespace Servicio_MigracionGaltevia.Model.ObjetosMigrables.Zonas
{
    public class ObjetoMigrableSeccionGaltevia : ObjetoMigrableZona
    {
        /// <summary>
        /// Room validation reads this name to find section IDs.
        /// </summary>
        public override string TablaMigracion => "Seccion";

        protected override void Validar()
        {
            ObjetoMigrablePlanta objPlanta = new ObjetoMigrablePlanta();
            // If no migrated floor matches IDPadre, an exception is thrown; otherwise IDPadre is
            // replaced by the floor's local ID.
            int? idPlanta = BuscarIDQualetoDesdeIDOrigen(IDPadre, objPlanta.TablaMigracion);
            if (idPlanta == null) throw new Exception(string.Format(Resources.Migrador_ErrorMigrandoUnaSeccionPadre, IDPadre));
            IDPadre = idPlanta.Value;
        }
    }
}
