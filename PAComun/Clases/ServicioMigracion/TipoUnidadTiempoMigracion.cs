namespace PAComun.Clases.ServicioMigracion
{
    /// <summary>
    /// Unit of the time between two migrations. The services spell it in several ways; every spelling stands here.
    /// </summary>
    public enum TipoUnidadTiempoMigracion
    {
        segundos,
        minutos,
        MINUTOS,
        HORAS,
        DIAS,
        SEMANAS,
        MESES,
        Minutos,
        Horas,
        Dias
    }
}
