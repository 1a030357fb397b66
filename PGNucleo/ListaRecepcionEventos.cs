using System;
using System.Collections.Generic;
using System.Linq;

namespace PGNucleo
{
    /// <summary>
    /// The event classes that a client's screen wants to receive, by full name (it travels over TCP).
    /// </summary>
    [Serializable]
    public class ListaRecepcionEventos
    {
        public List<string> Clases { get; set; } = new List<string>();

        /// <summary>The listed classes and every class deriving from them, among the loaded assemblies.</summary>
        public List<Type> ListarTodasLasClasesConHijas()
        {
            List<Type> r = new List<Type>();
            foreach (string nombre in Clases)
            {
                Type tipo = PGGestorEventosTCP.BuscarTipo(nombre);
                if (tipo == null)
                    continue;
                if (!r.Contains(tipo))
                    r.Add(tipo);
                r.AddRange(PGObjetoSerializableXML.ListarSubClases(tipo).Where(t => !r.Contains(t)));
            }
            return r;
        }
    }
}
