namespace PAComun.Clases.ServicioMigracion
{
    /// <summary>
    /// Configuration of the RH Pro migration (part 044): the source tables in three groups, staff (tablas[0]),
    /// residents (tablas[1]) and cards (tablas[2]).
    /// </summary>
    public class ConfiguracionServicioMigracionRHPro : ConfiguracionServicioMigracionBase
    {
        public ConfiguracionServicioMigracionRHPro()
        {
            tablas = new[] { new[] { "Personal" }, new[] { "Residentes" }, new[] { "Tarjetas" } };
        }
    }
}
