using PGNucleo;

namespace PAComun.Clases
{
    /// <summary>Tells that the resource IDRecurso, of type IDTipoRecurso, has been changed (its configuration, its data).</summary>
    public partial class PAEvento_RecursoModificado : PGEvento
    {
        public int IDRecurso { get; set; }

        public int IDTipoRecurso { get; set; }

        public int? IDRecursoPadre { get; set; }
    }
}
