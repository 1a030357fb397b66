namespace BD
{
    public partial class REC_Incidencia
    {
        /// <summary>REC_TipoIncidencias.ID of what the telephony service's terminals record (cards, lines, readers).</summary>
        public enum Incidencias
        {
            TarjetaNoAsignada = 40,
            TarjetaSinReservaOPersona = 41,
            LineaHabitacion = 42,
            LectorRFIDHabitacion = 43
        }

        /// <summary>REC_TipoIncidencias.ID of what the telephony service's IP terminals record.</summary>
        public enum TiposIncidencia
        {
            LlamadaTerminalNoRegistrado = 44,
            CorrupciónFirmwareTerminal = 45,
            ErrorTeleprogramacionDesdeMaterial = 46,
            ErrorTeleprogramacion = 47
        }
    }
}
