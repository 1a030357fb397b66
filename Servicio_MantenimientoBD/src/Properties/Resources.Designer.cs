namespace Servicio_MantenimientoBD.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Servicio_MantenimientoBD.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Servicio de mantenimiento de la BD.
        /// </summary>
        internal static string Servicio_MantenimientoBD_ServicioDeMantenimientoDeLaBD {
            get {
                return ResourceManager.GetString("Servicio_MantenimientoBD_ServicioDeMantenimientoDeLaBD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Servicio que realiza tareas de mantenimiento periódicas de la base de datos: eliminación de datos antiguos y copias de seguridad.
        /// </summary>
        internal static string Servicio_MantenimientoBD_ServicioQueRealizaTareasDeMantenimientoPeriodi_Etc {
            get {
                return ResourceManager.GetString("Servicio_MantenimientoBD_ServicioQueRealizaTareasDeMantenimientoPeriodi_Etc", resourceCulture);
            }
        }
    }
}
