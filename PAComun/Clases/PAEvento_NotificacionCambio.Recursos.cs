using System.Collections.Generic;

namespace PAComun.Clases
{
    public partial class PAEvento_NotificacionCambio
    {
        /// <summary>A resource that a MODIFICACION notice names, with its parent.</summary>
        public class RecursoModificado
        {
            public int IDRecurso { get; set; }
            public int? IDRecursoPadre { get; set; }
            public int IDTipoRecurso { get; set; }
        }

        public List<RecursoModificado> RecursosModificados { get; set; } = new List<RecursoModificado>();
    }
}
