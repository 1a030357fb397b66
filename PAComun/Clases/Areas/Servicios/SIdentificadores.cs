namespace PAComun.Clases.Areas.Servicios
{
    /// <summary>IDServicio of the services that others name.</summary>
    public enum SIdentificadoresServicios
    {
        Servicio_IntegracionConDravavio = 16
    }

    /// <summary>REC_TipoRecursos.ID of the devices that services name.</summary>
    public enum SIdentificadoresRecursos
    {
        RecursosSonido_PCCliente = -27,
        MEDIP_01 = -200,
        PantallaTactil_NX0419 = -419,
        LectorZKTecoProfaceX = -238,
        New_TerminalIP = -500
    }
}
