namespace PAComun.Clases
{
    /// <summary>Codes of the punch records: how a person identified (IDTipoIdentificacion, as ACC_TipoIdentificacion), the access state, and the
    /// Virdi terminals' incidence keys (PREA_TipoIncidencia.CodigoVirdi, by ToStringTrans).</summary>
    public static class BD_Fichajes
    {
        public enum TipoIndentificacion_Enum { Tarjeta = 1, Huella = 2, Manual = 4, Multiple = 5 }
        public enum TipoFichaje_Enum { NoDefinido = 0 }
        public enum Tipo_CodigoVirdi { ManualTipo1, ManualTipo2, ManualTipo3 }
    }

    /// <summary>Resource types of the cards that the Virdi readers send.</summary>
    public static class BD_ControlPresencia
    {
        public enum TipoRecurso_Enum { CardProximidad = -2, CardMiFare = -202 }
    }
}
