namespace Servicio_NotificacionDeInformes.Properties
{
    /// <summary>The texts of the service (Resources.resx).</summary>
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;

        internal static System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new System.Resources.ResourceManager("Servicio_NotificacionDeInformes.Properties.Resources", typeof(Resources).Assembly));

        internal static System.Globalization.CultureInfo Culture { get => resourceCulture; set => resourceCulture = value; }

        internal static string Informe => ResourceManager.GetString("Informe", resourceCulture);

        internal static string InformeAutomatico => ResourceManager.GetString("InformeAutomatico", resourceCulture);

        internal static string PalabraCentro => ResourceManager.GetString("PalabraCentro", resourceCulture);

        internal static string PalabraPeriodo => ResourceManager.GetString("PalabraPeriodo", resourceCulture);

        internal static string Parametros => ResourceManager.GetString("Parametros", resourceCulture);

        internal static string Pie => ResourceManager.GetString("Pie", resourceCulture);

        internal static string SeparadorFormatoFechaGuardarFichero => ResourceManager.GetString("SeparadorFormatoFechaGuardarFichero", resourceCulture);

        internal static string Servicio_NotificacionDeInformes_Ano => ResourceManager.GetString("Servicio_NotificacionDeInformes_Ano", resourceCulture);

        internal static string Servicio_NotificacionDeInformes_Dia => ResourceManager.GetString("Servicio_NotificacionDeInformes_Dia", resourceCulture);

        internal static string Servicio_NotificacionDeInformes_Incidencia => ResourceManager.GetString("Servicio_NotificacionDeInformes_Incidencia", resourceCulture);

        internal static string Servicio_NotificacionDeInformes_InformeDeResultados => ResourceManager.GetString("Servicio_NotificacionDeInformes_InformeDeResultados", resourceCulture);

        internal static string Servicio_NotificacionDeInformes_LaConfiguracionActualIndicaQueLasNotificacione_Etc => ResourceManager.GetString("Servicio_NotificacionDeInformes_LaConfiguracionActualIndicaQueLasNotificacione_Etc", resourceCulture);

        internal static string Servicio_NotificacionDeInformes_Mes => ResourceManager.GetString("Servicio_NotificacionDeInformes_Mes", resourceCulture);

        internal static string Servicio_NotificacionDeInformes_NoResponderEsteMensajeHaSidoEnviadoDeManeraAut_Etc => ResourceManager.GetString("Servicio_NotificacionDeInformes_NoResponderEsteMensajeHaSidoEnviadoDeManeraAut_Etc", resourceCulture);

        internal static string Servicio_NotificacionDeInformes_NotificacionDeIncidenciasQualetoEnCentro => ResourceManager.GetString("Servicio_NotificacionDeInformes_NotificacionDeIncidenciasQualetoEnCentro", resourceCulture);

        internal static string Servicio_NotificacionDeInformes_Observaciones => ResourceManager.GetString("Servicio_NotificacionDeInformes_Observaciones", resourceCulture);

        internal static string Servicio_NotificacionDeInformes_Primera => ResourceManager.GetString("Servicio_NotificacionDeInformes_Primera", resourceCulture);

        internal static string Servicio_NotificacionDeInformes_Recurso => ResourceManager.GetString("Servicio_NotificacionDeInformes_Recurso", resourceCulture);

        internal static string Servicio_NotificacionDeInformes_Semana => ResourceManager.GetString("Servicio_NotificacionDeInformes_Semana", resourceCulture);

        internal static string Servicio_NotificacionDeInformes_ServicioDeNotificacionDeInformes => ResourceManager.GetString("Servicio_NotificacionDeInformes_ServicioDeNotificacionDeInformes", resourceCulture);

        internal static string Servicio_NotificacionDeInformes_ServicioQueSegpnSuConfiguracionEnviaInformesPo_Etc => ResourceManager.GetString("Servicio_NotificacionDeInformes_ServicioQueSegpnSuConfiguracionEnviaInformesPo_Etc", resourceCulture);

        internal static string Servicio_NotificacionDeInformes_TABLADEINCIDENCIAS => ResourceManager.GetString("Servicio_NotificacionDeInformes_TABLADEINCIDENCIAS", resourceCulture);

        internal static string Servicio_NotificacionDeInformes_TipoDeRecurso => ResourceManager.GetString("Servicio_NotificacionDeInformes_TipoDeRecurso", resourceCulture);

        internal static string Servicio_NotificacionDeInformes_TiposDeDispositivosQueSeMuestran => ResourceManager.GetString("Servicio_NotificacionDeInformes_TiposDeDispositivosQueSeMuestran", resourceCulture);

        internal static string Servicio_NotificacionDeInformes_TiposDeIncidenciasQueSeMuestran => ResourceManager.GetString("Servicio_NotificacionDeInformes_TiposDeIncidenciasQueSeMuestran", resourceCulture);

        internal static string Servicio_NotificacionDeInformes_Todas => ResourceManager.GetString("Servicio_NotificacionDeInformes_Todas", resourceCulture);

        internal static string Servicio_NotificacionDeInformes_Todos => ResourceManager.GetString("Servicio_NotificacionDeInformes_Todos", resourceCulture);

        internal static string Servicio_NotificacionDeInformes_Total => ResourceManager.GetString("Servicio_NotificacionDeInformes_Total", resourceCulture);

        internal static string Servicio_NotificacionDeInformes_TotalDeIncidenciasPendientesDeFinalizar => ResourceManager.GetString("Servicio_NotificacionDeInformes_TotalDeIncidenciasPendientesDeFinalizar", resourceCulture);

        internal static string Servicio_NotificacionDeInformes_Ultima => ResourceManager.GetString("Servicio_NotificacionDeInformes_Ultima", resourceCulture);

        internal static string Servicio_NotificacionDeInformes_Zona => ResourceManager.GetString("Servicio_NotificacionDeInformes_Zona", resourceCulture);

        internal static string SinParametros => ResourceManager.GetString("SinParametros", resourceCulture);

        internal static string Titulo => ResourceManager.GetString("Titulo", resourceCulture);
    }
}
