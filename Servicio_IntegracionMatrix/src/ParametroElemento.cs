/*
 * Plain data record giving one element id a string value for one parameter id.
 */
namespace Servicio_IntegracionMatrix
{
    public class ParametroElemento
    {
        public int Identificador;
        public int IdElemento;
        public int IdParametro;
        public string valor;
        public bool procesado;

        public ParametroElemento()
        {
            this.procesado = true;
        }
    }
}
