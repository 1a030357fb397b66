using System;
using System.Globalization;

namespace Servicio_ComunicacionMovil
{
    /// <summary>Reads the dates the app sends back, in the format the server sends them (Resources.FormatoFecha).</summary>
    public static class Parser
    {
        public static DateTime? serverStringtoDate(string fecha)
        {
            return DateTime.TryParseExact(fecha, Alarma.FormatoFecha, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d) ? d : (DateTime?)null;
        }
    }
}
