/*
 * Immutable holder for the TCP port, the UDP port and whether UDP detection is enabled, all set
 * only through the constructor.
 */
namespace Servicio_IntegracionNX1071.Comunicacion.Dominio.DTO
{
    public class InfoComunicacionDTO
    {
        public int PuertoTCP { get;}
        public int PuertoUDP { get; }

        public bool HabilitarDeteccionUDP { get; }

        public InfoComunicacionDTO(int puertoTCP, int puertoUDP, bool habilitarUDP)
        {
            PuertoTCP = puertoTCP;
            PuertoUDP = puertoUDP;
            HabilitarDeteccionUDP = habilitarUDP;
        }
    }
}
