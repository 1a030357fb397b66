namespace PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.InformacionLogica
{
    /// <summary>The resource types and states that the alarm actions look for (this build's values).</summary>
    public static class Recurso
    {
        public enum TipoRecurso
        {
            TelefonoDelCentro = Servicio_DispositivosServidor.ConfiguracionRecursos.Recurso.TipoRecurso.TelefonoDelCentro,
            DispositivoMovil = Servicio_DispositivosServidor.ConfiguracionRecursos.Recurso.TipoRecurso.DispositivoMovil
        }

        public enum TipoEstado
        {
            Activo = EstadoRecurso.DISPONIBLE
        }
    }

    /// <summary>An alarm's state as the consoles show it (NotificarAlarmaEnConsolaEnfermera.IDEstado).</summary>
    public static class Call
    {
        public enum EstadoAlarma
        {
            SinAtender = ServicioAlarmas.NotificarAlarmaEnConsolaEnfermera.EstadoDisparoAlarma_ReferenciaCompatible_Pendiente,
            Aceptada = ServicioAlarmas.NotificarAlarmaEnConsolaEnfermera.EstadoDisparoAlarma_ReferenciaCompatible_Realizada,
            Atendida = ServicioAlarmas.NotificarAlarmaEnConsolaEnfermera.EstadoDisparoAlarma_ReferenciaCompatible_Atendida
        }
    }
}
