/*
 * Connection role codes, PRINCIPAL (0) or RESERVA (1), matching the two connection queries in
 * ITerminalRepository.
 */
namespace Servicio_IntegracionNX1071.Terminales.Dominio.Enum
{
    public enum TipoConexionAConsola
    {
        PRINCIPAL = 0,
        RESERVA = 1
    }
}
