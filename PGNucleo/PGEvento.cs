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
    }
}
