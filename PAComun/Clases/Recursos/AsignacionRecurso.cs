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
            // A new resource reaches the context through the person's resources (as the designer's association does).
            if (persona != null && !persona.REC_Recursos.Contains(recurso))
                persona.REC_Recursos.Add(recurso);
        }
    }
}
