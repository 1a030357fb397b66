namespace Servicio_IntegracionASCOM.Properties {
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
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Servicio_IntegracionASCOM.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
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
        ///   Busca una cadena traducida similar a Servicio de integración con ASCOM.
        /// </summary>
        internal static string ServicioIntegracionASCOM {
            get {
                return ResourceManager.GetString("ServicioIntegracionASCOM", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Busca una cadena traducida similar a Servicio que recoge las llamadas de los sistemas ASCOM por el puerto serie y genera sus alarmas.
        /// </summary>
        internal static string ServicioQueRecogeLasAlarmasDeASCOM {
            get {
                return ResourceManager.GetString("ServicioQueRecogeLasAlarmasDeASCOM", resourceCulture);
            }
        }
    }
}
