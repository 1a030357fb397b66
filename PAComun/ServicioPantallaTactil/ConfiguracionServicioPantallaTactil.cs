using PGNucleo;

namespace PAComun.ServicioPantallaTactil
{
    /// <summary>
    /// Configuration of the touch-screen service (part 050), which the NX0418 console service (part 033) uses too.
    /// DireccionBroadcast: where the consoles' UDP discovery frames go (the broadcast address; 127.0.0.1 keeps them on
    /// this machine).
    /// </summary>
    public partial class ConfiguracionServicioPantallaTactil : PGConfiguracion
    {
        public string DireccionBroadcast { get; set; } = "255.255.255.255";
    }
}
