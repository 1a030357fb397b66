/*
 * Holds one terminal user's data: identity, password, privilege, verification style, card code and
 * fingerprint templates, plus an internal action flag. Card codes are stored in decimal, and a
 * hexadecimal RFID code can be converted through CodigoTarjetaDesdeRFID or the CodigoTarjetaRFID
 * setter.
 */
using System.Collections.Generic;
using System.Globalization;

namespace LectorHuellaZKTecoLib
{
    public sealed class ZKUsuario
    {
        public string EnrollNumber { get; set; }

        public string Name { get; set; }

        public string Password { get; set; }

        public Privilegio Privilege { get; set; }

        /// <summary>
        /// Usuario and SuperAdministrador share values with Normal and SuperAdmin, so converting a
        /// value to text may give either name.
        /// </summary>
        public enum Privilegio
        {
            Normal = 0,
            Enroll = 1,
            Admin = 2,
            SuperAdmin = 3,
            // names Servicio_IntegracionBravero uses
            Usuario = Normal,
            SuperAdministrador = SuperAdmin
        }

        public bool Enabled { get; set; }

        public EstiloVerificacion VerifyStyle { get; set; }

        public string CodigoTarjeta { get; set; }

        // Devuelve el código de una tarjeta en formato decimal
        public static string CodigoTarjetaDesdeRFID(string codigoRFID)
        {
            // Drops the first two characters and reads the rest as hexadecimal, for example "0x1A"
            // becomes "1A", then 26, returned as "26". A null or one-character input throws before
            // parsing, and non-hex digits make long.Parse throw.
            return long.Parse(codigoRFID.Remove(0, 2), NumberStyles.HexNumber).ToString();
        }

        /// <summary>
        /// Write-only: it stores the decimal form in CodigoTarjeta.
        /// </summary>
        public string CodigoTarjetaRFID {
            // Because the conversion happens on assignment, a bad RFID string throws here and
            // leaves CodigoTarjeta unchanged.
            set { CodigoTarjeta = CodigoTarjetaDesdeRFID(value); }
        }

        public List<Huella> Huellas { get; set; }

        /// <summary>
        /// Nothing in this class keeps Longitud in step with the length of Plantilla; callers set
        /// both.
        /// </summary>
        public class Huella
        {
            public int IdDedo { get; set; }

            public string Plantilla { get; set; }

            public int Longitud { get; set; }
        }

        /// <summary>
        /// Values other than Group have the high bit 0x80 set; Group is 0.
        /// </summary>
        public enum EstiloVerificacion
        {
            Group = 0,
            FP_OR_PW_OR_RF = 0x80,
            FP = 0x81,
            PIN = 0x82,
            PW = 0x83,
            RF = 0x84,
            FP_OR_PW = 0x85,
            FP_OR_RF = 0x86,
            PW_OR_RF = 0x87,
            PIN_AND_FP = 0x88,
            FP_AND_PW = 0x89,
            FP_AND_RF = 0x8A,
            PW_AND_RF = 0x8B,
            FP_AND_PW_AND_RF = 0x8C,
            PIN_AND_FP_AND_PW = 0x8D,
            FP_AND_RF_OR_PIN = 0x8E,
            // the same styles, in the same order, under the names ZKDispositivo compares
            DEPARTMENT_MODE_PERSON = FP_OR_PW_OR_RF,
            FINGERPRINT_PERSON = FP,
            PASSWORD_PERSON = PIN,
            PASSWORD_OR_FINGERPRINT = PW,
            PROXIMITY_CARD = RF,
            FINGERPRINT_OR_PROXIMITY_CARD = FP_OR_PW,
            FINGERPRINT_AND_PROXIMITY_CARD = FP_OR_RF,
            PROXIMITY_CARD_AND_PASSWORD = PW_OR_RF,
            OFFICE_MODE = PIN_AND_FP,
            OFFICE_MODE_BIS = FP_AND_PW,
            CHOICE_CLOCK_MODE = FP_AND_RF,
            MIXED_COMBINATION_PERSON = PW_AND_RF,
            FULL_COMBINATION_PERSON = FP_AND_PW_AND_RF,
            KIND_OF_SENSE = PIN_AND_FP_AND_PW,
            MODE_UNDEFINED_TWO = FP_AND_RF_OR_PIN
        }

        /// <summary>
        /// Marks what the device logic should do next with this user; NoHacerNada is the default
        /// value of a new instance.
        /// </summary>
        internal enum TipoAccion
        {
            NoHacerNada = 0,
            DarAlta = 1,
            DarBaja = 2,
            DescargarHuella = 3
        }

        internal TipoAccion Accion { get; set; }

        public bool EsAltaDiferida { get; set; }

        public bool UsarPassword { get; set; }
        public bool UsarHuella  { get; set; }
        public bool UsarTarjeta { get; set; }
    }

}
