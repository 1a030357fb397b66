/*
 * Employee type codes numbered -1 to -4, ordered differently from TipoEmpleadoEnTerminal.
 */
using System;

namespace Servicio_IntegracionNX1071.TiposEmpleado.Dominio.Enum
{
    public enum TipoEmpleadoEnQualeto
    {
        Enfermera = -1,
        Medico = -2,
        Limpieza = -3,
        Mantenimiento = -4
    };
}
