using PAComun.Clases.ServicioMigracion;

namespace Servicio_MigracionTELDELIA
{
    /// <summary>
    /// Migrator of the TELDELIA service. No file of the part says what it reads from MAZA or writes to Qualeto:
    /// it holds the service's configuration and connects, migrates and disconnects without moving any data.
    /// </summary>
    public class MigradorTELDELIA : Servicio_Migracion.Migrador
    {
        public ConfiguracionServicioMigracionTELDELIA Configuracion { get; set; }

        public override void Conectar()
        {
        }

        public override void Migrar()
        {
        }

        public override void Desconectar()
        {
        }
    }
}
