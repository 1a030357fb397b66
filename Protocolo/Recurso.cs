namespace Protocolo
{
    /// <summary>Resource types (REC_TipoRecursos.ID) of the devices a terminal is programmed with, by model. The numbers
    /// the telephony service shows (-44, -17, -23, -11, -14, -33, -3) are kept; the others are this build's choice.</summary>
    public static class Recurso
    {
        public enum TipoRecurso
        {
            NX0015 = -44,
            NX0125 = -17,
            NX0126 = -23,
            NX0120 = -45,
            PNX0390 = -11,
            NX0171 = -14,
            NX0173 = -15,
            NX0150 = -33,
            NX0110 = -18,
            NX0140 = -38,
            NX0185 = -39,
            NX0186 = -40,
            NX0181 = -41,
            NX0184 = -42,
            NX0191 = -43,
            NX0370 = -53,
            NX0362 = -54,
            NX0380 = -56,
            NX0181Espejo = -57,
            NX0184Espejo = -58,
            RfUcr = -3,
            RfSensorProtegido = -27,
            RfDetectorHumo = -29
        }
    }
}
