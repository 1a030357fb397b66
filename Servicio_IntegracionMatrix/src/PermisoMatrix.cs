/*
 * Holds one permission record as mutable data: two strings, an optional start and end time, and a
 * processed flag, each read and written through a property over its own field.
 */
using System;

namespace Servicio_IntegracionMatrix
{
    public class PermisoMatrix
    {
        private string _Tarjetero;
        private string _Tarjeta;
        private DateTime? _Inicio;
        private DateTime? _Fin;
        private bool _Procesado;

        public bool Procesado { get => _Procesado; set => _Procesado = value; }
        public DateTime? Inicio { get => _Inicio; set => _Inicio = value; }
        public string Tarjetero { get => _Tarjetero; set => _Tarjetero = value; }
        public string Tarjeta { get => _Tarjeta; set => _Tarjeta = value; }
        public DateTime? Fin { get => _Fin; set => _Fin = value; }

        /// <summary>
        /// New instances start with empty strings rather than null, both dates unset, and Procesado
        /// already true.
        /// </summary>
        public PermisoMatrix()
        {
            _Tarjeta = "";
            _Tarjetero = "";
            _Procesado = true;
            _Inicio = null;
            _Fin = null;
        }
    }
}
