using PGNucleo;

namespace Eventos
{
    /// <summary>A guard-tour round (its NFC readings share Guid) has ended at Fecha (the event's) and is to be processed.</summary>
    public class PGEvento_CerrarRonda : PGEvento
    {
        public string Guid { get; set; }
    }

    /// <summary>The rounds of a worker have changed; RepintarPlano asks the map views to redraw.</summary>
    public class PGEvento_InformacionRondaActualizada : PGEvento
    {
        public int? IDTrabajador { get; set; }
        public bool RepintarPlano { get; set; }
    }
}
