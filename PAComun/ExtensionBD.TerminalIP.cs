using System.Collections.Generic;
using System.Reflection;
using PGNucleo;
using static PGNucleo.GestorClase;
using static Protocolo.Configuracion;

namespace PAComun
{
    public static partial class ExtensionBD
    {
        /// <summary>Adds a device's terminal parameters to the list: each property with TagParametro, an int as its
        /// number, a bool as 1/0, a string as it is (a parameter already in the list is replaced).</summary>
        public static void GetConfiguracion(this PGObjetoSerializableXML dispositivo, List<ParConfig> configuracion)
        {
            foreach (PropertyInfo propiedad in dispositivo.GetType().GetProperties())
            {
                TagParametroAttribute tag = propiedad.GetCustomAttribute<TagParametroAttribute>();
                object valor = tag == null ? null : propiedad.GetValue(dispositivo, null);
                string texto = valor is bool b ? (b ? "1" : "0") : valor is int || valor is string ? valor.ToString() : null;
                if (texto == null) continue;
                configuracion.RemoveAll(x => x.IDParametro == (int)tag.Tag);
                configuracion.Add(new ParConfig((int)tag.Tag, texto));
            }
        }
    }
}
