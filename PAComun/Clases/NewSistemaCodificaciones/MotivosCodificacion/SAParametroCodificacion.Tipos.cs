using System.Xml.Serialization;

namespace PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion
{
    [XmlInclude(typeof(SAParametroCodificacionCheck)), XmlInclude(typeof(SAParametroCodificacionLista)),
     XmlInclude(typeof(SAParametroCodificacionNumerico)), XmlInclude(typeof(SAParametroCodificacionTexto))]
    public partial class SAParametroCodificacion
    {
    }

    /// <summary>A yes/no parameter (Valor: bool).</summary>
    public class SAParametroCodificacionCheck : SAParametroCodificacion
    {
        public SAParametroCodificacionCheck() { TipoParametro = "Selección"; }
    }

    /// <summary>A list parameter (Valor: the IDs of the chosen values).</summary>
    public class SAParametroCodificacionLista : SAParametroCodificacion
    {
        public SAParametroCodificacionLista() { TipoParametro = "Lista"; }
    }

    /// <summary>A numeric parameter (Valor: double).</summary>
    public class SAParametroCodificacionNumerico : SAParametroCodificacion
    {
        public SAParametroCodificacionNumerico() { TipoParametro = "Numérico"; }
    }

    /// <summary>A text parameter (Valor: string).</summary>
    public class SAParametroCodificacionTexto : SAParametroCodificacion
    {
        public SAParametroCodificacionTexto() { TipoParametro = "Texto"; }
    }
}
