/*
 * Holds the settings of a TipoIncidencia: identifier, name, action, hour type, notify flag, an
 * untyped parameter and two colors. The properties read and write their fields directly, while the
 * colors are reached only by index through GetColor and SetColor.
 */
using System;
using System.Linq;
using System.Drawing;

namespace ProcesadorFichajesLib
{
    public class TipoIncidencia
    {
        private int _Identificador = 0;
        private TipoAccion _Accion = TipoAccion.Entrada;
        private TipoHora _TipoHora;
        private Boolean _Notificar;
        /// <summary>
        /// Two slots, so valid color indices are 0 and 1.
        /// </summary>
        private Color[] _Color = new Color[2];
        private String _Nombre = "";
        /// <summary>
        /// Stays null until set; callers must cast it back to the type they stored.
        /// </summary>
        private object _Parametro = null;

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

        public TipoAccion Accion
        {
            get
            {
                return _Accion;
            }
            set
            {
                _Accion = value;
            }
        }

        public TipoHora TipoHora
        {
            get
            {
                return _TipoHora;
            }
            set
            {
                _TipoHora = value;
            }
        }

        public Boolean Notificar
        {
            get
            {
                return _Notificar;
            }
            set
            {
                _Notificar = value;
            }
        }

        public string Nombre
        {
            get
            {
                return _Nombre;
            }
            set
            {
                _Nombre = value;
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

        public enum TipoAccion
        {
            InicioPeriodo,
            Entrada,
            Salida,
            CambioTipoHora,
            FinPeriodo,
            AccionPorDefecto
        }

        /// <summary>
        /// TipoHora and Parametro are not set here and keep their field defaults.
        /// </summary>
        public TipoIncidencia()
        {
            this._Identificador = 0;
            this._Nombre = "";
            this._Accion = TipoAccion.Entrada;
            this._Notificar = false;
            this._Color = new Color[2];
            // FromArgb with three components gives full alpha, so both colors start as opaque
            // black.
            _Color[0] = Color.FromArgb(0, 0, 0);
            _Color[1] = Color.FromArgb(0, 0, 0);
        }

        /// <summary>
        /// An index at or past the end returns null instead of throwing: GetColor(2) gives null,
        /// GetColor(1) the second color.
        /// </summary>
        public Color? GetColor(int indice)
        {
            if (indice >= _Color.Count())
                return null;
            return _Color[indice];
        }

        /// <summary>
        /// An index at or past the end is silently ignored, so SetColor(2, c) stores nothing and
        /// reports nothing.
        /// </summary>
        public void SetColor(int indice, Color color)
        {
            if (indice >= _Color.Count())
                return;
            _Color[indice] = color;
        }
    }
}
