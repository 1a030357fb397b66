using R = Protocolo.Recurso.TipoRecurso;

namespace PAComun.Enumerados
{
    /// <summary>Resource types (REC_TipoRecursos.ID) of what hangs from an NX0015 terminal, as it names them: wired and
    /// RF devices (-12, -13, -3 as the telephony service numbers them), its bus boards, and the RF codes' kinds (the
    /// fault call, the F11 panel and the coding screen are this build's numbers).</summary>
    public static class EnumRecursos
    {
        public const int REC_CABLEADO = -12;
        public const int REC_RF_GENERICO = -13;
        public const int REC_MANDO = (int)R.RfUcr;
        public const int REC_DETECTOR = (int)R.RfDetectorHumo;
        public const int REC_LLAMADA_FALLO = -31;
        public const int REC_PANEL_F11 = -32;
        public const int REC_PANTALLA_CODIFICACION = -36;
        public const int REC_NX0390 = (int)R.NX0380;
        public const int REC_NX0392_ENTRADAS = (int)R.NX0370;
        public const int REC_NX0392_AUXILIAR = (int)R.NX0362;
    }

    /// <summary>Incidence types (REC_TipoIncidencias.ID) a terminal line records.</summary>
    public static class EnumTipoIncidencia
    {
        /// <summary>An input that no resource answers to.</summary>
        public const int ERROR_RECURSOS = 53;
    }
}
