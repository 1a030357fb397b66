namespace Servicio_Migracion.Properties
{
    /// <summary>The texts of the migration base (Properties/Resources.resx).</summary>
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("Servicio_Migracion.Properties.Resources", typeof(Resources).Assembly));

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static string Servicio_Migracion_ERRORENELPROCESODEMIGRACION => ResourceManager.GetString("Servicio_Migracion_ERRORENELPROCESODEMIGRACION", Culture);

        public static string Servicio_Migracion_INICIODELPROCESODEMIGRACION => ResourceManager.GetString("Servicio_Migracion_INICIODELPROCESODEMIGRACION", Culture);

        public static string Servicio_Migracion_PROCESODEMIGRACIONFINALIZADOCORRECTAMENTE => ResourceManager.GetString("Servicio_Migracion_PROCESODEMIGRACIONFINALIZADOCORRECTAMENTE", Culture);
    }
}
