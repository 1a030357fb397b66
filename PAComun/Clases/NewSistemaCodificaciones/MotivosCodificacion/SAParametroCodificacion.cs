using System.Collections.Generic;
using System.Linq;
using PAComun.Clases.Areas.NewSistemaCodificaciones.MotivosCodificacion.SAParametroCodificacion;
using PAComun.Clases.Areas.NewSistemaCodificaciones.MotivosCodificacion.SAParametroCodificacion.SAParametroCodificacionLista;

namespace PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion
{
    /// <summary>A parameter of a coding reason (a check, a list, a number or a text) and the value given to it.</summary>
    public partial class SAParametroCodificacion
    {
        public int ID { get; set; }
        public string Nombre { get; set; }
        public string Descripcion { get; set; }
        public bool Obligatorio { get; set; }
        public bool Activo { get; set; }

        /// <summary>"Selección", "Lista", "Numérico" or "Texto".</summary>
        public string TipoParametro { get; set; }

        /// <summary>bool, List&lt;int&gt; (list value IDs), double or string, as TipoParametro says; null: not given.</summary>
        public object Valor { get; set; }

        public SAConfigParametroCodificacion ConfiguracionParametro { get; set; }

        /// <summary>The value as text: Si/No, the chosen texts of a list, the number with its unit, the text.</summary>
        public string InfoValorParametro
        {
            get
            {
                switch (Valor)
                {
                    case null: return null;
                    case bool b: return b ? "Si" : "No";
                    case List<int> l:
                        var valores = (ConfiguracionParametro as SAConfigParametroCodificacionLista)?.ListaValores ?? new List<SAValorParametroCodificacionLista>();
                        return string.Join(";", valores.Where(x => l.Contains(x.ID)).Select(x => x.Texto));
                    case double d: return (d + " " + (ConfiguracionParametro as SAConfigParametroCodificacionNumerico)?.Unidad).Trim();
                    default: return Valor.ToString();
                }
            }
        }
    }

    /// <summary>The settings of a parameter by its kind (XML in SBA_TipoMotivoAccionParam.Configuracion).</summary>
    public class SAConfigParametroCodificacion : PGNucleo.PGObjetoSerializableXML
    {
    }

    public class SAConfigParametroCodificacionLista : SAConfigParametroCodificacion
    {
        public bool SeleccionMultiple { get; set; }
        public List<SAValorParametroCodificacionLista> ListaValores { get; set; } = new List<SAValorParametroCodificacionLista>();
    }

    public class SAConfigParametroCodificacionNumerico : SAConfigParametroCodificacion
    {
        public TipoDispositivoBluetooth Bluetooth { get; set; }
        public double? Minimo { get; set; }
        public double? Maximo { get; set; }
        public string Unidad { get; set; }
        public int? Decimales { get; set; }
    }

    public class SAConfigParametroCodificacionTexto : SAConfigParametroCodificacion
    {
        public TipoDispositivoBluetooth Bluetooth { get; set; }
        public int? LongitudMaxima { get; set; }
    }
}

namespace PAComun.Clases.Areas.NewSistemaCodificaciones.MotivosCodificacion.SAParametroCodificacion
{
    /// <summary>The Bluetooth device a parameter's value may be read from (none known here).</summary>
    public enum TipoDispositivoBluetooth
    {
        Ninguno
    }
}

namespace PAComun.Clases.Areas.NewSistemaCodificaciones.MotivosCodificacion.SAParametroCodificacion.SAParametroCodificacionLista
{
    /// <summary>One value of a list parameter.</summary>
    public class SAValorParametroCodificacionLista
    {
        public int ID { get; set; }
        public string Texto { get; set; }
        public int Prioridad { get; set; }
        public bool Eliminado { get; set; }
    }
}
