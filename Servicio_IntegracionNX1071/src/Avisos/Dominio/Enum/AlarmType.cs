/*
 * Alarm categories with explicit values 1 to 4; none uses 0.
 */
namespace Servicio_IntegracionNX1071.Avisos.Dominio.Enum
{
    public enum AlarmType
    {
        Normal = 0x1,
        Aseo = 0x2,
        Ayuda = 0x3,
        Medico = 0x4
    }
}
