using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Protocolo
{
    /// <summary>
    /// Base of a terminal's programmable settings: each property that is a parameter carries its number
    /// (IDParametro) and, where it only exists up to a firmware version, MaxVersion.
    /// </summary>
    public class Configuracion
    {
        /// <summary>Number of the terminal parameter that a property holds.</summary>
        [AttributeUsage(AttributeTargets.Property)]
        public class IDParametro : Attribute
        {
            public int Parametro { get; }

            public IDParametro(int parametro)
            {
                Parametro = parametro;
            }
        }

        /// <summary>Last firmware version that has the parameter.</summary>
        [AttributeUsage(AttributeTargets.Property)]
        public class MaxVersion : Attribute
        {
            public int Ver { get; }

            public MaxVersion(int ver)
            {
                Ver = ver;
            }
        }

        /// <summary>How a relay follows the input it is related to (flags of a terminal's action value; this build's
        /// numbers): as a push button, as a switch toggled by each pulse, or timed (on the edge, up to a maximum).</summary>
        [Flags]
        public enum AccionRelacion : uint
        {
            Pulsador = 0x01,
            SwitchEncendidoPorImpulso = 0x02,
            Temporizador = 0x04,
            AccionEnFlanco = 0x08,
            TemporizadorConMaximo = 0x10
        }

        /// <summary>A parameter number and its value as text.</summary>
        [Serializable]
        public class ParConfig
        {
            public int IDParametro { get; set; }
            public string Valor { get; set; }

            public ParConfig()
            {
            }

            public ParConfig(int idParametro, string valor)
            {
                IDParametro = idParametro;
                Valor = valor;
            }
        }

        /// <summary>The parameters of a configuration, one per property with IDParametro.</summary>
        public static List<ParConfig> Serializar(Configuracion configuracion)
        {
            List<ParConfig> r = new List<ParConfig>();
            if (configuracion == null)
                return r;
            foreach (PropertyInfo p in configuracion.GetType().GetProperties())
            {
                IDParametro id = (IDParametro)Attribute.GetCustomAttribute(p, typeof(IDParametro));
                if (id == null)
                    continue;
                object valor = p.GetValue(configuracion, null);
                r.Add(new ParConfig(id.Parametro, Convert.ToString(valor, CultureInfo.InvariantCulture)));
            }
            return r;
        }

        /// <summary>Name of the property of that configuration that holds the parameter, or null.</summary>
        public static string NombrePorParametro(Configuracion configuracion, int parametro)
        {
            foreach (PropertyInfo p in configuracion.GetType().GetProperties())
            {
                IDParametro id = (IDParametro)Attribute.GetCustomAttribute(p, typeof(IDParametro));
                if (id != null && id.Parametro == parametro)
                    return p.Name;
            }
            return null;
        }
    }

    /// <summary>Programmable settings of an FSK nurse-call terminal.</summary>
    public class ConfiguracionFenbenia : Configuracion
    {
    }

    /// <summary>Programmable settings of a door-entry (portero) terminal.</summary>
    public class ConfiguracionPortero : Configuracion
    {
    }
}
