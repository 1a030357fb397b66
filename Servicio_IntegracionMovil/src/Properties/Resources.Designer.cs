namespace Servicio_IntegracionMovil.Properties {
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
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Servicio_IntegracionMovil.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Servicio de recepción de alarmas Android.
        /// </summary>
        internal static string ServicioDeRecepcionDeAlarmasAndroid {
            get {
                return ResourceManager.GetString("ServicioDeRecepcionDeAlarmasAndroid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Servicio que permite recibir alarmas en los dispositivos Android que tengan instalada la aplicación de recepción de alarmas.
        /// </summary>
        internal static string ServicioQuePermiteRecibirAlarmasEnLosDispositivosAndroidQueTenganInstaladaLaAplicacionDeRecepcionDeAlarmas {
            get {
                return ResourceManager.GetString("ServicioQuePermiteRecibirAlarmasEnLosDispositivosAndroidQueTenganInstaladaLaAplicacionDeRecepcionDeAlarmas", resourceCulture);
            }
        }
    }
}
