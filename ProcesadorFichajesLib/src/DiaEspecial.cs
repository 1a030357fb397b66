/*
 * Holds the data for one date as plain settable fields: a theoretical and a real minute count,
 * each with its own factor value, a flag for whether the real hours are valid, an hour type and a
 * public Flexible flag. No member computes or cross-checks anything, so keeping the counts,
 * factors and flags consistent is up to the caller.
 */
using System;

namespace ProcesadorFichajesLib
{
    public class DiaEspecial
    {
        private DateTime _Fecha;
        private int _MinutosTeoricos;
        private int _MinutosTeoricosFactor;
        private int _MinutosReales;
        private int _MinutosRealesFactor;
        /// <summary>
        /// Starts false, as does Flexible; every other field keeps its type default (zero minutes,
        /// null hour type) until it is assigned.
        /// </summary>
        private bool _HoraRealesValidas = false;
        private TipoHora _TipoHora;
        public bool Flexible = false;
        

        public DateTime Fecha
        {
            get { return _Fecha; }
            set { _Fecha = value; }
        }

        public int MinutosTeoricos
        {
            get { return _MinutosTeoricos; }
            set { _MinutosTeoricos = value; }
        }

        public int MinutosTeoricosFactor
        {
            get { return _MinutosTeoricosFactor; }
            set { _MinutosTeoricosFactor = value; }
        }

        public int MinutosReales
        {
            get { return _MinutosReales; }
            set { _MinutosReales = value; }
        }

        public int MinutosRealesFactor
        {
            get { return _MinutosRealesFactor; }
            set { _MinutosRealesFactor = value; }
        }

        public bool HoraRealesValidas
        {
            get { return _HoraRealesValidas; }
            set { _HoraRealesValidas = value; }
        }

        public TipoHora TipoHora
        {
            get { return _TipoHora; }
            set { _TipoHora = value; }
        }
    }
}
