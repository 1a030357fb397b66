/*
 * Paints a grid element as a solid block that fills exactly the given rectangle. It uses its own
 * brush, or a shared red default when none is set, and records that rectangle so the whole block
 * counts for hit testing.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace CtrlHorasTrabajadasLib
{
    public class Periodo : ElementoCuadricula
    {
        public static Brush _ColorDef = new System.Drawing.SolidBrush(Color.Red);

        private Brush _ColorFondo;

        public Brush ColorFondo
        {
            get { return _ColorFondo; }
            set { _ColorFondo = value; }
        }
	

		public Periodo()
        {
            _ColorFondo = null;
        }

        public override void OnPaint(Graphics grafico, Rectangle rectangulo)
        {
            Brush bg = _ColorFondo;
            if (bg == null)
                bg = _ColorDef;

            grafico.FillRectangle(bg, rectangulo);
            base.OnPaint(grafico, rectangulo);
        }
    }
}
