using System.Collections.Generic;
using System.Xml.Serialization;
using PGNucleo;

namespace PAComun.Clases
{
    /// <summary>The actions of a notification rule, kept as XML in the rule's row.</summary>
    public class ConfiguracionAccionesNotificacion : PGObjetoSerializableXML
    {
        public List<AccionNotificacion> Acciones { get; set; } = new List<AccionNotificacion>();
    }

    /// <summary>One action of a notification rule.</summary>
    [XmlInclude(typeof(AccionNotificacion_EnviarEmail))]
    [XmlInclude(typeof(AccionNotificacion_EnviarSMS))]
    public abstract class AccionNotificacion
    {
    }

    /// <summary>Notify by e-mail to these addresses.</summary>
    public class AccionNotificacion_EnviarEmail : AccionNotificacion
    {
        public List<string> EMails { get; set; } = new List<string>();
    }

    /// <summary>Notify by SMS to these numbers.</summary>
    public class AccionNotificacion_EnviarSMS : AccionNotificacion
    {
        public List<string> Telefonos { get; set; } = new List<string>();
    }
}
