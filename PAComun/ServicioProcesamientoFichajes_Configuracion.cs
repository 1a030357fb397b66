using PGNucleo;

namespace PAComun
{
    /// <summary>Configuration of the punch processing service (051).</summary>
    public class ServicioProcesamientoFichajes_Configuracion : PGConfiguracion
    {
        /// <summary>
        /// Only processed punches this many minutes either side of now are notified. A missing punch is only known
        /// 30 minutes after its time (the service processes up to now - 30 min), so the default leaves room for it.
        /// </summary>
        public int NumMinutosNotificacion { get; set; } = 60;
    }
}
