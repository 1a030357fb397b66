using BD;
using PAComun.ServicioAlarmas;
using PGNucleo;

namespace PAComun
{
    public static partial class ExtensionBD
    {
        /// <summary>The actions of an alarm rule (an empty list when it keeps none).</summary>
        public static ConfiguracionAccionesAlarma LeerConfiguracion(this SAT_ReglaAlarma regla)
        {
            return string.IsNullOrEmpty(regla?.Configuracion) ? new ConfiguracionAccionesAlarma() : (ConfiguracionAccionesAlarma)PGObjetoSerializableXML.Deserializar(typeof(ConfiguracionAccionesAlarma), regla.Configuracion);
        }
    }
}
