using BD;
using PAComun.ServicioAlarmas;
using PGNucleo;

namespace PAComun
{
    public static partial class ExtensionBD
    {
        /// <summary>The alarm settings that a group of workers keeps, or null.</summary>
        public static ConfiguracionGrupoTrabajador LeerConfiguracion(this SAT_GrupoTrabajador grupo)
        {
            return string.IsNullOrEmpty(grupo?.Configuracion) ? null : (ConfiguracionGrupoTrabajador)PGObjetoSerializableXML.Deserializar(typeof(ConfiguracionGrupoTrabajador), grupo.Configuracion);
        }
    }
}
