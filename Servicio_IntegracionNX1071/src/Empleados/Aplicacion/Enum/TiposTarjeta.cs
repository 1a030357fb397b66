/*
 * Employee card type codes, declared with the Flags attribute.
 */
using System;
namespace Servicio_IntegracionNX1071.Empleados.Aplicacion.Enum
{
    [Flags]
    public enum TiposTarjeta
    {
        TarjetaMiFase = -78,
        TarjetaRFID = -2
    }
}
