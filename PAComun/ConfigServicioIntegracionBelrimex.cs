using PGNucleo;

namespace PAComun
{
    /// <summary>Configuration of the Belrimex integration (part 029): the address and UDP port where its notices arrive.</summary>
    public class ConfigServicioIntegracionBelrimex : PGConfiguracion
    {
        /// <summary>Local address to receive on; null or empty receives on any.</summary>
        public string DireccionIP { get; set; }

        public int PuertoUDP { get; set; } = 6345;
    }
}
