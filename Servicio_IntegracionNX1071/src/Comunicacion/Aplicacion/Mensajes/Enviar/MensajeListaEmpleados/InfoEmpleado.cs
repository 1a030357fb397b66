/*
 * One employee entry in the personnel list sent to a console. MensajeListaEmpleados fills one
 * instance per card of the employee, copying the employee's own data and the settings of its type.
 */
using PGNucleo;
using System.Xml.Serialization;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaEmpleados
{
    public class InfoEmpleado : PGObjetoSerializableXML
    {
        public int ID { get; set; }
        public string Nombre { get; set; }
        public string Tag { get; set; }
        public int Tipo { get; set; }
        public string Pin { get; set; }
        /// <summary>
        /// Holds the type's permission mask, with the local and global supervisor bits added when
        /// the employee has them.
        /// </summary>
        public uint Permisos { get; set; }
        public string Info { get; set; }
        public string Menus { get; set; }
        public int Timeout { get; set; }
        public string PermisosCon { get; set; }

    }
}
