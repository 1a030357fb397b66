using PGNucleo;

namespace PAComun.GestionPlazas
{
    /// <summary>A place (bed, room) changed: who occupies it or where it is.</summary>
    public class PGEvento_CambioPlaza : PGEvento
    {
    }
}
