namespace Servicio_Telefonia
{
    /// <summary>IDServicio of the services whose settings the lines read.</summary>
    enum TiposServiciosBBDD { ALARMA_RESISDENCIAL = 5 }

    /// <summary>The kind of a test alarm's event, whose name goes into its short text.</summary>
    enum TipoEvento { Debug }
}
