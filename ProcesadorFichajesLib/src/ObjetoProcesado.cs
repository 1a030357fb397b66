/*
 * Assigns every processed object a sequential process-wide Identificador, taken from a static
 * counter when the object is constructed.
 */
namespace ProcesadorFichajesLib
{
    public class ObjetoProcesado
    {
        #region Atributos
        protected int _Identificador;
        private static int _NextIdentificador = 1;
        #endregion

        #region Propiedades
        public int Identificador
        {
            get { return _Identificador; }
        }

        public static int NextIdentificador
        {
            // Reading this property uses up a number: it returns 1, then 2, and so on.
            get { return _NextIdentificador++; }
        }
        #endregion

        #region Constructor y Destructor
        public ObjetoProcesado()
        {
            _Identificador = NextIdentificador;
        }
        #endregion
    }
}
