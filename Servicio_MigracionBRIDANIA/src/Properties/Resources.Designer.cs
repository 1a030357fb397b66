namespace Servicio_MigracionBRIDANIA.Properties
{
    /// <summary>The part's strings (Resources.resx).</summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("Servicio_MigracionBRIDANIA.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        /// <summary>Busca una cadena traducida similar a Servicio de migración BRIDANIA.</summary>
        internal static string ServicioDeMigraciónBRIDANIA
        {
            get { return ResourceManager.GetString("ServicioDeMigraciónBRIDANIA"); }
        }
    }
}
