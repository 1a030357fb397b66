using System.Collections.Generic;
using PGNucleo;

namespace PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Eventos
{
    /// <summary>Asks the report notification service (049) to send an e-mail to its recipients.</summary>
    public class Evento_EnviarEmail : PGEvento
    {
        public List<string> Destinos { get; set; } = new List<string>();

        public List<string> DestinosCC { get; set; } = new List<string>();

        public List<string> DestinosBCC { get; set; } = new List<string>();

        public string Asunto { get; set; }

        public string Cuerpo { get; set; }

        public List<Adjunto> Adjuntos { get; set; } = new List<Adjunto>();

        /// <summary>Appends the standard do-not-reply footer to the body.</summary>
        public bool IncluirPieEstandar { get; set; }
    }
}
