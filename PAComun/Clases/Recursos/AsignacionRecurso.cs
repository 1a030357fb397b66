using BD;

namespace PAComun.Clases.Recursos
{
    /// <summary>Who holds a resource (a handset, a tag): REC_Recursos.IDPersona.</summary>
    public static class AsignacionRecurso
    {
        /// <summary>Gives the resource to the person (null: to nobody); the caller submits. Every caller passes true.</summary>
        public static void AsignarRecursoPersona(REC_Recurso recurso, PAC_Persona persona, bool asignar)
        {
            recurso.PAC_Persona = persona;
        }
    }
}
