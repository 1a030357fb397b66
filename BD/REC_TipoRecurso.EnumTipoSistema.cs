namespace BD
{
    public partial class REC_TipoRecurso
    {
        /// <summary>Resource types (REC_TipoRecursos.ID) that the telephony service's CSTA monitor looks for; the
        /// values are this build's choice (the code names the members only).</summary>
        public enum EnumTipoSistema
        {
            DECT = -1,
            IBERNUM = -26,
            UPC = -6,
            UTC = -7,
            Tirador_Inalambrico = -8,
            UCRPort = -9,
            // Migrations (Servicio_Migracion): cards and the medical tag.
            RecursoQualeto = -205,
            Wiegand = -201,
            SistemaDeControl_DoorEnvironment_MifareDESFire_ASIC_UHF_GEN_Based = -202,
            TAG_Medico = -203,
            // Part 016: room terminals and attention cards.
            TERMINALFISICO_INTELIGENTE = -44,
            DISPOSITIVOTEMPORAL_RFID = -204
        }
    }
}
