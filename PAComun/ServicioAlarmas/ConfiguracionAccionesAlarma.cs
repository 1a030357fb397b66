using System.Collections.Generic;
using PGNucleo;

namespace PAComun.ServicioAlarmas
{
    /// <summary>What an alarm rule does (kept as XML in SAT_ReglaAlarmas.Configuracion): its list of actions.</summary>
    public partial class ConfiguracionAccionesAlarma : PGObjetoSerializableXML
    {
        public List<AccionAlarma> AccionesAlarma { get; set; } = new List<AccionAlarma>();
    }

    /// <summary>
    /// One action of an alarm rule. Each kind of action is a subclass; its file adds the XmlInclude that lets the
    /// rule's XML name it.
    /// </summary>
    public abstract partial class AccionAlarma
    {
    }
}
