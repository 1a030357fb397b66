namespace PAComun.ServicioAlarmas
{
    /// <summary>The activity that an attention records.</summary>
    public enum TipoAccionActividad
    {
        Ninguna = 0,
        CONTESTADO = 1
    }
}
