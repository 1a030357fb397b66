namespace PAComun.ServicioAlarmas
{
    public partial class NotificarAlarmaEnConsolaEnfermera
    {
        // The console's states of an alarm (IDEstado: 1 fired, 2 accepted, 3 attended, as part 028 reads them), named as
        // part 016's console query gives them by the pending action: Aceptada while the acceptance is pending, Realizada
        // (with FechaAceptacion) once it is done, Atendida (with FechaAtencion) once attended.
        public const int EstadoDisparoAlarma_ReferenciaCompatible_Pendiente = 1;
        public const int EstadoDisparoAlarma_ReferenciaCompatible_Aceptada = 1;
        public const int EstadoDisparoAlarma_ReferenciaCompatible_Atendida = 3;
        public const int EstadoDisparoAlarma_ReferenciaCompatible_Realizada = 2;

        public string TextoMedio { get; set; }

        public string GuidAlarma { get; set; }
    }

}
