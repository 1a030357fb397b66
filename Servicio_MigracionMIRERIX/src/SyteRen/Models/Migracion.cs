using static Servicio_Migracion.Migrador;

namespace SyteRen.Models
{
    /// <summary>
    /// One step of a run: its migrator, from where to where, and whether what the source no longer holds is removed.
    /// </summary>
    public class Migracion
    {
        public string Nombre { get; set; }

        public MigradorObjetosMigrables Migrador { get; set; }

        public bool EliminarRegistros { get; set; }

        public DestinoMigracion Origen { get; set; } = DestinoMigracion.Mirerix;

        public DestinoMigracion Destino { get; set; } = DestinoMigracion.Qualeto;

        public TipoMigracion Tipo { get; set; } = TipoMigracion.Importación;
    }
}
