/*
 * Lists the kinds of change that a notification event reports through Tipo.
 */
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
            PERMISOS_PER_OPCIONES_MENU_PANTALLA_TACTIL,
            ConfigModificadaTipoMotivo = MOTIVOS,
            /// <summary>
            /// MotivosCodificacion and ConfigModificadaTipoMotivo are aliases of MOTIVOS (2), so
            /// this explicit value gives 5. Left implicit, it would follow the alias and take 3,
            /// which clashes with TrabajadoresGruposTareasAlarmasCambiados.
            /// </summary>
            RestriccionesSoloLectura = PERMISOS_PER_OPCIONES_MENU_PANTALLA_TACTIL + 1,
            Imagenes,
            ConfigModificadaReglasAlarma,
            ConfigModificadaZonas,
            CambioProcesos,
            /// <summary>Places and clients may have changed (a migration run).</summary>
            General
        }

        public TipoNotificacion Tipo { get; set; }
    }
}
