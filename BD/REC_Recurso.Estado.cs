using System.Data.Linq.Mapping;

namespace BD
{
    public partial class REC_Recurso
    {
        /// <summary>State of the resource (PAComun.EstadoRecurso).</summary>
        [Column]
        public int? IDTipoEstadoRecurso { get; set; }
    }
}
