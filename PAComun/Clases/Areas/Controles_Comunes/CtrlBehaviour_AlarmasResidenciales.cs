namespace PAComun.Clases.Areas.Controles_Comunes
{
    public static class CtrlBehaviour_AlarmasResidenciales
    {
        /// <summary>SBA_TipoAlarma.ID of the alarms that integrations raise (this build's numbers).</summary>
        public enum TipoAlarma
        {
            ASCOM = 23
        }
    }
}
