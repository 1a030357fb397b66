/*
 * Classifies device log event codes as granted or denied access by looking them up in two fixed
 * tables. A code found in neither table is false for both checks.
 */
using System.Collections.Generic;

namespace Servicio_IntegracionBravero.Dispositivos.XPass2
{
    internal static class LogTypeEvent
    {
        /// <summary>
        /// These are also keys of _AccesosPermitidos, so they must be declared above it, because
        /// static initializers run in text order.
        /// </summary>
        public static ushort AUTH_SUCCESS_CARD = 0x1006;
        public static ushort AUTH_SUCCESS_CARD_PIN = 0x1007;

        private static Dictionary<ushort, string> _AccesosPermitidos = new Dictionary<ushort, string>()
        {
            { AUTH_SUCCESS_CARD, "AUTH_SUCCESS_CARD" },
            { AUTH_SUCCESS_CARD_PIN, "AUTH_SUCCESS_CARD_PIN" },
        };

        /// <summary>
        /// The string values are only labels, and both checks read the keys alone.
        /// </summary>
        private static Dictionary<ushort, string> _AccesosNegados = new Dictionary<ushort, string>()
        {
            { 0x1101, "AUTH_FAIL_1_1_ID" },
            { 0x1102, "AUTH_FAIL_1_1_CARD" },
            { 0x1103, "AUTH_FAIL_1_1_PIN" },
            { 0x1401, "AUTH_FAIL_1_N_ID" },
            { 0x1402, "AUTH_FAIL_1_N_CARD" },
            { 0x1403, "AUTH_FAIL_1_N_PIN" },
            { 0x1701, "AUTH_FAIL_DUAL_ID" },
            { 0x1702, "AUTH_FAIL_DUAL_CARD" },
            { 0x1703, "AUTH_FAIL_DUAL_PIN" },
            { 0x1800, "AUTH_FAIL_NONREGISTERED" },
            { 0x1801, "AUTH_FAIL_NONREGISTERED_ID" },
            { 0x1802, "AUTH_FAIL_NONREGISTERED_CARD" },
            { 0x1803, "AUTH_FAIL_NONREGISTERED_PIN" },
            { 0x1900, "AUTH_FAIL_DENIED" },
            { 0x1901, "AUTH_FAIL_DENIED_ID" },
            { 0x1902, "AUTH_FAIL_DENIED_CARD" },
            { 0x1903, "AUTH_FAIL_DENIED_PIN" },
        };

        /// <summary>
        /// True only for the two success codes, for example 0x1006. A code such as 0x1101 is false
        /// here and true in EsAccesoNoPermitido.
        /// </summary>
        public static bool EsAccesoPermitio(ushort code)
        {
            return _AccesosPermitidos.ContainsKey(code);
        }

        public static bool EsAccesoNoPermitido(ushort code)
        {
            return _AccesosNegados.ContainsKey(code);
        }
    }
}
