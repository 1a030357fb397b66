using System.Collections.Generic;
using System.Xml.Serialization;

namespace PAComun.ServicioAlarmas
{
    /// <summary>Sends the rule's alarms to the NX0418 consoles Consolas (−65 resources), as their main or reserve consoles.</summary>
    public partial class AccionAlarma_EnviarConsolaEnfermeraNX0418 : AccionAlarma
    {
        public enum TipoConsola
        {
            Principal,
            Reserva,
            PRINCIPAL = Principal,
            RESERVA = Reserva
        }

        public List<int> Consolas { get; set; } = new List<int>();

        public TipoConsola Tipo { get; set; }
    }

    [XmlInclude(typeof(AccionAlarma_EnviarConsolaEnfermeraNX0418))]
    public abstract partial class AccionAlarma
    {
    }
}
