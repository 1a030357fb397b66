using PGNucleo;

namespace PAComun.ServicioAlarmas
{
    /// <summary>What the workers of a group may do with alarms (kept as XML in SAT_GrupoTrabajador.Configuracion).</summary>
    public partial class ConfiguracionGrupoTrabajador : PGObjetoSerializableXML
    {
        public bool PuedeAtenderAlarmas { get; set; }

        public bool PuedeAtenderAlarmasMedico { get; set; }
    }
}
