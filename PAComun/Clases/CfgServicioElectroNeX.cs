using PGNucleo;

namespace PAComun.Clases
{
    /// <summary>Configuration of the NX8751 hub service (part 021): how often the hubs are checked against the database.</summary>
    public class CfgServicioElectroNeX : PGConfiguracion
    {
        public int NumMinutosComprobarConcentradoresDispositivos { get; set; } = 30;

        /// <summary>A change to a hub's configuration makes the service check the hubs at once.</summary>
        public bool ComprobarConcentradoresSiCambios { get; set; } = true;
    }
}
