namespace PAComun.Clases
{
    public partial class PAEvento_NotificacionCambio
    {
        /// <summary>What changed.</summary>
        public enum TipoNotificacion
        {
            MODIFICACION,
            RESET,
            MOTIVOS,
            MotivosCodificacion = MOTIVOS,
            TrabajadoresGruposTareasAlarmasCambiados
        }

        public TipoNotificacion Tipo { get; set; }
    }
}
