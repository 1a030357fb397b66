/*
 * Plain data holder for a patient tied to a terminal by IDTerminal; MensajeListaPacientes filters
 * on that field and sends only ID, Nombre, Cama and Informacion.
 */
using Servicio_IntegracionNX1071.Shared;

namespace Servicio_IntegracionNX1071.Pacientes.Dominio
{
    public class Paciente
    {
        // Propiedades
        public int ID { get;set; }
        public int? IDImagen { get; set; }
        public string Nombre { get; set; }
        public string Cama { get; set; }
        public string Informacion { get; set; }
        public string Color { get; set; }
        public int IDTerminal { get; set; }

    }
}
