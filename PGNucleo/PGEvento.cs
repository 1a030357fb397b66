using System;

namespace PGNucleo
{
    /// <summary>
    /// Base of every event carried by the server between services (Servidor.EnviarEvento).
    /// </summary>
    [Serializable]
    public class PGEvento
    {
        public int IDServicioOrigen { get; set; }

        public DateTime Fecha { get; set; } = DateTime.Now;

        /// <summary>Identifies this event; replies carry it back as their Referencia.</summary>
        public Guid GUID { get; set; } = Guid.NewGuid();

        /// <summary>Name of the service that sent it.</summary>
        public string ServicioOrigen { get; set; }

        public string NombreEvento => GetType().Name;

        /// <summary>Text of the event for logs.</summary>
        public string Descripcion => ToString();

        /// <summary>A copy of the event as it is now (its fields; what they point to is shared, GUID included).</summary>
        internal PGEvento Copiar() => (PGEvento)MemberwiseClone();
    }
}
