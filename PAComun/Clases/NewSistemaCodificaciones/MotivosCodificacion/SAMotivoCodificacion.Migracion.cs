using System.Globalization;
using System.Linq;
using BD;

namespace PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion
{
    public partial class SAMotivoCodificacion
    {
        /// <summary>The reason of that ID, whole, for a notice; null when there is none.</summary>
        public static SAMotivoCodificacion DeBD(int idMotivo, BDDataContext dc)
        {
            return DeBD(idMotivo, dc, new UsoDelTipoMotivoAccion(UsoDelTipoMotivoAccion.UsoDelTipo.Aviso), true);
        }
    }

    public partial class SAParametroCodificacion
    {
        /// <summary>Sets Valor from its text as TipoParametro says: list value IDs (separated by ';'), a check
        /// (true/false), a number, or the text itself.</summary>
        public void SetValorSerializable(string texto)
        {
            switch (TipoParametro)
            {
                case "Lista": Valor = texto.Split(';').Where(s => s != "").Select(int.Parse).ToList(); break;
                case "Selección": Valor = bool.Parse(texto); break;
                case "Numérico": Valor = double.Parse(texto, CultureInfo.InvariantCulture); break;
                default: Valor = texto; break;
            }
        }
    }
}
