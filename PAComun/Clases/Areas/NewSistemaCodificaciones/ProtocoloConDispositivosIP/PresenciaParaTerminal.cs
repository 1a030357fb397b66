/*
 * Flattens an SAPresencia into the form an IP device lists. The caller supplies the zone and
 * terminal IP, and times become Unix seconds.
 */
using System;
using PAComun.Clases.NewSistemaCodificaciones.Presencia;

namespace PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.Presencia
{
    /// <summary>A worker's presence as an IP device lists it.</summary>
    public class PresenciaParaTerminal
    {
        public int ID { get; set; }
        public string IDInterno { get; set; }
        public int IDEmpleado { get; set; }
        public int Accion { get; set; }
        public string IPTerminal { get; set; }
        public string Zona { get; set; }
        public long TimeInicio { get; set; }
        public long? TimeFin { get; set; }

        public void SetPresencia(SAPresencia presencia, string zona, string ipTerminal)
        {
            ID = presencia.ID;
            IDInterno = presencia.UUIDInternoPresencia.ToString();
            IDEmpleado = presencia.IdTrabajador;
            // Sends the enum's position; for example, NuevaPresencia goes out as 2.
            Accion = (int)presencia.Accion;
            IPTerminal = ipTerminal;
            Zona = zona;
            // new DateTimeOffset treats a Local or Unspecified time as local clock time, so the
            // seconds depend on the server's time zone; a Utc time converts as is. A null FechaFin
            // stays null rather than becoming 0.
            TimeInicio = new DateTimeOffset(presencia.FechaInicio).ToUnixTimeSeconds();
            TimeFin = presencia.FechaFin.HasValue ? (long?)new DateTimeOffset(presencia.FechaFin.Value).ToUnixTimeSeconds() : null;
        }
    }
}
