using System;

namespace PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Excepciones
{
    /// <summary>An action on a notice that the engine (part 016) does not allow.</summary>
    public class Excepcion_AccionNoPermitida : Exception
    {
        public Excepcion_AccionNoPermitida(string mensaje) : base(mensaje)
        {
        }
    }
}
