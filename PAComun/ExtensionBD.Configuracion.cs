using BD;
using PGNucleo;

namespace PAComun
{
    /// <summary>
    /// Reading and writing the XML configurations that rows of the database keep.
    /// </summary>
    public static partial class ExtensionBD
    {
        public static object LeerConfiguracion(this PGT_Servicio servicio)
        {
            return string.IsNullOrEmpty(servicio?.Configuracion) ? null : PGObjetoSerializableXML.Deserializar(servicio.Configuracion);
        }

        public static void EscribirConfiguracion(this PGT_Servicio servicio, object configuracion)
        {
            servicio.Configuracion = PGObjetoSerializableXML.Serializar(configuracion);
        }
    }
}
