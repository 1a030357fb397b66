using BD;
using PGNucleo;

namespace PAComun
{
    public static partial class ExtensionBD
    {
        /// <summary>Keeps the parameter's configuration (list, text...) as XML in the row.</summary>
        public static void EscribirConfiguracion(this SBA_TipoMotivoAccionParam parametro, object configuracion)
        {
            parametro.Configuracion = PGObjetoSerializableXML.Serializar(configuracion);
        }
    }
}
