namespace Servicio_IntegracionAntenasFEIG.Properties
{
    /// <summary>The service's texts (Resources.resx beside it).</summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("Servicio_IntegracionAntenasFEIG.Properties.Resources", typeof(Resources).Assembly));

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string BDCache_Carga_Error => ResourceManager.GetString("BDCache_Carga_Error", Culture);

        internal static string BDCache_Carga_Ok => ResourceManager.GetString("BDCache_Carga_Ok", Culture);

        internal static string BDCache_Cargando => ResourceManager.GetString("BDCache_Cargando", Culture);

        internal static string Msj_Detectado => ResourceManager.GetString("Msj_Detectado", Culture);

        internal static string Msj_ErrorExcepcion => ResourceManager.GetString("Msj_ErrorExcepcion", Culture);

        internal static string OnNewNotification_ErrorAlRecuperarReaderAsociado => ResourceManager.GetString("OnNewNotification_ErrorAlRecuperarReaderAsociado", Culture);

        internal static string OnNewNotification_ErrorNoInstaladoRecursoAntena => ResourceManager.GetString("OnNewNotification_ErrorNoInstaladoRecursoAntena", Culture);

        internal static string OnNewNotification_ErrorNoInstaladoRecursoConcentrador => ResourceManager.GetString("OnNewNotification_ErrorNoInstaladoRecursoConcentrador", Culture);

        internal static string OnNewNotification_ErrorProcesandoNotificacion => ResourceManager.GetString("OnNewNotification_ErrorProcesandoNotificacion", Culture);

        internal static string OnNewNotification_ExcepcionAlRecuperarTagsLeidos => ResourceManager.GetString("OnNewNotification_ExcepcionAlRecuperarTagsLeidos", Culture);

        internal static string OnNewNotification_IncidenciaNoInstaladoRecursoAntena => ResourceManager.GetString("OnNewNotification_IncidenciaNoInstaladoRecursoAntena", Culture);

        internal static string OnNewNotification_IncidenciaNoInstaladoRecursoConcentrador => ResourceManager.GetString("OnNewNotification_IncidenciaNoInstaladoRecursoConcentrador", Culture);

        internal static string OnNewNotification_NotificacionErrorConcentrador => ResourceManager.GetString("OnNewNotification_NotificacionErrorConcentrador", Culture);

        internal static string Reader_Iniciado => ResourceManager.GetString("Reader_Iniciado", Culture);

        internal static string Reader_Iniciando => ResourceManager.GetString("Reader_Iniciando", Culture);

        internal static string Reader_Iniciando_InfoConcentrador => ResourceManager.GetString("Reader_Iniciando_InfoConcentrador", Culture);

        internal static string RecursoModificado_Antena => ResourceManager.GetString("RecursoModificado_Antena", Culture);

        internal static string RecursoModificado_Concentrador => ResourceManager.GetString("RecursoModificado_Concentrador", Culture);

        internal static string RecursoModificado_ModificacionesAplicadas => ResourceManager.GetString("RecursoModificado_ModificacionesAplicadas", Culture);

        internal static string RecursoModificado_ModificacionesCargadasEnCache => ResourceManager.GetString("RecursoModificado_ModificacionesCargadasEnCache", Culture);

        internal static string Servicio_Finalizado => ResourceManager.GetString("Servicio_Finalizado", Culture);

        internal static string Servicio_Finalizando => ResourceManager.GetString("Servicio_Finalizando", Culture);

        internal static string Servicio_IniciadoOk => ResourceManager.GetString("Servicio_IniciadoOk", Culture);

        internal static string Servicio_Iniciando => ResourceManager.GetString("Servicio_Iniciando", Culture);

        internal static string Servicio_IntegracionAntenasFEIG_DescripcionServicio => ResourceManager.GetString("Servicio_IntegracionAntenasFEIG_DescripcionServicio", Culture);

        internal static string Servicio_IntegracionAntenasFEIG_NombreServicio => ResourceManager.GetString("Servicio_IntegracionAntenasFEIG_NombreServicio", Culture);

        internal static string StartNotificationService_ErrorPuertoUtilizado => ResourceManager.GetString("StartNotificationService_ErrorPuertoUtilizado", Culture);

        internal static string TiempoEntreActualizacionesCacheBD_Establecido => ResourceManager.GetString("TiempoEntreActualizacionesCacheBD_Establecido", Culture);

    }
}
