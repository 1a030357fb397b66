namespace Servicio_MigracionGaltevia.Properties {
    /// <summary>
    ///   a class of resources that have been localized.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Servicio_MigracionGaltevia.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   busca una cadena traducida similar a 0_ParametrosAPI.
        /// </summary>
        internal static string Categoria_0_ParametrosAPI {
            get {
                return ResourceManager.GetString("Categoria_0_ParametrosAPI", resourceCulture);
            }
        }
        
        /// <summary>
        ///   busca una cadena traducida similar a 1Seccion_TiempoMigracion.
        /// </summary>
        internal static string Categoria_1Seccion_TiempoMigracion {
            get {
                return ResourceManager.GetString("Categoria_1Seccion_TiempoMigracion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   busca una cadena traducida similar a Error al intentar conectar con Galtevia.
        /// </summary>
        internal static string FalloConexionGaltevia {
            get {
                return ResourceManager.GetString("FalloConexionGaltevia", resourceCulture);
            }
        }
        
        /// <summary>
        ///   busca una cadena traducida similar a Error migrando una cama padre.
        /// </summary>
        internal static string Migrador_ErrorMigrandoUnaCamaPadre {
            get {
                return ResourceManager.GetString("Migrador_ErrorMigrandoUnaCamaPadre", resourceCulture);
            }
        }
        
        /// <summary>
        ///   busca una cadena traducida similar a Error migrando una habitación padre.
        /// </summary>
        internal static string Migrador_ErrorMigrandoUnaHabitacionPadre {
            get {
                return ResourceManager.GetString("Migrador_ErrorMigrandoUnaHabitacionPadre", resourceCulture);
            }
        }
        
        /// <summary>
        ///   busca una cadena traducida similar a Error migrando una sección padre.
        /// </summary>
        internal static string Migrador_ErrorMigrandoUnaSeccionPadre {
            get {
                return ResourceManager.GetString("Migrador_ErrorMigrandoUnaSeccionPadre", resourceCulture);
            }
        }
        
        /// <summary>
        ///   busca una cadena traducida similar a Migración de datos con la plataforma Galtevia.
        /// </summary>
        internal static string Servicio_Migracion_Galtevia_DescripcionServicio {
            get {
                return ResourceManager.GetString("Servicio_Migracion_Galtevia_DescripcionServicio", resourceCulture);
            }
        }
        
        /// <summary>
        ///   busca una cadena traducida similar a Servicio de migración de datos con Galtevia.
        /// </summary>
        internal static string Servicio_Migracion_Galtevia_NombreServicio {
            get {
                return ResourceManager.GetString("Servicio_Migracion_Galtevia_NombreServicio", resourceCulture);
            }
        }
        
        /// <summary>
        ///   busca una cadena traducida similar a La prueba de conexión se realizó correctamente.
        /// </summary>
        internal static string TestConexionCorrecta {
            get {
                return ResourceManager.GetString("TestConexionCorrecta", resourceCulture);
            }
        }
    }
}
