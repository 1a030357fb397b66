/*
 * Idle state of a Concentrador. Activar and Desactivar only log through the shared Notificador,
 * and every periodic tick immediately calls Concentrador.CambiarEstado without doing any other
 * work.
 */
namespace Servicio_IntegracionMatrix
{
    internal class EstadoReposo : EstadoConcentrador
    {
        public EstadoReposo(Concentrador concentrador)
        {
            this.Concentrador = concentrador;
        }
        public override void Activar()
        {
           
                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Se activa el estado de reposo en el concentrador");
           
        }
        public override void OnMetodoPeriodico()
        {
            // No reading or checks happen here; the choice of the next state is left entirely to
            // CambiarEstado.
            this.Concentrador.CambiarEstado();
        }
        public override void Desactivar()
        {
           
                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Se desactiva el estado de reposo en el concentrador");
                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, ".............................................");
            
        }
    }
}
