namespace PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases
{
    /// <summary>Fixed codes of the alarm service (part 016).</summary>
    public static partial class ServicioAlarmas
    {
        /// <summary>Predefined alarm types (SBA_TipoAlarma.ID).</summary>
        public enum TiposAlarmasPredefinidos
        {
            CUSTOM = 7
        }
    }
}
