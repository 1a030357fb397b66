using BD;

namespace PAComun.Clases.Recursos
{
    /// <summary>Making resources.</summary>
    public static class CreacionRecursos
    {
        /// <summary>A location tag of the type, with its code as serial number and configuration (DispositivoRoamAlert); the caller submits.</summary>
        public static REC_Recurso CrearTagLocalizacion(string codigo, REC_TipoRecurso tipo)
        {
            REC_Recurso tag = new REC_Recurso { Nombre = codigo, NSerie = codigo, IDTipoRecurso = tipo.ID, IDTipoEstadoRecurso = (int)EstadoRecurso.DISPONIBLE };
            tag.Configuracion = new ConfiguracionRecursosXML.DispositivoRoamAlert { Codigo = codigo }.Serializar();
            return tag;
        }
    }
}
