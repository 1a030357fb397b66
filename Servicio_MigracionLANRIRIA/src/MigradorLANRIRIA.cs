using PAComun.Clases.ServicioMigracion;

namespace Servicio_MigracionLANRIRIA
{
    /// <summary>
    /// Migrator of the LANRIRIA service. No file of the part says what it reads from SIVSA or writes to Qualeto:
    /// it holds the service's configuration and connects, migrates and disconnects without moving any data.
    /// </summary>
    public class MigradorLANRIRIA : Servicio_Migracion.Migrador
    {
        public ConfiguracionServicioMigracionLANRIRIA Configuracion { get; set; }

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
