/*
 * Saves and restores the field list as XML: each Campo element carries the field's class name, and
 * import recreates that class. Only kind, name, text and value travel; other settings and the
 * bound object do not.
 */
using System;
using System.Xml;

namespace PGNucleo
{
    public partial class GestorClase
    {
        /// <summary>Writes the fields (kind, name, text and value) as a Configuracion element.</summary>
        public void ExportarConfiguracion(XmlWriter writer)
        {
            writer.WriteStartElement("Configuracion");
            foreach (Campo campo in Configuracion)
            {
                writer.WriteStartElement("Campo");
                writer.WriteAttributeString("Tipo", campo.GetType().Name);
                if (campo.Nombre != null) writer.WriteAttributeString("Nombre", campo.Nombre);
                if (campo.Texto != null) writer.WriteAttributeString("Texto", campo.Texto);
                if (campo.Valor != null) writer.WriteAttributeString("Valor", campo.Valor.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.Flush();
        }

        /// <summary>Adds the fields a Configuracion element written by ExportarConfiguracion holds (values as text).</summary>
        public void ImportarConfiguracion(XmlReader reader)
        {
            // Appends to the existing fields and does not lay the form out; every following Campo
            // element in the reader is taken.
            while (reader.ReadToFollowing("Campo"))
            {
                // The name is resolved among GestorClase's public nested types; a missing or
                // unknown name gives a CampoTexto.
                Type tipo = typeof(GestorClase).GetNestedType(reader.GetAttribute("Tipo") ?? "") ?? typeof(CampoTexto);
                Campo campo = (Campo)Activator.CreateInstance(tipo);
                campo.Nombre = reader.GetAttribute("Nombre");
                campo.Texto = reader.GetAttribute("Texto");
                // Values come back as strings, so an exported "True" reloads as text and a
                // CampoCheck shows unchecked, since its value is no longer a bool.
                if (reader.GetAttribute("Valor") != null) campo.Valor = reader.GetAttribute("Valor");
                Configuracion.Add(campo);
            }
        }
    }
}
