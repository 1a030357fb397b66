namespace Servicio_NotificacionDeInformes.Properties
{
    /// <summary>The HTML templates of the summary and saved-report mails; the code replaces their @@ placeholders (ResourcesHTML.resx).</summary>
    internal class ResourcesHTML
    {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;

        internal static System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new System.Resources.ResourceManager("Servicio_NotificacionDeInformes.Properties.ResourcesHTML", typeof(ResourcesHTML).Assembly));

        internal static System.Globalization.CultureInfo Culture { get => resourceCulture; set => resourceCulture = value; }

        internal static string HTML_InicioDocumento => ResourceManager.GetString("HTML_InicioDocumento", resourceCulture);

        internal static string HTML_InicioDocumentoAutomatico => ResourceManager.GetString("HTML_InicioDocumentoAutomatico", resourceCulture);

        internal static string HTML_LineaEnBlanco => ResourceManager.GetString("HTML_LineaEnBlanco", resourceCulture);

        internal static string HTML_Modulo => ResourceManager.GetString("HTML_Modulo", resourceCulture);

        internal static string HTML_Resultado => ResourceManager.GetString("HTML_Resultado", resourceCulture);

        internal static string HTML_FinDocumento => ResourceManager.GetString("HTML_FinDocumento", resourceCulture);
    }
}
