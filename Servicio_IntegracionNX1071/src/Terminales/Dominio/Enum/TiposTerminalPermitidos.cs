/*
 * Two negative terminal type codes, TerminalIP and its touch-screen variant.
 */
namespace Servicio_IntegracionNX1071.Terminales.Dominio.Enum
{
    public enum TiposTerminalPermitidos
    {
        TerminalIP_PantallaTactil = -516,
        TerminalIP = -500
    }
}
