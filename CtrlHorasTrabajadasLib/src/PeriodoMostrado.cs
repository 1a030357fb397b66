/*
 * Holds a start and an end time, first set together by the constructor and then changeable one at
 * a time; both are stored as given, without being checked or reordered.
 */
using System;

namespace CtrlHorasTrabajadasLib
{
	/// <summary>
	/// Guardar período mostrado del control de horas trabajadas.
	/// </summary>
	public class PeriodoMostrado
	{
        private DateTime _Inicio;
        private DateTime _Fin;
		public PeriodoMostrado(DateTime inicio, DateTime fin)
		{
			_Inicio = inicio;
			_Fin = fin;
		}

        public DateTime Inicio
        {
           get { return _Inicio; }
           set { _Inicio = value; } 
        }

        public DateTime Fin
        {
           get { return _Fin; }
           set { _Fin = value; }
        }
	}
}
