namespace PAComun.Clases
{
    public partial class PAEvento_RecursoModificado
    {
        public enum TipoAccion
        {
            Ninguna,
            Alta,
            Baja,
            Añadida = Alta,
            Eliminada = Baja
        }

        /// <summary>Whether the resource was added or removed.</summary>
        public TipoAccion AccionRealizada { get; set; }
    }
}
