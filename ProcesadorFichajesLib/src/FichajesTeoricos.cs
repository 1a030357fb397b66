using System.Collections.Generic;

namespace ProcesadorFichajesLib
{
    #region class FichajesTeoricos
    /// <summary>
    /// Una lista de fichajes teoricos (un horario) con su identificador. El procesador compara
    /// cada lista con los fichajes reales y se queda por cada dia con la que mejor encaja.
    /// </summary>
    public class FichajesTeoricos
    {
        #region Atributos
        private int _Identificador;
        private List<FichajeTeorico> _Lista;
        #endregion

        #region Propiedades
        public int Identificador
        {
            get { return _Identificador; }
            set { _Identificador = value; }
        }

        public List<FichajeTeorico> Lista
        {
            get { return _Lista; }
            set { _Lista = value; }
        }
        #endregion

        #region Constructor y destructor
        public FichajesTeoricos()
        {
            _Identificador = 0;
            _Lista = new List<FichajeTeorico>();
        }
        #endregion
    }
    #endregion
}
