using R = Protocolo.Recurso.TipoRecurso;

namespace PAComun
{
    public static partial class TipoRecurso
    {
        // What hangs from the telephony service's terminals (the numbers its code compares: -14, -11, -17, -23, -37, -19,
        // -25, -34, -33, -16; the perimeter pull cord is this build's).
        public const int LuzPasillo = (int)R.NX0171;
        public const int LectorRFID_Fenbenia = (int)R.PNX0390;
        public const int LectorRFID_NX0125 = (int)R.NX0125;
        public const int LectorRFID_NX0126 = (int)R.NX0126;
        public const int General_NX0340 = -37;
        public const int BotonEnclavamiento = -19;
        public const int PulsadorMultifuncion = -25;
        public const int Tirador_NX0062 = -34;
        public const int TecladoAntivandalico = (int)R.NX0150;
        public const int Sensor_CAMA_NX0320 = -16;
        public const int TiradorPerimetral_NX0324 = -30;
    }
}
