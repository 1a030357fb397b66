using BD;

namespace PAComun.Clases.Recursos
{
    /// <summary>Checks over resources and their configurations.</summary>
    public static class ValidacionRecurso
    {
        /// <summary>A resource with its configuration read (null when it has none).</summary>
        public class RecursoConfiguracion
        {
            public RecursoConfiguracion(REC_Recurso recurso)
            {
                Recurso = recurso;
                Configuracion = recurso.LeerConfiguracion();
            }

            public REC_Recurso Recurso { get; }

            public object Configuracion { get; }
        }
    }
}
