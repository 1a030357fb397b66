namespace PAComun.SistemaAvisos
{
    public static partial class TipoAviso
    {
        /// <summary>The devices' technical alarms are alarm notices.</summary>
        public const int AlarmaDetector = TIPO3_Alarma;
        public const int ALARMA_TECNICA = TIPO3_Alarma;
        /// <summary>The telephony service's alarms (CSTA handsets, terminals) are alarm notices.</summary>
        public const int ALARMA_TELEFONIA_ALARMAS_RESIDENCIALES = TIPO3_Alarma;
    }

    /// <summary>Action types (SBA_TipoAccions.ID) of the notifications that end an alarm's notifying.</summary>
    public static partial class TipoAccion
    {
        public const int NOTIFICACION_TOTAL = 7;
        public const int NOTIFICACION_LIMITE_ALCANZADO = 8;
    }
}
