/*
 * Deserializes the XML kept in notification rules, saved reports and saved views. Each overload
 * handles an empty Configuracion differently.
 */
using BD;
using PAComun.Clases;
using PGNucleo;
using PGNucleo.Clases.Areas.PGBuscador;
using PGNucleo.Clases.Areas.PGConfigInforme;

namespace PAComun
{
    /// <summary>The XML of the notification rules, saved reports and their views.</summary>
    public static partial class ExtensionBD
    {
        public static ConfiguracionAccionesNotificacion LeerConfiguracion(this REC_ReglaNotificacion regla)
        {
            // Empty or null XML gives null here, unlike the PREA_ReglaNotificacion overload, which
            // returns an empty configuration.
            return string.IsNullOrEmpty(regla.Configuracion) ? null
                : (ConfiguracionAccionesNotificacion)PGObjetoSerializableXML.Deserializar(typeof(ConfiguracionAccionesNotificacion), regla.Configuracion);
        }

        public static PGConfigInforme LeerConfiguracion(this PGT_Informe informe)
        {
            // An empty report configuration becomes a new PGConfigInforme, so callers always get
            // an object.
            return string.IsNullOrEmpty(informe.Configuracion) ? new PGConfigInforme()
                : (PGConfigInforme)PGObjetoSerializableXML.Deserializar(typeof(PGConfigInforme), informe.Configuracion);
        }

        public static PGConfigBuscador LeerConfiguracion(this PGT_Vista vista)
        {
            // This overload has no empty check and passes no type, so the cast depends on the
            // stored XML describing a PGConfigBuscador.
            return (PGConfigBuscador)PGObjetoSerializableXML.Deserializar(vista.Configuracion);
        }
    }
}
