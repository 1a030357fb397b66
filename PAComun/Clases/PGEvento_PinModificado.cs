using PGNucleo;

namespace PAComun.Clases
{
    /// <summary>A worker's PIN changed.</summary>
    public class PGEvento_PinModificado : PGEvento
    {
        public int IDTrabajador { get; set; }
    }
}
