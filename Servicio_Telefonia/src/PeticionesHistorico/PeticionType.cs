namespace Servicio_Telefonia.PeticionesHistorico
{
    /// <summary>The history requests a terminal makes (HISTORICO_PREGUNTA "Tipo", 1-4; 1 and 3 are today's).</summary>
    internal static class PGIPeticionesHistorico
    {
        internal static class PeticionHistoricalPeticion
        {
            internal enum PeticionType
            {
                AlarmasPulsadasHoy = 1,
                AlarmasPulsadasAyer = 2,
                TareasRealizadasHoy = 3,
                TareasRealizadasAyer = 4
            }
        }
    }
}
