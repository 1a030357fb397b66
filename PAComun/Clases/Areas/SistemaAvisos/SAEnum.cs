namespace PAComun.Clases.Areas.SistemaAvisos
{
    /// <summary>Codes of the notice system as the IDs that SAAviso holds.</summary>
    public static class SAEnum
    {
        /// <summary>SBA_TipoAvisos.ID.</summary>
        public static class TipoAviso
        {
            public const int alarma = 3;
        }
    }
}
