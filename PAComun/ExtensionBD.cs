/*
 * Turns a resource's XML into its ConfiguracionRecursoXML. A null resource, empty XML, or XML of
 * another type all give null, the last because of the as cast.
 */
using BD;
using PGNucleo;

namespace PAComun
{
    /// <summary>Reading the XML configuration (PAComun.ConfiguracionRecursosXML) that a resource keeps.</summary>
    public static partial class ExtensionBD
    {
        public static ConfiguracionRecursosXML.ConfiguracionRecursoXML LeerConfiguracion(this REC_Recurso recurso)
        {
            return string.IsNullOrEmpty(recurso?.Configuracion) ? null : PGObjetoSerializableXML.Deserializar(recurso.Configuracion) as ConfiguracionRecursosXML.ConfiguracionRecursoXML;
        }
    }
}
