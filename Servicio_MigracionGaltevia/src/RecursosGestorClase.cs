/*
 * Exposes strings stored in the assembly's embedded resources through static properties, each
 * reading one fixed key. Every property goes through ResourceManager, which is created on first
 * use and then cached in a static field. Each lookup passes the Culture value, so setting Culture
 * once changes the strings returned everywhere in the process. Most configuration keys come in
 * pairs, one plain and one with a _D suffix, and each member of the pair is read as its own
 * separate resource.
 */
using System.Resources;

namespace Servicio_MigracionGaltevia 
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class RecursosGestorClase {
        
        /// <summary>
        /// Cached manager, null until ResourceManager is first read and reused by every later
        /// lookup.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Stays null until Culture is set, and a null culture makes ResourceManager use the
        /// current thread's UI culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// The constructor is internal and the class has only static members, so code outside this
        /// assembly cannot create instances of it.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal RecursosGestorClase() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    // The base name must match the manifest name of the embedded resources file;
                    // if the namespace or resource file is renamed without updating it, lookups
                    // throw MissingManifestResourceException.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Servicio_MigracionGaltevia.RecursosGestorClase", typeof(RecursosGestorClase).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string Categoria_0_ParametrosAPI {
            get {
                // GetString returns null when the key is absent from both the requested culture
                // and the neutral resources, so callers receive null rather than an exception for
                // a missing key.
                return ResourceManager.GetString("Categoria_0_ParametrosAPI", resourceCulture);
            }
        }
        
        public static string Categoria_1Seccion_TiempoMigracion {
            get {
                return ResourceManager.GetString("Categoria_1Seccion_TiempoMigracion", resourceCulture);
            }
        }
        
        public static string Cfg_Servicio_MigracionGaltevia_ApiKey {
            get {
                return ResourceManager.GetString("Cfg_Servicio_MigracionGaltevia_ApiKey", resourceCulture);
            }
        }
        
        /// <summary>
        /// The _D key is looked up independently of the plain key above; either can be present or
        /// absent on its own.
        /// </summary>
        public static string Cfg_Servicio_MigracionGaltevia_ApiKey_D {
            get {
                return ResourceManager.GetString("Cfg_Servicio_MigracionGaltevia_ApiKey_D", resourceCulture);
            }
        }
        
        public static string Cfg_Servicio_MigracionGaltevia_DevEnvironment {
            get {
                return ResourceManager.GetString("Cfg_Servicio_MigracionGaltevia_DevEnvironment", resourceCulture);
            }
        }
        
        public static string Cfg_Servicio_MigracionGaltevia_DevEnvironment_D {
            get {
                return ResourceManager.GetString("Cfg_Servicio_MigracionGaltevia_DevEnvironment_D", resourceCulture);
            }
        }
        
        public static string Cfg_Servicio_MigracionGaltevia_HoraMigracion {
            get {
                return ResourceManager.GetString("Cfg_Servicio_MigracionGaltevia_HoraMigracion", resourceCulture);
            }
        }
        
        public static string Cfg_Servicio_MigracionGaltevia_HoraMigracion_D {
            get {
                return ResourceManager.GetString("Cfg_Servicio_MigracionGaltevia_HoraMigracion_D", resourceCulture);
            }
        }
        
        public static string Cfg_Servicio_MigracionGaltevia_TiempoMigracion {
            get {
                return ResourceManager.GetString("Cfg_Servicio_MigracionGaltevia_TiempoMigracion", resourceCulture);
            }
        }
        
        public static string Cfg_Servicio_MigracionGaltevia_TiempoMigracion_D {
            get {
                return ResourceManager.GetString("Cfg_Servicio_MigracionGaltevia_TiempoMigracion_D", resourceCulture);
            }
        }
        
        public static string Cfg_Servicio_MigracionGaltevia_UnidadesMigracion {
            get {
                return ResourceManager.GetString("Cfg_Servicio_MigracionGaltevia_UnidadesMigracion", resourceCulture);
            }
        }
        
        public static string Cfg_Servicio_MigracionGaltevia_UnidadesMigracion_D {
            get {
                return ResourceManager.GetString("Cfg_Servicio_MigracionGaltevia_UnidadesMigracion_D", resourceCulture);
            }
        }
    }
}
