namespace Protocolo
{
    /// <summary>First parameter numbers of the per-slot tables of a Fenbenia terminal (slot n is base + n). Accion and
    /// ExcluirAccion are the action and action-time words (1400 and 1440, as the driver also writes them by number).</summary>
    public enum TeleParTerminalFenbenia
    {
        Accion = 1400,
        ExcluirAccion = 1440,
        RelesRFBase = 1500,
        RelesRFExcluirBase = 1540,
        EntradasRFBase = 1580,
        EntradasRFTamperBase = 1620
    }
}
