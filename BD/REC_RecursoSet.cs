namespace BD
{
    /// <summary>Resource types (REC_TipoRecursos.ID) of the readers and boards that hang from a terminal, as the
    /// telephony service's drivers look for them; the values follow the types the code compares by number (-11 the
    /// Fenbenia reader, -17 the NX0125, -23 the NX0126, -37 the NX0340 slave) and are this build's choice for the rest.</summary>
    public static class REC_RecursoSet
    {
        public enum ElementosBD
        {
            RFID = -11,
            NX0125 = -17,
            RFID_Reded = -23,
            RFID_Reded_Esclava = -37,
            NewNX0120 = -120,
            NX0390 = -390,
            NX0390S = -80,
            NX0392 = -38,
            NewNX0392 = -39,
            NewNX0125 = -40,
            RFID_MIFARE = -41,
            RFID_Fenbenia_Xreader = -42,
            RFID_Born = -70,
            RFID_Born_Reader = -71,
            RFID_Born_Gateway = -72,
            RFID_Born_GW_S500 = -73,
            PuestoPolicia = -74,
            AgentePolicia = -75
        }
    }
}
