/*
 * Plain data holder for an employee: nullable image and category IDs, the ClaveAccesoHash string,
 * display fields and the owning terminal ID.
 */
namespace Servicio_IntegracionNX1071.Empleados.Dominio
{
    public class Empleado
    {
        // Propiedades
        public int ID { get;set; }
        public int? IDImagen { get; set; }
        public string ClaveAccesoHash { get; set; }
        public string Nombre { get; set; }
        public string Iniciales { get; set; }
        public int? Categoria { get; set; }
        public int IDTerminal { get; set; }

    }
}
