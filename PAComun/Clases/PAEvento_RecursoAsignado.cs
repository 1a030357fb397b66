using PGNucleo;

namespace PAComun.Clases
{
    /// <summary>Tells that the assignable resource IDRecurso (a card...) passed from IDPersonaAnterior to IDPersonaActual (null: freed).</summary>
    public class PAEvento_RecursoAsignado : PGEvento
    {
        public int IDRecurso { get; set; }

        public int IDTipoRecurso { get; set; }

        public int? IDPersonaActual { get; set; }

        public int? IDPersonaAnterior { get; set; }
    }
}
