using System;

namespace LectorHuellaVirdiLib
{
    /// <summary>
    /// Base of every phase: Activar on entry, OnMetodoPeriodico on each idle tick, Desactivar on
    /// exit.
    /// </summary>
    public abstract class EstadoDispositivo
    {
        private DateTime _Fecha;

        private VDispositivo _Dispositivo;


        /// <summary>
        /// Este método se ejecuta una vez al entrar en el estado
        /// </summary>
        public abstract void Activar();


        /// <summary>
        /// Este método se ejecuta cuando ha pasado un tiempo definido de inactividad y
        /// obliga a actualizar el estado para recotejar datos a actualizar. Este método tiene que 
        /// acabar en un estado de este tipo si no deberemos reemplazarlos.
        /// </summary>
        public abstract void OnMetodoPeriodico();

        /// <summary>
        /// Este método se ejecutará antes de finalizar el estado por cualquier motivo.
        /// </summary>
        public abstract void Desactivar();

        public DateTime Fecha
        {
            get { return _Fecha; }
            set { _Fecha = value; }
        }

        public VDispositivo Dispositivo
        {
            get { return _Dispositivo; }
            set { _Dispositivo = value; }
        }

        public EstadoDispositivo()
        {
            // Creation time is kept in UTC, so it compares with other UTC times, not local ones.
            _Fecha = System.DateTime.Now.ToUniversalTime();
        }

        /// <summary>
        /// Returns the text after the last dot of ToString, e.g.
        /// "LectorHuellaVirdiLib.EstadoReposo" gives "EstadoReposo"; with no dot the whole string
        /// is returned.
        /// </summary>
        public string GetNombre()
        {
            string bucle = ToString();
            return bucle.Substring(bucle.LastIndexOf(".")+1);
        }

    }
}
