using BD;
using PAComun.Zonas;
using PGNucleo;

namespace PAComun
{
    public static partial class ExtensionBD
    {
        /// <summary>The zone's drawing settings (empty ones when it keeps none).</summary>
        public static PLAConfiguracionZona LeerConfiguracion(this PLA_Zona zona)
        {
            return (string.IsNullOrEmpty(zona?.Configuracion) ? null : PGObjetoSerializableXML.Deserializar(zona.Configuracion) as PLAConfiguracionZona) ?? new PLAConfiguracionZona();
        }
    }
}
