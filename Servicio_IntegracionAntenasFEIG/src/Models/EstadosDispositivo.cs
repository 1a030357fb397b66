/*
 * Device states: querying, correct, error, not installed, connected, disconnected.
 */
namespace Servicio_IntegracionAntenasFEIG.Models
{
    public enum EstadosDispositivo
    {
        CONSULTANDO,
        CORRECTO,
        ERROR,
        NO_INSTALADO,
        Conectado,
        Desconectado
    }
}
