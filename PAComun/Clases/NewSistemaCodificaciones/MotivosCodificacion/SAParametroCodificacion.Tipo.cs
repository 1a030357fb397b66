/*
 * Maps a coding parameter's kind, which is stored as text, onto the database's enum.
 */
using BD;

namespace PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion
{
    public partial class SAParametroCodificacion
    {
        /// <summary>The parameter's kind (TipoParametro) as the database numbers it.</summary>
        public SBA_TipoMotivoAccionTipoParam.EnumTipoSistema TipoSistemaParametro
        {
            get
            {
                // Matching is exact and case-sensitive, accents included. "Numerico" without the
                // accent, any unknown text and null all fall to _Texto.
                switch (TipoParametro)
                {
                    case "Lista": return SBA_TipoMotivoAccionTipoParam.EnumTipoSistema._ValorLista;
                    case "Selección": return SBA_TipoMotivoAccionTipoParam.EnumTipoSistema._Seleccion;
                    case "Numérico": return SBA_TipoMotivoAccionTipoParam.EnumTipoSistema._Numerico;
                    default: return SBA_TipoMotivoAccionTipoParam.EnumTipoSistema._Texto;
                }
            }
        }
    }
}
