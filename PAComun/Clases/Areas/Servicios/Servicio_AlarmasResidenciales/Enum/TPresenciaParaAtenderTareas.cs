namespace PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Enum
{
    /// <summary>Whether a presence in the room is needed to attend a task.</summary>
    public enum TPresenciaParaAtenderTareas
    {
        NO_OBLIGATORIO,
        OBLIGATORIO,
        OBLIGATORIO_EN_HABITACION
    }
}
