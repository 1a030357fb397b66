using System.Collections.Generic;

namespace Servicio_IntegracionNX1071.Empleados.Dominio
{
    /// <summary>
    /// Contiene la información de un empleado
    /// </summary>
    public class Empleado
    {
        /// <summary>
        /// Id del empleado
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// Nombre
        /// </summary>
        public string Nombre { get; set; }
        /// <summary>
        /// Pin de acceso a terminal
        /// </summary>
        public string PIN { get; set; }
        /// <summary>
        /// Tipo de trabajador
        /// </summary>
        public int Tipo { get; set; }
        /// <summary>
        /// Id de la imagen que se usará en las consolas como icono
        /// </summary>
        public int? IDImagen { get; set; }
        /// <summary>
        /// TRUE si el empleado es supervisor local
        /// </summary>
        public bool SupervisorLocal { get; set; }
        /// <summary>
        /// TRUE si el empleado es supervisor global
        /// </summary>
        public bool SupervisorGlobal { get; set; }
        /// <summary>
        /// Lista de tarjetas asociadas al empleado
        /// </summary>
        public List<string> Tarjetas { get; set; } = new List<string>();
    }
}
