using PGNucleo;

namespace PAComun.ServicioIntegracionMovil
{
    /// <summary>Configuration of the Android alarm app's service (part 032): the port of its REST service.</summary>
    public class ConfiguracionServicioIntegracionMovil : PGConfiguracion
    {
        public int Puerto { get; set; } = 8090;
    }
}
