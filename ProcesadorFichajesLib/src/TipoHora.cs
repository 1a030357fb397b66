/*
 * Describes an hour type by id, description, abbreviation, a float Factor and an untyped extra
 * value, plus two colors kept in a fixed array and reached through GetColor and SetColor. A new
 * instance starts with Factor 1 and both colors black.
 */
using System;
using System.Linq;
using System.Drawing;

namespace ProcesadorFichajesLib {
	public class TipoHora {

		public TipoHora(){
			_Identificador =0;
			// The array has exactly two slots and is never resized, so only indices 0 and 1 hold
			// colors.
			_Color = new System.Drawing.Color[2];
			_Color[0]=Color.FromArgb(0,0,0);
			_Color[1]=Color.FromArgb(0,0,0);
			Factor=1;
		}
		private int _Identificador;
		private string _Descripcion;
		private string _Abreviatura;
		private object _Parametro;
        private Color[] _Color;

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
		public string Descripcion
		{
			get
			{
				return _Descripcion;
			}

			set
			{
				_Descripcion = value;
			}
		}
		public string Abreviatura
		{
			get
			{
				return _Abreviatura;
			}

			set
			{
				_Abreviatura = value;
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

		public float Factor
		{
			get;
			set;
		}

		
        public Color? GetColor(int indice)
        {
            // An index of 2 or higher yields an empty Nullable<Color> rather than throwing.
            if (indice >= _Color.Count()) return new Nullable<Color>();
            return _Color[indice];
        }	
		
        public void SetColor(int indice, Color color)
        {
            // Such writes are dropped silently and leave both colors unchanged.
            if (indice >= _Color.Count()) return;
            _Color[indice]= color;
        }
	}//end TipoHora

}//end namespace ProcesadorFichajesLib
