namespace PAComun
{
    public static partial class ExtensionBD
    {
        /// <summary>Gives the resource (a handset) to the person, as AsignacionRecurso does; the caller submits.</summary>
        public static void AsignarRecurso(this BD.REC_Recurso recurso, BD.PAC_Persona persona)
        {
            Clases.Recursos.AsignacionRecurso.AsignarRecursoPersona(recurso, persona, true);
        }
    }
}
