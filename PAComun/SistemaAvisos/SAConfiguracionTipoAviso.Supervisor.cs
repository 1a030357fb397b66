namespace PAComun.SistemaAvisos
{
    public partial class SAConfiguracionTipoAviso
    {
        /// <summary>The group of workers (TRA_GrupoTrabajadors.ID) that supervises the notices of this type.</summary>
        public int? IDGrupoSupervisor { get; set; }
    }
}
