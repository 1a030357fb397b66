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
            TrabajadoresGruposTareasAlarmasCambiados,
            PERMISOS_PER_OPCIONES_MENU_PANTALLA_TACTIL
        }

        public TipoNotificacion Tipo { get; set; }
    }
}
