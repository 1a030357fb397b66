using System.Collections.Generic;
using PGNucleo;

namespace PAComun.ServicioAlarmas
{
    /// <summary>Part 016 asks that an alarm be shown on the displays IDDisplays (resources).</summary>
    public partial class NotificarAlarmaEnDisplay : PGEvento
    {
        public int? IDZona { get; set; }

        public int IDAviso { get; set; }

        public string TextoAlarma { get; set; }

        public string TextoMedio { get; set; }

        public string TextoCorto { get; set; }

        public List<int> IDDisplays { get; set; }

        public string GuidAlarma { get; set; }
    }

    /// <summary>Part 016 asks that an alarm be sent to the pagers IDBuscas (resources).</summary>
    public partial class NotificarAlarmaEnBusca : PGEvento
    {
        public int? IDZona { get; set; }

        public int IDAviso { get; set; }

        public string TextoAlarma { get; set; }

        public string TextoMedio { get; set; }

        public string TextoCorto { get; set; }

        public List<int> IDBuscas { get; set; }

        public string GuidAlarma { get; set; }
    }

    /// <summary>Part 016 tells the supervisors that an action of the alarm IDAviso was done (Accion: what kind).</summary>
    public partial class NotificarAccionRealizadaAlarma : PGEvento
    {
        public enum TAccion
        {
            Normal,
            Conectada,
            Codificada
        }

        public int IDAviso { get; set; }

        public TAccion Accion { get; set; }
    }
}
