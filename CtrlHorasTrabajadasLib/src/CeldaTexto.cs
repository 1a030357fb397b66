/*
 * Paints a grid cell as a filled background with one line of text on it. Each of the four styles
 * (background brush, text brush, string format and font) uses the cell's own value when set and
 * otherwise falls back to a static default that all cells share.
 */
using System.Drawing;

namespace CtrlHorasTrabajadasLib
{
    public class CeldaTexto : ElementoCuadricula
    {
        #region Constructor
        /// <summary>
        /// Every per-cell style starts as null, so OnPaint uses the shared defaults. The null check
        /// builds the shared default StringFormat only for the first instance created, and later
        /// cells reuse it.
        /// </summary>
        public CeldaTexto()
        {
            _ColorFondo = null;
            _ColorTexto = null;
            _Formato = null;
            _Fuente = null;

            if (_FormatoDef == null)
            {
                _FormatoDef = new StringFormat();
                _FormatoDef.Alignment = StringAlignment.Near;
                _FormatoDef.LineAlignment = StringAlignment.Near;
                _FormatoDef.Trimming = StringTrimming.EllipsisCharacter;
                // NoWrap together with EllipsisCharacter keeps the text on one line and cuts it
                // off with an ellipsis when it is wider than the cell.
                _FormatoDef.FormatFlags = StringFormatFlags.NoWrap;
            }
        }
        #endregion

        #region Propiedades
        private string _Contenido;
        private Brush _ColorFondo;
        private Brush _ColorTexto;
        private StringFormat _Formato;
        private Font _Fuente;

        public string Contenido
        {
            get { return _Contenido; }
            set { _Contenido = value; }
        }

        public Brush ColorFondo
        {
            get { return _ColorFondo; }
            set { _ColorFondo = value; }
        }

        public Brush ColorTexto
        {
            get { return _ColorTexto; }
            set { _ColorTexto = value; }
        }

        public StringFormat Formato
        {
            get { return _Formato; }
            set { _Formato = value; }
        }

        public Font Fuente
        {
            get { return _Fuente; }
            set { _Fuente = value; }
        }

        /// <summary>
        /// These static defaults are shared by every cell. A cell's own brush, format or font
        /// replaces them only while it is non-null.
        /// </summary>
        public static Brush _ColorFondoDef = new SolidBrush(Color.FromArgb(240, 248, 255));
        public static Brush _ColorTextoDef = new SolidBrush(Color.FromArgb(75, 104, 160));
        public static StringFormat _FormatoDef = null;
        public static Font _FuenteDef = new Font("Arial", 8);

        #endregion

        #region Metodos
        public override void OnPaint(Graphics grafico, Rectangle rectanguloIni)
        {
            // The rectangle is inset by one pixel at the top and left, but its right and bottom
            // edges stay put. For example, (0,0,60,20) becomes (1,1,59,19), which ends at x 60 and
            // y 20, so the grid line on the top and left edges is not painted over.
            Rectangle rectangulo = new Rectangle(rectanguloIni.X + 1, rectanguloIni.Y + 1, rectanguloIni.Width - 1, rectanguloIni.Height - 1);

            grafico.TextRenderingHint =
                System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            Brush colFondo = _ColorFondo;
            if(colFondo == null) colFondo = _ColorFondoDef;
            Brush colTexto = _ColorTexto;
            if(colTexto == null) colTexto = _ColorTextoDef;
            StringFormat form = _Formato;
            if(form == null) form = _FormatoDef;
            Font fuente = _Fuente;
            if(fuente == null) fuente = _FuenteDef;

            grafico.FillRectangle(colFondo, rectangulo);
            grafico.DrawString(_Contenido, fuente, colTexto, rectangulo, form);
            
            // The base class receives the inset rectangle, not the one the caller passed in.
            base.OnPaint(grafico, rectangulo);
        }

        #endregion
    }
}
