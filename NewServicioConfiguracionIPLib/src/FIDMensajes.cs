using System.Text;

namespace NewServicioConfiguracionIPLib
{
    /// <summary>
    /// Identifier of a log text: the same text always gets the same number (FNV-1a of its UTF-8).
    /// </summary>
    public static class FIDMensajes
    {
        public static uint GetId(string texto)
        {
            uint hash = 2166136261;
            foreach (byte b in Encoding.UTF8.GetBytes(texto ?? ""))
                hash = (hash ^ b) * 16777619;
            return hash;
        }
    }

    /// <summary>Identifiers of the log texts of the agenda and image states.</summary>
    public enum ComentariosDepuracion : uint
    {
        RecepcionUDPActualizAgenda = 0x0A6E0001,
        ConfigurarAgendaUpdateAgenda,
        ConfigurarAgendaFinalizado,
        ConfigurarAgendaExcepcion,
        RecepcionUDPEnEstadoConfigurarIma,
        ConfigurarImagenesOk,
        ConfigurarImagenesError1,
        ConfigurarImagenesError2,
        ConfigurarImagenesError4
    }

    /// <summary>Resource types of the IP terminals this service configures.</summary>
    public enum Terminal
    {
        TP_IP = -500,
        TP_IP_BLE = -516
    }
}
