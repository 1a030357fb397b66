namespace PAComun.SistemaAvisos
{
    public partial class SAActorAviso_Recurso
    {
        /// <summary>The resource's type (REC_TipoRecursos.ID), for the services that tell terminals from devices.</summary>
        public int IDTipoRecurso { get; set; }
    }
}
