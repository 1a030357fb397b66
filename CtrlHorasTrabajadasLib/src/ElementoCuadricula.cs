/*
 * Base class for items drawn on a grid. It holds an integer identifier, an attached object and
 * start and end float coordinates, and it remembers the rectangle it was last painted into.
 * Subclasses draw in their OnPaint override and then pass the area they covered to the base
 * OnPaint, so ContienePunto hit-tests against what was actually drawn.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace CtrlHorasTrabajadasLib
{
    public class ElementoCuadricula
    {
        private int _Identificador;
        private Object _Objeto;
        private float _IniX;
        private float _IniY;
        private float _FinX;
        private float _FinY;
        private Rectangle _Rectangulo;

        public Object Objeto { get { return _Objeto; } set { _Objeto = value; } }

        public int Identificador
        {
            get { return _Identificador; }
            set { _Identificador = value; }
        }

        public float IniX
        {
            get { return _IniX; }
            set { _IniX = value; }
        }

        public float IniY
        {
            get { return _IniY; }
            set { _IniY = value; }
        }

        public float FinX
        {
            get { return _FinX; }
            set { _FinX = value; }
        }

        public float FinY
        {
            get { return _FinY; }
            set { _FinY = value; }
        }

        public ElementoCuadricula()
        {
            _Identificador = 0;
            _Objeto = null;
        }

        public virtual void OnPaint(Graphics grafico, Rectangle rectangulo)
        {
            _Rectangulo = rectangulo;
        }

        public virtual bool ContienePunto(Point punto)
        {
            // Before any OnPaint the stored rectangle is empty at the origin, and an empty
            // rectangle contains no point, so unpainted elements never report a hit.
            return _Rectangulo.Contains(punto);
        }
    }
}
