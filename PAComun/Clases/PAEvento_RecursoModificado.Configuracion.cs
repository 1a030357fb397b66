namespace PAComun.Clases
{
    public partial class PAEvento_RecursoModificado
    {
        /// <summary>The resource's configuration (not only its other data) changed.</summary>
        public bool ConfiguracionModificada { get; set; }
    }
}
