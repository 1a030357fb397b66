/*
 * Carries one device event: when it happened, the access outcome, the card, the user id and a save
 * flag.
 */
using System;

namespace Servicio_IntegracionBravero.Dispositivos.XPass2
{
    public class Evento
    {
        public DateTime Fecha { get; set; }

        public void SetFechaFromInt(int fecha)
        {
            // Reads fecha as Unix seconds, so 86400 gives midnight one day after the epoch.
            this.Fecha = new DateTime(1970, 1, 1).AddSeconds(fecha);
        }

        public bool AccesoPermitido { get; set; }
        public string Tarjeta { get; set; }
        public uint? IdUsuario { get; set; } = 0;
        public bool Guardar { get; set; }
    }
}
