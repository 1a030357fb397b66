namespace Servicio_AlarmasResidenciales.Properties {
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Servicio_AlarmasResidenciales.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Busca una cadena traducida similar a Nada seleccionado.
        /// </summary>
        internal static string GeneradorAvisos_NadaSeleccionado {
            get {
                return ResourceManager.GetString("GeneradorAvisos_NadaSeleccionado", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Busca una cadena traducida similar a Se excedió el tiempo previsto para su finalización.
        /// </summary>
        internal static string GeneradorAvisos_SeExcedioElTiempoPrevistoParaSuFinalizacion {
            get {
                return ResourceManager.GetString("GeneradorAvisos_SeExcedioElTiempoPrevistoParaSuFinalizacion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Busca una cadena traducida similar a Tiempo de espera superado.
        /// </summary>
        internal static string GeneradorAvisos_TiempoDeEsperaSuperado {
            get {
                return ResourceManager.GetString("GeneradorAvisos_TiempoDeEsperaSuperado", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Busca una cadena traducida similar a Actividad.
        /// </summary>
        internal static string Servicio_AlarmasResidenciales_Actividad {
            get {
                return ResourceManager.GetString("Servicio_AlarmasResidenciales_Actividad", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Busca una cadena traducida similar a Gestión de alarmas procedentes de sistemas de alarmas de uso en residencias.
        /// </summary>
        internal static string Servicio_AlarmasResidenciales_GestionDeAlarmasProcedentesDeSistemasDeAlarmasDeUsoEnResidencias {
            get {
                return ResourceManager.GetString("Servicio_AlarmasResidenciales_GestionDeAlarmasProcedentesDeSistemasDeAlarmasDeUsoEnResidencias", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Busca una cadena traducida similar a Nº serie.
        /// </summary>
        internal static string Servicio_AlarmasResidenciales_NSerie {
            get {
                return ResourceManager.GetString("Servicio_AlarmasResidenciales_NSerie", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Busca una cadena traducida similar a Recurso.
        /// </summary>
        internal static string Servicio_AlarmasResidenciales_Recurso {
            get {
                return ResourceManager.GetString("Servicio_AlarmasResidenciales_Recurso", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Busca una cadena traducida similar a Sistema de alarmas residenciales.
        /// </summary>
        internal static string Servicio_AlarmasResidenciales_SistemaDeAlarmasResidenciales {
            get {
                return ResourceManager.GetString("Servicio_AlarmasResidenciales_SistemaDeAlarmasResidenciales", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Busca una cadena traducida similar a Terminal.
        /// </summary>
        internal static string Servicio_AlarmasResidenciales_Terminal {
            get {
                return ResourceManager.GetString("Servicio_AlarmasResidenciales_Terminal", resourceCulture);
            }
        }
    }
}
