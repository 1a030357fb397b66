using System.Collections.Generic;
using System.Net.FtpClient;
using PGNucleo;

namespace PAComun.Clases.ServicioMigracion
{
    /// <summary>
    /// Configuration of the migration services on Servicio_Migracion.Servicio_MigracionBase: the source database
    /// (Servidor, BaseDatos, Usuario, Password), the tables read from it (tablas, in the groups each migrator
    /// names), the fields of a fixed-width FTP file, and the schedule: every TiempoMigracion UnidadesMigracion, daily
    /// kinds at HoraMigracion o'clock.
    /// </summary>
    public class ConfiguracionServicioMigracionBase : PGConfiguracion
    {
        public virtual string[][] tablas { get; set; } = new string[0][];

        /// <summary>Name of the FTP file to migrate among those listed; null for none.</summary>
        public virtual string NombreArchivoFTP(FtpListItem[] lista) => null;

        /// <summary>Field names and widths of each line of the FTP file, in order.</summary>
        public virtual KeyValuePair<string, int>[] CamposFtp => new KeyValuePair<string, int>[0];

        public TipoUnidadTiempoMigracion UnidadesMigracion { get; set; } = TipoUnidadTiempoMigracion.DIAS;

        public int HoraMigracion { get; set; }

        public int TiempoMigracion { get; set; } = 1;

        public string Servidor { get; set; }

        public string BaseDatos { get; set; }

        public string Usuario { get; set; }

        public string Password { get; set; }
    }
}
