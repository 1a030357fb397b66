using System.Xml.Serialization;

namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Configuration of a wireless pull cord (resource type REC_TipoRecurso.EnumTipoSistema.Tirador_Inalambrico):
    /// its RF code (decimal, as the terminal is programmed with it), its RF slot and its alarm priority.</summary>
    public partial class Tirador_Inalambrico : ConfiguracionRecursoXML
    {
        public enum TipoPrioridadAlarma
        {
            Coaccion,
            Incendio,
            Medica,
            Robo,
            Wez,
            Media,
            Alta,
            Critica
        }

        public string CodigoRF { get; set; }

        /// <summary>CodigoRF as a number (0 when it is not one).</summary>
        [XmlIgnore]
        public uint CodigoRF_Int => uint.TryParse(CodigoRF, out uint codigo) ? codigo : 0;

        /// <summary>RF slot on the terminal.</summary>
        public int? Posicion { get; set; }

        public TipoPrioridadAlarma Prioridad { get; set; }
    }
}
