using PGNucleo;

namespace PAComun.Clases
{
    /// <summary>Tells the services that data they keep has changed.</summary>
    public partial class PAEvento_NotificacionCambio : PGEvento
    {
    }
}
