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
            Eliminada = Baja,
            /// <summary>Its data or configuration changed.</summary>
            Actualizado = 3
        }

        /// <summary>Whether the resource was added or removed.</summary>
        public TipoAccion AccionRealizada { get; set; }
    }
}
