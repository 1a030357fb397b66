namespace PAComun.ServicioAlarmas
{
    public partial class NotificarAlarmaEnConsolaEnfermera
    {
        // The console's states of an alarm (IDEstado).
        public const int EstadoDisparoAlarma_ReferenciaCompatible_Pendiente = 1;
        public const int EstadoDisparoAlarma_ReferenciaCompatible_Aceptada = 2;
        public const int EstadoDisparoAlarma_ReferenciaCompatible_Atendida = 3;
        public const int EstadoDisparoAlarma_ReferenciaCompatible_Realizada = 4;

        public string TextoMedio { get; set; }

        public string GuidAlarma { get; set; }
    }

}
