namespace Servicio_IntegracionNorlador.Properties {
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
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Servicio_IntegracionNorlador.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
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
        ///   Busca una cadena traducida similar a Habitación=H;Cama=C.
        /// </summary>
        internal static string Abreviaturas {
            get {
                return ResourceManager.GetString("Abreviaturas", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Busca una cadena traducida similar a Alarma de {0} en {1}.
        /// </summary>
        internal static string AlarmaDe0En1 {
            get {
                return ResourceManager.GetString("AlarmaDe0En1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Busca una cadena traducida similar a Botón.
        /// </summary>
        internal static string Boton {
            get {
                return ResourceManager.GetString("Boton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Busca una cadena traducida similar a Desconocido.
        /// </summary>
        internal static string Desconocido {
            get {
                return ResourceManager.GetString("Desconocido", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Busca una cadena traducida similar a Mod {0} Ent {1}.
        /// </summary>
        internal static string Mod0Ent1 {
            get {
                return ResourceManager.GetString("Mod0Ent1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Busca una cadena traducida similar a Servicio de integración con Norlador.
        /// </summary>
        internal static string ServicioIntegracionNorlador {
            get {
                return ResourceManager.GetString("ServicioIntegracionNorlador", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Busca una cadena traducida similar a Servicio que recoge información de sistemas de Norlador.
        /// </summary>
        internal static string ServicioQueRecogeInformacionDeSistemasDeNorlador {
            get {
                return ResourceManager.GetString("ServicioQueRecogeInformacionDeSistemasDeNorlador", resourceCulture);
            }
        }
    }
}
