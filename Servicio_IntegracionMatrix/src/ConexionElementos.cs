/*
 * Plain data record linking an origin element and position to a destination element and position,
 * all by integer id.
 */
namespace Servicio_IntegracionMatrix
{
    public class ConexionElementos
    {
        public int Identificador;
        public int IdElementoOrigen;
        public int IdElementoDestino;
        public int IdPosicionOrigen;
        public int IdPosicionDestino;
        public bool procesado;

        public ConexionElementos()
        {
            // Starts true, unlike the bool default of false.
            this.procesado = true;
        }
    }
}
