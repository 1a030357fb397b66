/*
 * Plain data holder that pairs an SAPresencia with a terminal IP and a zone; the parameterless
 * constructor leaves all three null.
 */
using PAComun.Clases.NewSistemaCodificaciones.Presencia;

namespace Servicio_IntegracionNX1071.Presencias.Dominio
{
    public class Presencia
    {
        public SAPresencia InfoPresencia { get; set; }
        public string IPTerminal { get; set; }
        public string zonaPresencia { get; set; }

        public Presencia()
        {
        }
    }
}
