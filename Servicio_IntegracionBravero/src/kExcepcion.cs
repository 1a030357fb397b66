/*
 * Holds one exception entry as a content string plus a processed flag that callers set. Two
 * entries count as the same when their content strings are equal, compared ordinally; passing null
 * to EsMismoContenido throws a NullReferenceException.
 */
using BD;

namespace Servicio_IntegracionBravero
{
    class kExcepcion
        {
        private string                                _Contenido;
        private bool                                  _Procesada = false;
        public bool                                   Procesada
            {
            get { return _Procesada; }
            set { _Procesada = value; }
            }
        public string                                 Contenido
            {
            get { return _Contenido; }
            set { _Contenido = value; }
            }


        public kExcepcion(string info)
            {
            _Contenido = info;
            }

        public bool EsMismoContenido(kExcepcion excepcion)
            {
            return (this.Contenido == excepcion.Contenido);
            }
        }
}
