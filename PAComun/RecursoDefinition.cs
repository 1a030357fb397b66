namespace PAComun
{
    /// <summary>Resource types (REC_TipoRecursos.ID) of the devices whose light and input actions an NX0015 terminal is
    /// programmed with (the same numbers as TipoRecurso's).</summary>
    public static class RecursoDefinition
    {
        public const int ID_LUZ_PASILLO_NX0171 = TipoRecurso.LuzPasillo;
        public const int ID_BOTON_ENCLAVAMIENTO = TipoRecurso.BotonEnclavamiento;
        public const int ID_Pulsador_Multifuncion = TipoRecurso.PulsadorMultifuncion;
        public const int ID_Pomo = TipoRecurso.Tirador_NX0062;
    }
}
