/*
 * Converts objects to and from XML text with XmlSerializer, either for a given type or, in
 * Deserializar(xml), by matching the root element's name against every loaded concrete subclass of
 * this class. Serializing uses the object's runtime type, and the file helpers store the same text
 * as UTF-8.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace PGNucleo
{
    /// <summary>
    /// Object kept as XML (configurations, messages, files). The root element names the class, so Deserializar(xml)
    /// finds the type among the loaded subclasses.
    /// </summary>
    public class PGObjetoSerializableXML
    {
        public string Serializar()
        {
            return Serializar(this);
        }

        public static string Serializar(object objeto)
        {
            // A new serializer is built on every call; nothing is cached here.
            XmlSerializer serializador = new XmlSerializer(objeto.GetType());
            using (StringWriter escritor = new StringWriter())
            {
                serializador.Serialize(escritor, objeto);
                return escritor.ToString();
            }
        }

        public static object Deserializar(string xml)
        {
            string raiz = XElement.Parse(xml).Name.LocalName;
            // Matching uses the local name only, so two subclasses with the same root name resolve
            // to whichever is listed first.
            Type tipo = ListarSubClases(typeof(PGObjetoSerializableXML)).FirstOrDefault(t => NombreRaiz(t) == raiz);
            if (tipo == null)
                throw new InvalidOperationException("Clase desconocida: " + raiz);
            return Deserializar(tipo, xml);
        }

        public static object Deserializar(Type tipo, string xml)
        {
            using (StringReader lector = new StringReader(xml))
            {
                return new XmlSerializer(tipo).Deserialize(lector);
            }
        }

        public static void SerializarAFichero(object objeto, string fichero)
        {
            File.WriteAllText(fichero, Serializar(objeto), Encoding.UTF8);
        }

        public static object DeserializarFichero(Type tipo, string fichero)
        {
            return Deserializar(tipo, File.ReadAllText(fichero, Encoding.UTF8));
        }

        /// <summary>The non-abstract classes of the loaded assemblies that derive from tipo.</summary>
        public static List<Type> ListarSubClases(Type tipo)
        {
            List<Type> r = new List<Type>();
            foreach (var ensamblado in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] tipos;
                try
                {
                    // An assembly whose types partly fail to load still contributes the types that
                    // did load.
                    tipos = ensamblado.GetTypes();
                }
                catch (System.Reflection.ReflectionTypeLoadException e)
                {
                    tipos = e.Types.Where(t => t != null).ToArray();
                }
                // Includes tipo itself when it is a concrete class, as this base class is.
                r.AddRange(tipos.Where(t => t.IsClass && !t.IsAbstract && tipo.IsAssignableFrom(t)));
            }
            return r;
        }

        private static string NombreRaiz(Type tipo)
        {
            XmlRootAttribute raiz = (XmlRootAttribute)Attribute.GetCustomAttribute(tipo, typeof(XmlRootAttribute));
            // Example: a class Config marked [XmlRoot("Cfg")] matches the root Cfg; without the
            // attribute, or with an empty element name, it matches Config.
            return raiz != null && !string.IsNullOrEmpty(raiz.ElementName) ? raiz.ElementName : tipo.Name;
        }
    }
}
