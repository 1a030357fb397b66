/*
 * Console connection states, numbered 0 to 6 in sequence despite [Flags], so CONECTADO (3) has the
 * same bits as NO_CONECTADO | PROTOCOLO.
 */
namespace Servicio_IntegracionNX1071.Comunicacion.Dominio.Enum
{
    [System.Flags]
    public enum EstadoConexion
    {
        SIN_INICIALIZAR = 0x00,
        NO_CONECTADO = 0x01,
        PROTOCOLO = 0x02,
        CONECTADO = 0x03,
        BUSCAR_UDP = 0x04,
        SET_IP_UDP = 0x05,
        RESET_UDP = 0x06
    }
}
