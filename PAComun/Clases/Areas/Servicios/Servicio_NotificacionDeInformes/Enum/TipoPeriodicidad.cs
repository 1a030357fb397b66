namespace PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Enum
{
    /// <summary>How often a saved report is sent.</summary>
    public enum TipoPeriodicidad
    {
        Diaria,
        Semanal,
        Mensual,
        Anual
    }
}
