/*
 * State that requests the device's user count once on entry and then idles on periodic ticks, so
 * progress comes from the device's handling of the reply rather than from this class.
 */
namespace LectorHuellaVirdiLib
{
    public class EstadoLeyendoNumeroUsuariosDispositivo : EstadoDispositivo
    {

        public EstadoLeyendoNumeroUsuariosDispositivo(VDispositivo dispositivo)
        {
            this.Dispositivo = dispositivo;
        }

        public override void Activar()
        {
            Dispositivo.MostrarInterfaz("Activar EstadoLeyendoNumeroUsuariosDispositivos");
            Dispositivo.MostrarEstado();
            Dispositivo.SolicitarNumeroUsuariosDispositivo();
        }

        public override void OnMetodoPeriodico()
        {
            //Do none but wait for incomming messages
        }

        public override void Desactivar()
        {
            Dispositivo.MostrarInterfaz("Desactivar EstadoLeyendoNumeroUsuariosDispositivos");
        }


    }
}
