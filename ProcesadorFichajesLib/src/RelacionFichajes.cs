/*
 * Holds three integer ids and an untyped extra value as a plain record, and every property reads
 * or writes its field directly with no checks.
 */
namespace ProcesadorFichajesLib {
	public class RelacionFichajes {

		public RelacionFichajes(){
			// Parametro starts as a boxed int 0, not null, so callers testing it for null will
			// find a value.
			_Parametro = 0;
			_Identificador = 0;
			_IdFichajeReal = 0;
			_IdFichajeTeorico = 0;
		}



		private int _Identificador;
		/// <summary>
		/// Both ids default to 0 and nothing here ties them to existing records.
		/// </summary>
		private int _IdFichajeReal;
		private int _IdFichajeTeorico;
		private object _Parametro;

		public int Identificador
		{
			get
			{
				return _Identificador;
			}

			set
			{
				_Identificador = value;
			}
		}
		public int IdFichajeReal
		{
			get
			{
				return _IdFichajeReal;
			}

			set
			{
				_IdFichajeReal = value;
			}
		}
		public int IdFichajeTeorico
		{
			get
			{
				return _IdFichajeTeorico;
			}

			set
			{
				_IdFichajeTeorico = value;
			}
		}
		public object Parametro
		{
			get
			{
				return _Parametro;
			}

			set
			{
				_Parametro = value;
			}
		}
	}//end RelacionFichajes

}//end namespace ProcesadorFichajesLib
