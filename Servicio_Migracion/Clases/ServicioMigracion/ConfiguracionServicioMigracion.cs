using System.Collections.Generic;
using PAComun.Clases.ServicioMigracion;
using PGNucleo;

namespace Servicio_Migracion.Clases.ServicioMigracion
{
    /// <summary>
    /// Configuration of the migrations on Servicio_Migracion.Servicio_Migracion: what is migrated, imported and
    /// exported, the zones of new rooms and beds and the zones whose plans are taken, and the schedule (every
    /// TiempoMigracion UnidadesMigracion, daily ones at HoraMigracion o'clock).
    /// </summary>
    public class ConfiguracionServicioMigracion : PGConfiguracion
    {
        /// <summary>A zone chosen in the configuration.</summary>
        public class ZonaSeleccionada
        {
            public int IDZona { get; set; }
        }

        public TipoUnidadTiempoMigracion UnidadesMigracion { get; set; } = TipoUnidadTiempoMigracion.Horas;

        public int TiempoMigracion { get; set; } = 1;

        public int HoraMigracion { get; set; }

        public bool MigrarTrabajadores { get; set; }

        public bool EliminarTrabajador { get; set; }

        public bool MigrarZonas { get; set; }

        public bool MigrarClientes { get; set; }

        public bool EliminarCliente { get; set; }

        public bool ImportarTareas { get; set; }

        public bool ExportarTareas { get; set; }

        /// <summary>How many days back the first run looks for finished tasks to export.</summary>
        public int DiasExportarTareas { get; set; } = 1;

        public bool ExportarAlarmas { get; set; }

        public bool ExportarFichajes { get; set; }

        public bool UsarTrabajadorCodificacion { get; set; }

        public int? IDZonaHabitacion { get; set; }

        public int? IDZonaCama { get; set; }

        public List<ZonaSeleccionada> SeleccionZona { get; set; } = new List<ZonaSeleccionada>();
    }
}
