/*
 * Each periodic tick calls Conectar on the device and then passes to the next state, without
 * checking whether connecting succeeded.
 */
namespace Servicio_IntegracionBravero.EstadosPantallaTactil
{
    class PantallaTactilSinConexion : EstadoPantallaTactil
    {
        public PantallaTactilSinConexion(PantallaTactil dispositivo) : base(dispositivo)
        {
        }

        public override void OnMetodoPeriodico()
        {
            Dispositivo.Conectar();
            Dispositivo.PasarSiguienteEstado();
        }
    }
}
