using System;

namespace Servicio_IntegracionMatrix
{
    // Info de las acciones para las visitas
    public class InfoVisita
    {
        public TarjetaAccHX InfoTarjeta { get; set; }
        public DateTime Fecha { get; set; }
        public TipoAccion Accion { get; set; }

        public enum TipoAccion { Alta, Baja };
    }


}
