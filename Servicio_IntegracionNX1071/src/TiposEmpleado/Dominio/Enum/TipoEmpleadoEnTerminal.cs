/*
 * Terminal employee type codes 1 to 5; Auxiliar has no counterpart in TipoEmpleadoEnQualeto.
 */
using System;

namespace Servicio_IntegracionNX1071.TiposEmpleado.Dominio.Enum
{
    public enum TipoEmpleadoEnTerminal
    {
        Enfermera = 1,
        Limpieza = 2,
        Medico = 3,
        Mantenimiento = 4,
        Auxiliar = 5
    };
}
