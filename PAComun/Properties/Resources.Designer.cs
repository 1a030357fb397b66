namespace PAComun.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PAComun.Properties.Resources", typeof(Resources).Assembly);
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
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Busca una cadena traducida similar a Cliente.
        /// </summary>
        public static string Cliente {
            get {
                return ResourceManager.GetString("Cliente", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Busca una cadena traducida similar a Error iniciando el servidor.
        /// </summary>
        public static string ErrorIniciandoElServidor {
            get {
                return ResourceManager.GetString("ErrorIniciandoElServidor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Busca una cadena traducida similar a No se ha configurado el puerto.
        /// </summary>
        public static string NoSeHaConfiguradoElPuerto {
            get {
                return ResourceManager.GetString("NoSeHaConfiguradoElPuerto", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Busca una cadena traducida similar a Comprobar conexión con el web service.
        /// </summary>
        public static string ServicioMigracion_ComprobarConexionConElWebService {
            get {
                return ResourceManager.GetString("ServicioMigracion_ComprobarConexionConElWebService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Busca una cadena traducida similar a El tiempo mínimo entre dos migraciones consecutivas es de 1 minuto.
        /// </summary>
        public static string ServicioMigracion_ElTiempoMinimoEntreDosMigracionesConsecutivasE_Etc {
            get {
                return ResourceManager.GetString("ServicioMigracion_ElTiempoMinimoEntreDosMigracionesConsecutivasE_Etc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Busca una cadena traducida similar a La hora de migración debe estar comprendida entre las 0 y las 23 horas.
        /// </summary>
        public static string ServicioMigracion_LaHoraDeMigracionDebeEstarComprendidaEntreLas0_Etc {
            get {
                return ResourceManager.GetString("ServicioMigracion_LaHoraDeMigracionDebeEstarComprendidaEntreLas0_Etc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Busca una cadena traducida similar a Pulse aquí para validar la conexión.
        /// </summary>
        public static string ServicioMigracion_PulseAquiParaValidarLaConexion {
            get {
                return ResourceManager.GetString("ServicioMigracion_PulseAquiParaValidarLaConexion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Busca una cadena traducida similar a Pulse en el botón para comprobar si la dirección del web service es correcta.
        /// </summary>
        public static string ServicioMigracion_PulseEnElBotonParaComprobarSiLaDireccionDelWeb_Etc {
            get {
                return ResourceManager.GetString("ServicioMigracion_PulseEnElBotonParaComprobarSiLaDireccionDelWeb_Etc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Busca una cadena traducida similar a Servicio que se comunica con la APP que se instala en los dispositivos móviles.
        /// </summary>
        public static string ServicioQueSeComunicaConLaAPPQueSeInstalaEnLosDispositivosMóviles {
            get {
                return ResourceManager.GetString("ServicioQueSeComunicaConLaAPPQueSeInstalaEnLosDispositivosMóviles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Busca una cadena traducida similar a Servidor arrancado correctamente.
        /// </summary>
        public static string ServidorArrancadoCorrectamente {
            get {
                return ResourceManager.GetString("ServidorArrancadoCorrectamente", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Busca un recurso adaptado de tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Apartado_Rondas {
            get {
                object obj = ResourceManager.GetObject("Apartado_Rondas", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Busca un recurso adaptado de tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Hard_Hat {
            get {
                object obj = ResourceManager.GetObject("Hard_Hat", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Busca un recurso adaptado de tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Seccion_MantenimientoBD {
            get {
                object obj = ResourceManager.GetObject("Seccion_MantenimientoBD", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Busca un recurso adaptado de tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Servicio_AlarmasAndroid {
            get {
                object obj = ResourceManager.GetObject("Servicio_AlarmasAndroid", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Busca un recurso adaptado de tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Servicio_AlarmasAsistencialesFenbenia {
            get {
                object obj = ResourceManager.GetObject("Servicio_AlarmasAsistencialesFenbenia", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Busca un recurso adaptado de tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Servicio_AntenasUHF {
            get {
                object obj = ResourceManager.GetObject("Servicio_AntenasUHF", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Busca un recurso adaptado de tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Servicio_Bravero {
            get {
                object obj = ResourceManager.GetObject("Servicio_Bravero", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Busca un recurso adaptado de tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Servicio_ComunicacionGSM {
            get {
                object obj = ResourceManager.GetObject("Servicio_ComunicacionGSM", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Busca un recurso adaptado de tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Servicio_ConfiguracionTerminalesIP {
            get {
                object obj = ResourceManager.GetObject("Servicio_ConfiguracionTerminalesIP", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Busca un recurso adaptado de tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Servicio_ControlClientes {
            get {
                object obj = ResourceManager.GetObject("Servicio_ControlClientes", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Busca un recurso adaptado de tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Servicio_IntegracionBelrimex {
            get {
                object obj = ResourceManager.GetObject("Servicio_IntegracionBelrimex", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Busca un recurso adaptado de tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Servicio_IntegracionConsola {
            get {
                object obj = ResourceManager.GetObject("Servicio_IntegracionConsola", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Busca un recurso adaptado de tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Servicio_IntegracionDravavio {
            get {
                object obj = ResourceManager.GetObject("Servicio_IntegracionDravavio", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Busca un recurso adaptado de tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Servicio_IntegracionNX0390 {
            get {
                object obj = ResourceManager.GetObject("Servicio_IntegracionNX0390", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Busca un recurso adaptado de tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Servicio_IntegracionNX0418 {
            get {
                object obj = ResourceManager.GetObject("Servicio_IntegracionNX0418", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Busca un recurso adaptado de tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Servicio_IntegracionNX1071 {
            get {
                object obj = ResourceManager.GetObject("Servicio_IntegracionNX1071", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Busca un recurso adaptado de tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Servicio_IntegracionNorlador {
            get {
                object obj = ResourceManager.GetObject("Servicio_IntegracionNorlador", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Busca un recurso adaptado de tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Servicio_IntegracionTronic {
            get {
                object obj = ResourceManager.GetObject("Servicio_IntegracionTronic", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Busca un recurso adaptado de tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Servicio_IntergracionMatrix {
            get {
                object obj = ResourceManager.GetObject("Servicio_IntergracionMatrix", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Busca un recurso adaptado de tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Servicio_Lavanderias {
            get {
                object obj = ResourceManager.GetObject("Servicio_Lavanderias", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Busca un recurso adaptado de tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Servicio_Migracion {
            get {
                object obj = ResourceManager.GetObject("Servicio_Migracion", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Busca un recurso adaptado de tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Servicio_NotificacionInformes {
            get {
                object obj = ResourceManager.GetObject("Servicio_NotificacionInformes", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Busca un recurso adaptado de tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Servicio_PantallaTactil {
            get {
                object obj = ResourceManager.GetObject("Servicio_PantallaTactil", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Busca un recurso adaptado de tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Servicio_RoamAlert {
            get {
                object obj = ResourceManager.GetObject("Servicio_RoamAlert", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Busca un recurso adaptado de tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Servicio_SincronizacionHoraria {
            get {
                object obj = ResourceManager.GetObject("Servicio_SincronizacionHoraria", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Busca un recurso adaptado de tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Servicio_TarificacionLlamadas {
            get {
                object obj = ResourceManager.GetObject("Servicio_TarificacionLlamadas", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Busca un recurso adaptado de tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Servicio_Telefonia {
            get {
                object obj = ResourceManager.GetObject("Servicio_Telefonia", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Busca un recurso adaptado de tipo System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Servicio_VozYSonido {
            get {
                object obj = ResourceManager.GetObject("Servicio_VozYSonido", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
