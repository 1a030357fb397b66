namespace PAComun
{
    /// <summary>Fixed codes of the product's data (types of notice and alarm, incidence types, special zones).</summary>
    public static partial class PAAtributos
    {
        /// <summary>SBA_TipoAviso: an alarm is type 3.</summary>
        public enum ETipoAviso
        {
            Alarma = 3
        }

        /// <summary>SBA_TipoAlarma: a call (1), a toilet call (2), a help call (4).</summary>
        public enum ETipoAlarma
        {
            normal = 1,
            aseo = 2,
            ayuda = 4
        }

        /// <summary>REC_TipoIncidencia of the incidences that the integrations record.</summary>
        public enum EReferenciaCodigosIncidencia
        {
            Advertencia = -4,
            ErrorSimulador = -5
        }

        /// <summary>PLA_Zonas rows that every installation has (BD.sql).</summary>
        public enum PlaZonaIDEspecial
        {
            RaizDePlanosCasa = 1
        }
    }
}
