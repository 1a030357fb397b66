/*
 * Validates a room by resolving its parent from a source section ID to a local ID. The base
 * validation is not called.
 */
using Servicio_MigracionGaltevia.Properties;
using static Servicio_Migracion.Migrador;
using System;

namespace Servicio_MigracionGaltevia.Model.ObjetosMigrables.Zonas
{
    public class ObjetoMigrableHabitacionGaltevia : ObjetoMigrableHabitacion
    {
        protected override void Validar()
        {
            ObjetoMigrableSeccionGaltevia objSec = new ObjetoMigrableSeccionGaltevia();
            // The lookup uses the section type's TablaMigracion, "Seccion". For example, if that
            // source ID is stored as local 42, IDPadre becomes 42.
            int? idSeccion = BuscarIDQualetoDesdeIDOrigen(IDPadre, objSec.TablaMigracion);
            if (idSeccion == null) throw new Exception(string.Format(Resources.Migrador_ErrorMigrandoUnaHabitacionPadre, IDPadre));
            IDPadre = idSeccion.Value;
        }
    }
}
