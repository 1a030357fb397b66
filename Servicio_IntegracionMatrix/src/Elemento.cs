/*
 * Plain data record of one element: its id, type id and serial number string.
 */
namespace Servicio_IntegracionMatrix
{
    public class Elemento
    {
        public int Identificador;
        public int IdTipo;
        public string NumeroSerie;
        public bool procesado;

        public Elemento()
        {
            this.procesado = true;
        }
    }
}
