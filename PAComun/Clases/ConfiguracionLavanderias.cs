namespace PAComun.Clases
{
    /// <summary>
    /// Configuration of the laundry service (part 039): days after which garments whose last reading failed are purged
    /// (0: never).
    /// </summary>
    public class ConfiguracionLavanderias : ConfiguracionWebsockets
    {
        public int DiasBorrarHistorial { get; set; }
    }
}
