/*
 * Draws a square marker: a 12-pixel outer square with a 6-pixel inner square whose fill shows
 * whether the mark is complete. It uses the same colour model as the circular mark. Unset brushes
 * and pens fall back to shared static defaults when painting. The Color and Completa setters keep
 * the inner fill as the mark colour when complete and white when not.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace CtrlHorasTrabajadasLib
{
    public class MarcaRectangular : ElementoCuadricula
    {
        /// <summary>
        /// Public static fallbacks read on every paint, so replacing one alters all rectangular
        /// marks whose own colour is still null.
        /// </summary>
        public static Brush _ColorFondoExteriorDef = new System.Drawing.SolidBrush(Color.White);
        public static Pen _ColorExteriorDef = new System.Drawing.Pen(Color.Blue);
        public static Brush _ColorFondoInteriorDef = new System.Drawing.SolidBrush(Color.Blue);
        public static Pen _ColorInteriorDef = new System.Drawing.Pen(Color.Blue);

        private Brush _ColorFondoExterior;
        private Pen _ColorExterior;
        private Brush _ColorFondoInterior;
        private Pen _ColorInterior;
        private bool _Completa;
        /// <summary>
        /// Even pixel sizes, so halving them places each square symmetrically around the anchor
        /// point.
        /// </summary>
        private int _DimInterior = 6;
        private int _DimExterior = 12;

        public Brush ColorFondoExterior
        {
            get { return _ColorFondoExterior; }
            set { _ColorFondoExterior = value; }
        }

        public Brush ColorFondoInterior
        {
            get { return _ColorFondoInterior; }
            set { _ColorFondoInterior = value; }
        }

        public Pen ColorExterior
        {
            get { return _ColorExterior; }
            set { _ColorExterior = value; }
        }

        public Pen ColorInterior
        {
            get { return _ColorInterior; }
            set { _ColorInterior = value; }
        }

        public System.Drawing.Color Color
        {
            set
            {
                _ColorExterior = new Pen(value);
                // The outer and inner pen become one shared Pen instance.
                _ColorInterior = _ColorExterior;
                // The inner fill follows the current Completa state; setting Completa later
                // rebuilds it from this same colour, so the order of the two setters does not
                // matter.
                if (_Completa)
                    _ColorFondoInterior = new SolidBrush(value);
                else
                    _ColorFondoInterior = new SolidBrush(Color.White);
            }
        }

        public bool Completa
        {
            set 
            {
                // An unchanged value is ignored. A new mark is already complete, so setting true
                // leaves the fill null and the blue default is painted.
                if (value == _Completa)
                    return;

                if (value)
                {
                    // Falls back to the default inner pen's colour so the fill matches the pen
                    // that painting would resolve.
                    if (_ColorInterior == null)
                        _ColorFondoInterior = new SolidBrush(_ColorInteriorDef.Color);
                    else
                        _ColorFondoInterior = new SolidBrush(_ColorInterior.Color);
                }
                else
                {
                    _ColorFondoInterior = new SolidBrush(Color.White);
                }
                _Completa = value;
            }
        }
	

		public MarcaRectangular()
        {
            _ColorFondoExterior = null;
            _ColorFondoInterior = null;
            _ColorExterior = null;
            _ColorInterior = null;
            // Starting complete with every colour null gives a white square with a blue outline
            // and a solid blue centre.
            _Completa = true;
        }

        public override void OnPaint(Graphics grafico, Rectangle rectangulo)
        {
            grafico.SmoothingMode = SmoothingMode.AntiAlias;

            Brush bgext = _ColorFondoExterior;
            if (bgext == null)
                bgext = _ColorFondoExteriorDef;

            Brush bgint = _ColorFondoInterior;
            if (bgint == null)
                bgint = _ColorFondoInteriorDef;

            Pen pext = _ColorExterior;
            if (pext == null)
                pext = _ColorExteriorDef;

            Pen pint = _ColorInterior;
            if (pint == null)
                pint = _ColorInteriorDef;


            // The squares are centred on the argument's top-left corner, and its width and height
            // are ignored: an anchor at (40, 20) gives outer (34, 14, 12, 12) and inner (37, 17,
            // 6, 6).
            Rectangle rFinal = new Rectangle(rectangulo.X - _DimExterior / 2, rectangulo.Y - _DimExterior / 2, _DimExterior, _DimExterior);
            Rectangle rInterior = new Rectangle(rectangulo.X - _DimInterior / 2, rectangulo.Y - _DimInterior / 2, _DimInterior, _DimInterior);
            grafico.FillRectangle(bgext, rFinal);
            grafico.DrawRectangle(pext, rFinal);

            grafico.FillRectangle(bgint, rInterior);
            grafico.DrawRectangle(pext, rInterior);

            // Hit testing uses the 12-pixel outer square, not the incoming rectangle.
            base.OnPaint(grafico, rFinal);
        }
    }
}
