namespace PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales
{
    /// <summary>Identifiers that integrations give to part 016.</summary>
    public static class SIntegracionServicioAlarmasResidenciales
    {
        /// <summary>Alarm types (SBA_TipoAlarmas.ID).</summary>
        public enum SIDTipoAlarma
        {
            COD99 = 99
        }
    }
}
