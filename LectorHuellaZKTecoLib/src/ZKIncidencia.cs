/*
 * Data holder for an incidence: a numeric identifier, its text and a processed flag. Each is a
 * get/set property over a private field with no validation. The incidence-initialising state
 * registers one work code per instance loaded from the database.
 */
namespace LectorHuellaZKTecoLib
{

    public class ZKIncidencia
    {
        private int _Identificador;

        private string _Texto;

        public int Identificador {
            get {
                return _Identificador;
            }
            set {
                _Identificador = value;
            }
        }

        public string Texto {
            get {
                return _Texto;
            }
            set {
                _Texto = value;
            }
        }

        private bool _Procesado;

        public bool Procesado {
            get {
                return _Procesado;
            }
            set {
                _Procesado = value;
            }
        }
    }

}
