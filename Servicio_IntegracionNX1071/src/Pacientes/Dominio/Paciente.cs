namespace Servicio_IntegracionNX1071.Pacientes.Dominio
{
    /// <summary>
    /// Clase con la información de un paciente
    /// </summary>
    public class Paciente
    {
        /// <summary>
        /// Id del paciente
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// Nombre del paciente
        /// </summary>
        public string Nombre { get; set; }
        /// <summary>
        /// Nombre de la cama que ocupa el paciente
        /// </summary>
        public string Cama { get; set; }
        /// <summary>
        /// Información extra
        /// </summary>
        public string Informacion { get; set; }
        /// <summary>
        /// Id del terminal
        /// </summary>
        public int IDTerminal { get; set; }
        /// <summary>
        /// Id de la imagen que se usará en las consolas como icono
        /// </summary>
        public int? IDImagen { get; set; }
    }
}
