namespace PAComun.Clases.ServicioMigracion
{
    /// <summary>Configuration of the TASY migration (part 047): tablas[0] holds the patients' and the staff's tables.</summary>
    public class ConfiguracionServicioMigracionTASY : ConfiguracionServicioMigracionBase
    {
        public ConfiguracionServicioMigracionTASY()
        {
            tablas = new[] { new[] { "PACIENTES", "USUARIOS" } };
        }
    }
}
